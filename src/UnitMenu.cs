using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The panel about the selected units. It draws nothing here.
    /// </summary>
    public class UnitMenu : MonoBehaviour
    {
        // Refreshes the panel from Select.instance.selectedUnits.
        public void ShowInfo()
        {
        }
    }
}
