using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The square of map around the camera that the ground view shows. The map wraps in x, so
    /// near the seam the patch holds tiles from both ends; the far end is drawn one map width
    /// over, next to the near one.
    /// </summary>
    public class Patch : MonoBehaviour
    {
        public enum EdgeSituation
        {
            none,
            // The patch reaches over x = 0: tiles from the right end are drawn left of it.
            left,
            // The patch reaches over x = mapWidth: tiles from the left end are drawn right of it.
            right,
        }

        /// <summary>
        /// Set from the game clock: night runs from 18:00 to 6:00.
        /// </summary>
        public static bool isNight;

        /// <summary>
        /// Tiles from the centre to the patch's edge, in x and in y.
        /// </summary>
        public int size = 32;
        public Point center;
        public EdgeSituation edgeSituation;

        void Update()
        {
            if (SimManager.instance.sim != null)
            {
                int hour = SimManager.instance.sim.simData.dateTime.Hour;
                isNight = hour < 6 || hour >= 18;
            }
        }

        public void SetCenter(Point point)
        {
            center = point;

            if (center.x - size < 0)
            {
                edgeSituation = EdgeSituation.left;
            }
            else if (center.x + size >= Grid.mapWidth)
            {
                edgeSituation = EdgeSituation.right;
            }
            else
            {
                edgeSituation = EdgeSituation.none;
            }
        }

        /// <summary>
        /// The offset that puts something at world x next to the patch: a map width either way
        /// for the far end of the map, otherwise zero.
        /// </summary>
        public Vector3 EdgeSituationAddVector(float worldX)
        {
            if (edgeSituation == EdgeSituation.left && worldX > Grid.mapWidth / 2)
            {
                return new Vector3(-Grid.mapWidth, 0f, 0f);
            }
            if (edgeSituation == EdgeSituation.right && worldX < Grid.mapWidth / 2)
            {
                return new Vector3(Grid.mapWidth, 0f, 0f);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// True for a point outside the patch, x measured round the seam. Before the patch has a
        /// centre every point is outside.
        /// </summary>
        public bool OutOfBounds(Point point)
        {
            if (center == null)
            {
                return true;
            }

            int dx = Mathf.Abs(point.x - center.x);
            dx = Mathf.Min(dx, Grid.mapWidth - dx);
            int dy = Mathf.Abs(point.y - center.y);
            return dx > size || dy > size;
        }
    }
}
