using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Marks on the ground: the storages a building under construction would reach, the slots of
    /// a formation being dragged, and the pooled overlay objects under overlayMaster.
    /// </summary>
    public class GroundMarks : MonoBehaviour
    {
        public static GroundMarks instance;

        public Transform overlayMaster;

        /// <summary>
        /// Storages in route reach of the tile the construction ghost stands on.
        /// </summary>
        public List<StorageBuilding> constructionMarks = new List<StorageBuilding>();
        /// <summary>
        /// Formation slots (melee, ranged, vehicles) and the arrow from the drag's start to its
        /// end; null when no formation is shown.
        /// </summary>
        public Vector2[][] formation;
        public Vector2[] formationArrow;

        void Awake()
        {
            instance = this;
        }

        public void Clear()
        {
            constructionMarks.Clear();
            formation = null;
            formationArrow = null;
        }

        /// <summary>
        /// Returns every overlay object to the pool it came from.
        /// </summary>
        public void ClearOverlay()
        {
            for (int i = overlayMaster.childCount - 1; i >= 0; i--)
            {
                GameObject go = overlayMaster.GetChild(i).gameObject;
                go.GetComponent<IPoolable>().objectPool.Return(go);
            }
        }

        public void ShowConstructionMarks(Point point, Building.Type type)
        {
            constructionMarks.Clear();
            constructionMarks.AddRange(SimManager.instance.sim.areas.GetConstructionMarks(BuildingManager.instance.blueprints[(int)type], point, BuildingManager.routeReach));
        }

        /// <summary>
        /// The drawn formation; slots is null while the drawn path is too short.
        /// </summary>
        public void ShowSprayVecs(Vector2[][] slots, Vector2[] arrow)
        {
            formation = slots;
            formationArrow = arrow;
        }

        /// <summary>
        /// The straight formation of a drag from "from" to "to".
        /// </summary>
        public void ShowUnitsInLine(Vector3 from, Vector3 to)
        {
            formation = UnitManager.instance.LineOfUnits(from, to);
            formationArrow = new Vector2[] { new Vector2(from.x, from.z), new Vector2(to.x, to.z) };
        }
    }
}
