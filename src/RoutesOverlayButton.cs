using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The routes overlay setting read by LongArrows: 0 storage routes with their boxes, 1
    /// without boxes, 2 only plotted routes.
    /// </summary>
    public class RoutesOverlayButton : MonoBehaviour
    {
        public static int isOn;

        /// <summary>
        /// The button: routes with boxes, without boxes, off, and round again.
        /// </summary>
        public void Click()
        {
            isOn = (isOn + 1) % 3;
        }
    }
}
