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
        /// The tile's centre on the planet, raised by the layer: 0 enemies, 1 buildings, 2 units,
        /// 3 bug attacks and hives, 4 nuke explosions.
        /// </summary>
        public Vector3 PointToSurfaceVec(Point point, int layer)
        {
            float longitude = (point.x + 0.5f) / Grid.mapWidth * 2f * Mathf.PI;
            float latitude = ((point.y + 0.5f) / Grid.mapHeight - 0.5f) * Mathf.PI;
            float r = radius + layer * layerHeight;

            return new Vector3(
                r * Mathf.Cos(latitude) * Mathf.Cos(longitude),
                r * Mathf.Sin(latitude),
                r * Mathf.Cos(latitude) * Mathf.Sin(longitude));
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
            Vector3 hit = ray.origin + ray.direction * t;

            float longitude = Mathf.Atan2(hit.z, hit.x);
            float latitude = Mathf.Atan2(hit.y, Mathf.Sqrt(hit.x * hit.x + hit.z * hit.z));
            int x = Mathf.FloorToInt(longitude / (2f * Mathf.PI) * Grid.mapWidth);
            int y = Mathf.FloorToInt((latitude / Mathf.PI + 0.5f) * Grid.mapHeight);

            return new Point(((x % Grid.mapWidth) + Grid.mapWidth) % Grid.mapWidth, Mathf.Clamp(y, 0, Grid.mapHeight - 1));
        }
    }
}
