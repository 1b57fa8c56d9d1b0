using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The panel about a building type, shown over a construction icon. It draws nothing here.
    /// </summary>
    public class BuildingInfoPanel : MonoBehaviour
    {
        // The type shown.
        Building.Type buildingType;

        public void Fill(Building.Type type)
        {
            buildingType = type;
        }
    }
}
