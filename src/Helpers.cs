using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Debug markers (PathDebugger): a position, how long it stays and a colour. They are only
    /// kept; nothing draws them here, so the size callers give is not kept either.
    /// </summary>
    public class Helpers : MonoBehaviour
    {
        struct Helper
        {
            public Vector3 position;
            public float until;
            public Color color;
        }

        static List<Helper> helpers = new List<Helper>();

        public static void AddHelper(Vector3 position, float size, float time, Color color)
        {
            float now = Time.time;
            helpers.RemoveAll(x => x.until < now);
            helpers.Add(new Helper { position = position, until = now + time, color = color });
        }

        /// <summary>
        /// On the centre of the tile.
        /// </summary>
        public static void AddHelper(Point point, float size, float time, Color color)
        {
            AddHelper(Grid.PointToVec3(point) + Utils.halfVec, size, time, color);
        }

        public static void AddHelper(Point point, float size, float time)
        {
            AddHelper(point, size, time, Color.white);
        }

        public static void AddHelpers(IEnumerable<Point> points, float size, float time, Color color)
        {
            foreach (Point point in points)
            {
                AddHelper(point, size, time, color);
            }
        }

        /// <summary>
        /// Whether a marker of this colour stands on the centre of the tile now.
        /// </summary>
        public static bool Shown(Point point, Color color)
        {
            Vector3 position = Grid.PointToVec3(point) + Utils.halfVec;
            return helpers.Exists(x => x.until >= Time.time && x.position == position && x.color == color);
        }

        public static void DeleteAllHelpers()
        {
            helpers.Clear();
        }
    }
}
