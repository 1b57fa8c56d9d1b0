using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The orbital view's camera around the planet, a sphere at the world origin. The map lies
    /// on it with x as longitude (once round) and y as latitude (pole to pole).
    /// </summary>
    public class OrbitalCamera : MonoBehaviour
    {
        public Camera orbitCamera;
        public Transform camTarget;

        /// <summary>
        /// Radius of the planet's surface, and how far each marker layer floats above it.
        /// </summary>
        public float radius = 100f;
        public float layerHeight = 0.5f;

        /// <summary>
        /// The camera stands zoomHeight above the surface for each zoom level, up to maxZoom;
        /// the arrow keys turn the planet under it by aimSpeed degrees a second.
        /// </summary>
        public float zoomHeight = 50f;
        public int maxZoom = 8;
        public float aimSpeed = 60f;
        // The aim stays off the poles, where the camera's up would be undefined.
        const float maxLatitude = 80f;

        int _zoomLevel;

        /// <summary>
        /// How far out the camera is; SatView also shows bug markers only on every zoomLevel-th
        /// tile. A change resizes the markers.
        /// </summary>
        public int zoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                if (_zoomLevel != value)
                {
                    _zoomLevel = value;
                    SatView.zoomChanged = true;
                }
            }
        }

        /// <summary>
        /// In the orbital view the arrow keys aim and the mouse wheel zooms. camTarget is the aimed
        /// point on the surface (saved with the game); the camera looks at it from above.
        /// </summary>
        void Update()
        {
            if (SimManager.instance.sim == null || GameManager.instance.gameView != GameManager.GameView.orbital)
            {
                return;
            }

            Vector2 keys = ArrowKeys();
            if (keys.x != 0f || keys.y != 0f)
            {
                Vector3 aim = camTarget.position;
                float lon = Mathf.Atan2(aim.z, aim.x) * Mathf.Rad2Deg + keys.x * aimSpeed * Time.deltaTime;
                float lat = Mathf.Atan2(aim.y, Mathf.Sqrt(aim.x * aim.x + aim.z * aim.z)) * Mathf.Rad2Deg + keys.y * aimSpeed * Time.deltaTime;
                camTarget.position = SurfaceVec(lon * Mathf.Deg2Rad, Mathf.Clamp(lat, -maxLatitude, maxLatitude) * Mathf.Deg2Rad, radius);
            }

            // Wheel up zooms in.
            if (Input.mouseScrollDelta.y > 0f)
            {
                zoomLevel = Mathf.Max(1, zoomLevel - 1);
            }
            else if (Input.mouseScrollDelta.y < 0f)
            {
                zoomLevel = Mathf.Min(maxZoom, Mathf.Max(1, zoomLevel) + 1);
            }

            PlaceCamera();
        }

        /// <summary>
        /// The arrow keys held: left and right on x, down and up on y, each -1, 0 or 1. The
        /// ground camera pans with the same keys.
        /// </summary>
        public static Vector2 ArrowKeys()
        {
            Vector2 keys = Vector2.zero;
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                keys.x -= 1f;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                keys.x += 1f;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                keys.y -= 1f;
            }
            if (Input.GetKey(KeyCode.UpArrow))
            {
                keys.y += 1f;
            }
            return keys;
        }

        /// <summary>
        /// Aims the camera at the tile, at zoom level 1 at least.
        /// </summary>
        public void Aim(Point point)
        {
            Vector3 aim = PointToSurfaceVec(point, 0);
            float lat = Mathf.Atan2(aim.y, Mathf.Sqrt(aim.x * aim.x + aim.z * aim.z));
            lat = Mathf.Clamp(lat, -maxLatitude * Mathf.Deg2Rad, maxLatitude * Mathf.Deg2Rad);
            camTarget.position = SurfaceVec(Mathf.Atan2(aim.z, aim.x), lat, radius);
            zoomLevel = Mathf.Max(1, zoomLevel);
            PlaceCamera();
        }

        /// <summary>
        /// The tile in the middle of the screen.
        /// </summary>
        public Point CenterPoint()
        {
            return SurfaceVecToPoint(camTarget.position);
        }

        void PlaceCamera()
        {
            orbitCamera.transform.position = camTarget.position.normalized * (radius + zoomHeight * Mathf.Max(1, zoomLevel));
            orbitCamera.transform.LookAt(Vector3.zero, Vector3.up);
        }

        static Vector3 SurfaceVec(float longitude, float latitude, float r)
        {
            return new Vector3(
                r * Mathf.Cos(latitude) * Mathf.Cos(longitude),
                r * Mathf.Sin(latitude),
                r * Mathf.Cos(latitude) * Mathf.Sin(longitude));
        }

        /// <summary>
        /// The tile's centre on the planet, raised by the layer: 0 enemies, 1 buildings, 2 units,
        /// 3 bug attacks and hives, 4 nuke explosions.
        /// </summary>
        public Vector3 PointToSurfaceVec(Point point, int layer)
        {
            float longitude = (point.x + 0.5f) / Grid.mapWidth * 2f * Mathf.PI;
            float latitude = ((point.y + 0.5f) / Grid.mapHeight - 0.5f) * Mathf.PI;
            return SurfaceVec(longitude, latitude, radius + layer * layerHeight);
        }

        /// <summary>
        /// True for a surface position on the far side of the planet from the camera.
        /// </summary>
        public bool IsOnDarkSide(Vector3 position)
        {
            return Vector3.Dot(position, orbitCamera.transform.position - position) < 0f;
        }

        /// <summary>
        /// The tile under the mouse, or null if the mouse is beside the planet.
        /// </summary>
        public Point RaycastMouseToPoint()
        {
            Ray ray = orbitCamera.ScreenPointToRay(Input.mousePosition);

            // |origin + t * direction| = radius, with direction of length 1.
            float b = Vector3.Dot(ray.origin, ray.direction);
            float c = Vector3.Dot(ray.origin, ray.origin) - radius * radius;
            float discriminant = b * b - c;
            if (discriminant < 0f)
            {
                return null;
            }
            float t = -b - Mathf.Sqrt(discriminant);
            if (t < 0f)
            {
                t = -b + Mathf.Sqrt(discriminant);
            }
            if (t < 0f)
            {
                return null;
            }
            return SurfaceVecToPoint(ray.origin + ray.direction * t);
        }

        static Point SurfaceVecToPoint(Vector3 hit)
        {
            float longitude = Mathf.Atan2(hit.z, hit.x);
            float latitude = Mathf.Atan2(hit.y, Mathf.Sqrt(hit.x * hit.x + hit.z * hit.z));
            int x = Mathf.FloorToInt(longitude / (2f * Mathf.PI) * Grid.mapWidth);
            int y = Mathf.FloorToInt((latitude / Mathf.PI + 0.5f) * Grid.mapHeight);

            return new Point(((x % Grid.mapWidth) + Grid.mapWidth) % Grid.mapWidth, Mathf.Clamp(y, 0, Grid.mapHeight - 1));
        }
    }
}
