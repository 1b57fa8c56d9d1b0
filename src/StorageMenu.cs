using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    /// <summary>
    /// Shows one row per material kind, filled either from a storage container or from a
    /// construction site's delivery progress. Start must run before any Fill call.
    /// </summary>
    public class StorageMenu : MonoBehaviour
    {
        public GameObject matItemPrefab;
        public MatItemMenu[] mats;
        public Transform content;

        // The mat of the route being chosen from the selected storage; none while not choosing.
        Mats.Type routeMat;

        // Start is called before the first frame update
        void Start()
        {
            int numOfMatTypes = MatManager.NumOfMatTypes();
            mats = new MatItemMenu[numOfMatTypes];
            // Kind 0 gets no row and mats[0] stays null, so every loop over mats starts at 1.
            for (int i = 1; i < numOfMatTypes; i++)
            {
                GameObject go = Instantiate(matItemPrefab, content);
                MatItemMenu matItem = go.GetComponent<MatItemMenu>();
                matItem.Init((Mats.Type)i);
                mats[i] = matItem;
            }   
        }

        /// <summary>
        /// A row's route button: the target storage of a route for this mat is chosen next.
        /// </summary>
        public void StartRoute(Mats.Type mat)
        {
            routeMat = mat;
        }

        /// <summary>
        /// While a route is chosen, it is plotted from the selected storage to the tile under the
        /// mouse, and a click on another storage adds it. Esc or the right button cancels.
        /// </summary>
        void Update()
        {
            if (routeMat == Mats.Type.none)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonUp(1))
            {
                CancelRoute();
                return;
            }
            StorageBuilding from = Select.instance.selectedBuilding as StorageBuilding;
            Point point = GameManager.instance.PointUnderMouse();
            if (from == null || point == null || MouseOverUI.IsMouseOverUI())
            {
                return;
            }
            LongArrows.instance.PlotLongRoute(from.point, point, new List<Mats.Type> { routeMat }, from);
            StorageBuilding to = BuildingManager.instance.GetBuilding(point) as StorageBuilding;
            if (Input.GetMouseButtonUp(0) && to != null && to != from)
            {
                // Both ends know the route at once; the sim's cleanup refreshes them later.
                Connection connection = new Connection(from, to, routeMat);
                from.connections.Add(connection);
                to.inConnections.Add(connection);
                Overlays.instance.RefreshRoutesOverlay();
                Select.instance.SuspendClick();
                CancelRoute();
            }
        }

        // The panel hidden (no storage or site selected): the choice ends.
        void OnDisable()
        {
            if (routeMat != Mats.Type.none)
            {
                CancelRoute();
            }
        }

        void CancelRoute()
        {
            routeMat = Mats.Type.none;
            LongArrows.instance.HideLongPlot();
        }

        public void Fill(MatContainer matContainer)
        {
            for (int i = 1; i < mats.Length; i++)
            {
                mats[i].Fill(matContainer.NumOfMats(i, MatContainer.MatAmountParam.stored));
            }
        }

        public void Fill(ConstructionSite constructionSite)
        {
            // Each row shows how much has been delivered against how much this building needs at
            // its point.
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)constructionSite.building.type];
            for (int i = 1; i < mats.Length; i++)
            {
                mats[i].Fill(constructionSite.delivered[i], blueprint.ConstructionMaterials(constructionSite.building.point)[i]);
            }
        }
    }

}
