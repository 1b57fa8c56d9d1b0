using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The ground view's camera. camTarget is the point the camera rig looks at (saved with the
    /// game), cam the camera itself. Mouse and screen points are where the camera's rays meet
    /// the ground plane y = 0, with x wrapped onto the map.
    /// </summary>
    public class GroundCamera : MonoBehaviour
    {
        public Camera cam;
        public Transform camTarget;
        public int zoomLevel;
        /// <summary>
        /// The mouse wheel zooms: each level takes the camera zoomStep further out, up to maxZoom.
        /// </summary>
        public float zoomStep = 5f;
        public int maxZoom = 6;
        /// <summary>
        /// In the ground view the arrow keys pan the camera by panSpeed tiles a second; the patch
        /// follows the screen centre (Ground.Update).
        /// </summary>
        public float panSpeed = 20f;

        /// <summary>
        /// Keeps the rig over the map: a camera that scrolled over the seam is moved one map
        /// width back, so it stays over the same tiles.
        /// </summary>
        void Update()
        {
            if (SimManager.instance.sim == null || Grid.mapWidth <= 0)
            {
                return;
            }

            float wheel = Input.mouseScrollDelta.y;
            if (wheel != 0f && !MouseOverUI.IsMouseOverUI())
            {
                // Turned away from the player the wheel zooms in.
                int zoom = Mathf.Clamp(zoomLevel + (wheel > 0f ? -1 : 1), 0, maxZoom);
                cam.transform.position -= cam.transform.forward * (zoom - zoomLevel) * zoomStep;
                zoomLevel = zoom;
            }

            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                Vector2 keys = OrbitalCamera.ArrowKeys();
                Vector3 pan = new Vector3(keys.x, 0f, keys.y);
                Vector3 target = camTarget.position + pan * panSpeed * Time.deltaTime;
                target.z = Mathf.Clamp(target.z, 0f, Grid.mapHeight);
                camTarget.position = target;
            }

            float x = GroundPoint(cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f))).x;
            float lap = 0f;
            if (x < 0f)
            {
                lap = Grid.mapWidth;
            }
            else if (x >= Grid.mapWidth)
            {
                lap = -Grid.mapWidth;
            }

            if (lap != 0f)
            {
                // A camera that hangs under camTarget moves with it.
                bool underTarget = false;
                for (Transform t = cam.transform; t != null; t = t.parent)
                {
                    underTarget |= t == camTarget;
                }
                camTarget.position += new Vector3(lap, 0f, 0f);
                if (!underTarget)
                {
                    cam.transform.position += new Vector3(lap, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// The ground point under the mouse, in map coordinates.
        /// </summary>
        public Vector3 GetMouseVector()
        {
            return Wrap(GroundPoint(cam.ScreenPointToRay(Input.mousePosition)));
        }

        /// <summary>
        /// GetMouseVector as (x, z).
        /// </summary>
        public Vector2 GetMouseVector2()
        {
            Vector3 v = GetMouseVector();
            return new Vector2(v.x, v.z);
        }

        public Point GetMousePoint()
        {
            return ToPoint(GetMouseVector());
        }

        /// <summary>
        /// The tile in the middle of the screen.
        /// </summary>
        public Point ScreenCenter()
        {
            return ToPoint(Wrap(GroundPoint(cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)))));
        }

        /// <summary>
        /// Where the ray meets y = 0. A ray parallel to the ground gives its origin.
        /// </summary>
        static Vector3 GroundPoint(Ray ray)
        {
            if (ray.direction.y == 0f)
            {
                return new Vector3(ray.origin.x, 0f, ray.origin.z);
            }
            float t = -ray.origin.y / ray.direction.y;
            return ray.origin + ray.direction * t;
        }

        static Vector3 Wrap(Vector3 v)
        {
            if (Grid.mapWidth > 0)
            {
                v.x = ((v.x % Grid.mapWidth) + Grid.mapWidth) % Grid.mapWidth;
            }
            return v;
        }

        static Point ToPoint(Vector3 v)
        {
            return Grid.Vec3ToPoint(v);
        }
    }
}
