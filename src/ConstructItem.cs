using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// One building icon in the construction menu; a click picks its building for placing. It
    /// draws nothing here.
    /// </summary>
    public class ConstructItem : MonoBehaviour
    {
        public Building.Type buildingType;

        /// <summary>
        /// The item shows once the tech its building depends on is unlocked (production items are
        /// shown by ConstructionMenu's filter as well).
        /// </summary>
        public void Fill(BuildingBlueprint blueprint)
        {
            buildingType = blueprint.type;
            gameObject.SetActive(Tech.TechUnlocked(blueprint.dependentTech));
        }

        public void Click()
        {
            Construction.instance.constructType = buildingType;
        }
    }
}
