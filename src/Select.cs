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
        public StorageMenu storageMenu;

        // Another tool used the click (SuspendClick): the next release does not select.
        bool clickSuspended;

        // Where the select button went down, on the screen and on the ground; false when the press
        // does not select (over the UI, or while the construction tool has the mouse).
        bool pressed;
        Vector3 screenDown;
        Vector3 groundDown;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The select button (left): a click selects a unit under the mouse (repeated clicks take
        /// each unit there in turn, then the building), else the building, giant or resource tile
        /// there, and clears the selection on bare ground; a drag in the
        /// ground view selects the units in the box between press and release. Shift adds to the
        /// selected units (a click on a selected unit takes it out). Runs after every tool's
        /// Update, so a click a tool used up in its Update (SuspendClick) is skipped.
        /// </summary>
        void LateUpdate()
        {
            if (SimManager.instance.sim == null)
            {
                pressed = false;
                return;
            }
            ShowStorageMenu();
            bool ground = GameManager.instance.gameView == GameManager.GameView.ground;

            if (Input.GetMouseButtonDown(0))
            {
                pressed = !MouseOverUI.IsMouseOverUI() && !ConstructionToolActive();
                screenDown = Input.mousePosition;
                if (ground)
                {
                    groundDown = Ground.instance.groundCam.GetMouseVector();
                }
            }

            if (!Input.GetMouseButtonUp(0))
            {
                return;
            }
            bool suspended = clickSuspended;
            clickSuspended = false;
            if (!pressed || suspended || ConstructionToolActive())
            {
                pressed = false;
                return;
            }
            pressed = false;

            bool add = Settings.ShiftPressed();
            if (Vector3.Distance(Input.mousePosition, screenDown) < Utils.MinMouseDragPixels())
            {
                Click(add);
            }
            else if (ground)
            {
                Box(groundDown, Ground.instance.groundCam.GetMouseVector(), add);
            }

            unitMenu.ShowInfo();
            Ground.instance.unitSpawner.ChangeUnderlineOverlay();
            if (selectedUnits.Count > 0)
            {
                Sound.instance.PlayUnitSelection();
            }
        }

        /// <summary>
        /// The building panel: a selected site shows what was delivered of what it needs, a
        /// selected storage its stock; with neither the panel is hidden.
        /// </summary>
        void ShowStorageMenu()
        {
            ConstructionSite site = selectedBuilding == null ? null : selectedBuilding.constructionSite;
            StorageBuilding storage = selectedBuilding as StorageBuilding;
            storageMenu.gameObject.SetActive(site != null || storage != null);
            if (site != null)
            {
                storageMenu.Fill(site);
            }
            else if (storage != null)
            {
                storageMenu.Fill(storage.storage);
            }
        }

        bool ConstructionToolActive()
        {
            return Construction.instance != null && (Construction.instance.constructType != Building.Type.none || Construction.instance.demolishing);
        }

        void Click(bool add)
        {
            Unit unit = add ? UnitUnderMouse() : NextUnitUnderMouse();
            if (unit != null)
            {
                if (add && selectedUnits.Contains(unit))
                {
                    selectedUnits.Remove(unit);
                    return;
                }
                if (!add)
                {
                    selectedUnits.Clear();
                }
                AddUnitToSelection(unit, false);
                return;
            }
            if (add)
            {
                return;
            }

            selectedUnits.Clear();
            selectedBuilding = null;
            selectedEnemy = null;
            selectedResource = null;

            Point point = GameManager.instance.PointUnderMouse();
            if (point == null)
            {
                return;
            }
            selectedBuilding = BuildingManager.instance.GetBuilding(point, false);
            if (selectedBuilding != null)
            {
                // A building that rallies elsewhere shows the line to its rally point.
                if (selectedBuilding.GetBlueprint().rallyPointAllowed && selectedBuilding.rallyPoint != selectedBuilding.point)
                {
                    RallyPoint.instance.ShowRally(selectedBuilding);
                }
                // A city hall marks its plan in the city plan list.
                if (selectedBuilding is CityHallBuilding hall)
                {
                    CityPlans.instance.SetIndex(hall.planIndex);
                }
                return;
            }
            selectedEnemy = EnemyUnderMouse();
            if (selectedEnemy != null)
            {
                return;
            }
            Biome biome = Grid.instance.GetBiome(point);
            if (biome != null && biome.resource != Mats.Type.none)
            {
                selectedResource = point;
            }
        }

        /// <summary>
        /// The units standing in the ground rectangle between the two corners, x measured round the
        /// map's seam. Seated crew are selected with their vehicle, not on their own.
        /// </summary>
        void Box(Vector3 from, Vector3 to, bool add)
        {
            if (!add)
            {
                selectedUnits.Clear();
            }
            float width = SeamDelta(to.x - from.x);
            float minX = Mathf.Min(0f, width);
            float maxX = Mathf.Max(0f, width);
            float minZ = Mathf.Min(from.z, to.z);
            float maxZ = Mathf.Max(from.z, to.z);

            // A step may be running: the list is read from its end, as the sat view reads it.
            List<Unit> units = SimManager.instance.sim.safeListUnits;
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (i >= units.Count)
                {
                    continue;
                }
                Unit unit = units[i];
                float x = SeamDelta(unit.worldX - from.x);
                if (x >= minX && x <= maxX && unit.worldZ >= minZ && unit.worldZ <= maxZ && unit.Health() > 0f && !unit.IsSeatedCrew())
                {
                    AddUnitToSelection(unit, false);
                }
            }
            if (selectedUnits.Count == 0)
            {
                selectedBuilding = null;
                selectedEnemy = null;
                selectedResource = null;
            }
        }

        // An x difference taken the short way round the map.
        static float SeamDelta(float dx)
        {
            float w = Grid.mapWidth;
            dx = ((dx % w) + w) % w;
            return dx > w / 2f ? dx - w : dx;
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
                Ground.instance.unitSpawner.ChangeUnderlineOverlay();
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
        /// Seated crew are not counted, nor passengers waiting on a shuttle ramp, whom their view
        /// hides: a click there is on the ramp.
        /// </summary>
        public Unit UnitUnderMouse()
        {
            Unit[] units = UnitsUnderMouse();
            if (units.Length == 0)
                return null;

            foreach (Unit unit in units)
            {
                if (!selectedUnits.Contains(unit))
                    return unit;
            }
            return units[0];
        }

        // Repeated clicks on one tile take each unit there in turn, from the one unit that the last
        // click selected: with exactly that unit selected and it on the tile, the unit after it;
        // after the last unit null when a building stands there (the click takes the building),
        // else the first unit again. In every other case the first unit there. Null with no unit.
        Unit NextUnitUnderMouse()
        {
            Unit[] units = UnitsUnderMouse();
            if (units.Length == 0)
                return null;

            int next = selectedUnits.Count == 1 ? System.Array.IndexOf(units, selectedUnits[0]) + 1 : 0;
            if (next == units.Length && BuildingManager.instance.GetBuilding(units[0].point, false) != null)
            {
                return null;
            }
            return units[next % units.Length];
        }

        // The units that a click on the tile under the mouse can select.
        Unit[] UnitsUnderMouse()
        {
            Point point = GameManager.instance.PointUnderMouse();
            if (point == null)
                return new Unit[0];

            return System.Array.FindAll(UnitManager.instance.UnitsOnTile(point, false), u => !(u.CurrentAction() is ActionBoardSpaceShuttle board && board.waitingOnRamp));
        }

        /// <summary>
        /// Another tool has used the click (its release this frame or the next one), so it does
        /// not select or deselect.
        /// </summary>
        public void SuspendClick()
        {
            clickSuspended = true;
        }
    }
}
