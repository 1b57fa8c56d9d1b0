using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Tells whether the mouse is over a UI panel, where clicks do not reach the map.
    /// </summary>
    public class MouseOverUI : MonoBehaviour
    {
        // The stand-in draws no UI, so no panel lies over the map.
        public static bool IsMouseOverUI()
        {
            return false;
        }
    }
}
