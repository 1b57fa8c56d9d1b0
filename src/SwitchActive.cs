using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// A construction category panel; ConstructionCategories.Click shows the one of the clicked category.
    /// </summary>
    public class SwitchActive : MonoBehaviour
    {
        public Construction.ConstructionCategory category;
    }
}
