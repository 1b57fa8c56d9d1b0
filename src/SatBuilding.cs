using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Satellite marker of a building.
    /// </summary>
    public class SatBuilding : MonoBehaviour, IPoolable
    {
        public Point point;
        public Building.Type btype;
        public OrbitResize orbitResize;
        public MeshRenderer meshRenderer;

        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// 1 marks the selected building. Otherwise the marker shows the type's own satellite
        /// material, or the depot or plain building material.
        /// </summary>
        public void SetSelected(int selected, Building.Type type)
        {
            btype = type;
            SatView satView = SatView.instance;
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)type];

            if (selected == 1)
            {
                meshRenderer.material = satView.buildingSelectedMat;
            }
            else if (blueprint.satMat != null)
            {
                meshRenderer.material = blueprint.satMat;
            }
            else if (blueprint.functionDepot)
            {
                meshRenderer.material = satView.buildingDepotMat;
            }
            else
            {
                meshRenderer.material = satView.buildingUnSelectedMat;
            }
        }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            point = null;
        }
    }
}
