using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Lays out the panels again when redraw is set; the flag is then cleared.
    /// </summary>
    public class RectTransformRearranger : MonoBehaviour
    {
        public static bool redraw;

        void LateUpdate()
        {
            if (redraw)
            {
                // The stand-in draws no UI, so there is nothing to lay out.
                redraw = false;
            }
        }
    }
}
