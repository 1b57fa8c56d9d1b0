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
        /// The routes overlay's arrows: one for each connection of a storage in the patch while
        /// the routes overlay is on.
        /// </summary>
        public ObjectPool matArrowPool;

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

        /// <summary>
        /// With the routes overlay on and the overlay empty (just turned on, or cleared by
        /// Overlays.RefreshRoutesOverlay), lays an arrow with its delete mark along each
        /// connection the overlay gathered.
        /// </summary>
        void LateUpdate()
        {
            if (SimManager.instance.sim == null || Overlays.instance == null || !Overlays.instance.routes || overlayMaster.childCount > 0)
            {
                return;
            }

            foreach (Connection connection in Overlays.instance.lines)
            {
                Vector3 from = Grid.PointToVec3(connection.building.point) + Utils.halfVec;
                GameObject go = matArrowPool.Request(overlayMaster, from);
                go.transform.LookAt(Grid.PointToVec3(connection.toPoint) + Utils.halfVec);
                MatArrow arrow = go.GetComponent<MatArrow>();
                arrow.connection = connection;
                arrow.matType = connection.matType;
                arrow.isOverlay = true;
                arrow.delete.SetActive(true);
            }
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
