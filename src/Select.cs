using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds what the player has selected: units, or one building, enemy or resource tile.
    /// </summary>
    public class Select : MonoBehaviour
    {
        public static Select instance;

        public List<Unit> selectedUnits = new List<Unit>();
        public Building selectedBuilding;
        public EnemyObject selectedEnemy;
        public Point selectedResource;

        public UnitMenu unitMenu;

        // The frame whose click was already used by another tool (SuspendClick).
        int suspendedFrame = -1;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Adds the unit unless it is selected already. Selecting units drops a selected building,
        /// enemy or resource. With showInfo the unit menu is refreshed at once; callers adding a
        /// whole group pass false and refresh once at the end.
        /// </summary>
        public void AddUnitToSelection(Unit unit, bool showInfo)
        {
            if (!selectedUnits.Contains(unit))
            {
                selectedUnits.Add(unit);
            }
            selectedBuilding = null;
            selectedEnemy = null;
            selectedResource = null;

            if (showInfo)
            {
                unitMenu.ShowInfo();
            }
        }

        public void RemoveUnitFromSelection(Unit unit)
        {
            if (selectedUnits.Remove(unit))
            {
                unitMenu.ShowInfo();
            }
        }

        public void ClearUnitSelection()
        {
            selectedUnits.Clear();
        }

        /// <summary>
        /// The tile at the mean position of the selected units, or null with none selected.
        /// </summary>
        public Point CenterOfSelectedUnits()
        {
            if (selectedUnits.Count == 0)
                return null;

            float x = 0f;
            float y = 0f;
            foreach (Unit unit in selectedUnits)
            {
                x += unit.point.x;
                y += unit.point.y;
            }
            return new Point(Mathf.RoundToInt(x / selectedUnits.Count), Mathf.RoundToInt(y / selectedUnits.Count));
        }

        /// <summary>
        /// The view of the giant on the tile under the mouse, or null.
        /// </summary>
        public EnemyObject EnemyUnderMouse()
        {
            Point point = GameManager.instance.PointUnderMouse();
            if (point == null)
                return null;

            Giant giant = SimManager.instance.sim.horde.giants.GetGiant(point);
            if (giant == null)
                return null;

            return Ground.instance.enemySpawner.GetGiantObject(giant.ID);
        }

        /// <summary>
        /// A unit on the tile under the mouse, preferring one that is not selected; null if none.
        /// Seated crew are not counted.
        /// </summary>
        public Unit UnitUnderMouse()
        {
            Point point = GameManager.instance.PointUnderMouse();
            if (point == null)
                return null;

            Unit[] units = UnitManager.instance.UnitsOnTile(point, false);
            if (units.Length == 0)
                return null;

            foreach (Unit unit in units)
            {
                if (!selectedUnits.Contains(unit))
                    return unit;
            }
            return units[0];
        }

        /// <summary>
        /// Another tool has used this frame's click, so it does not select or deselect.
        /// </summary>
        public void SuspendClick()
        {
            suspendedFrame = Time.frameCount;
        }
    }
}
