using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One building icon in the construction menu. It draws nothing here.
    /// </summary>
    public class ConstructItem : MonoBehaviour
    {
        public Building.Type buildingType;

        public void Fill(BuildingBlueprint blueprint)
        {
            buildingType = blueprint.type;
        }
    }
}
