using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Sizes a satellite marker with the orbital zoom, so markers keep their size on screen:
    /// the x scale becomes baseSize times the zoom level (at least 1), the other axes keep their
    /// proportion to it.
    /// </summary>
    public class OrbitResize : MonoBehaviour
    {
        public float baseSize = 1f;
        /// <summary>
        /// Set when a resize is due but left for later (SatView's enemy loop).
        /// </summary>
        public bool resizeScheduled;

        public void ResizeUpdate()
        {
            float size = baseSize * Mathf.Max(1, Orbital.instance.orbitalCamera.zoomLevel);
            Vector3 scale = transform.localScale;
            if (scale.x != 0f)
            {
                transform.localScale = scale * (size / scale.x);
            }
            else
            {
                transform.localScale = Vector3.one * size;
            }
            resizeScheduled = false;
        }
    }
}
