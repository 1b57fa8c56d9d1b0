using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class Utils
    {
        // From a tile's corner to its centre
        public static Vector3 halfVec = new Vector3(0.5f, 0f, 0.5f);

        // How far the boat searches its water for a shore
        static int shoreSearchSpread = 4096;

        public static int NumOfBuildingTypes()
        {
            return Enum.GetValues(typeof(Building.Type)).Length;
        }

        /// <summary>
        /// Screen pixels the mouse must move between press and release to be a drag, not a click.
        /// </summary>
        public static float MinMouseDragPixels()
        {
            return 8f;
        }

        public static void DeleteChildren(Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// The tiles on the straight line from a to b, both included. Coordinates are not
        /// wrapped, so a line may run past the map's edge (Pathfinder.AirWay wraps it back).
        /// </summary>
        public static IEnumerable<Point> GetStraightLine(Point a, Point b)
        {
            List<Point> line = new List<Point>();
            int dx = Math.Abs(b.x - a.x);
            int dy = -Math.Abs(b.y - a.y);
            int sx = a.x < b.x ? 1 : -1;
            int sy = a.y < b.y ? 1 : -1;
            int error = dx + dy;
            int x = a.x;
            int y = a.y;
            while (true)
            {
                line.Add(new Point(x, y));
                if (x == b.x && y == b.y)
                    break;
                int e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    x += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    y += sy;
                }
            }
            return line;
        }

        /// <summary>
        /// Where a boat at from lands people for to: shore is the water tile the boat goes to and
        /// inWater the land tile beside it the walkers use. Of the water the boat can reach, the
        /// shore whose land tile is nearest to to. False when the boat reaches no shore.
        /// </summary>
        public static bool FindShore(Point from, Point to, out Point shore, out Point inWater)
        {
            shore = null;
            inWater = null;
            float bestDist = float.MaxValue;

            HashSet<Point> reached = new HashSet<Point>();
            Queue<Point> frontier = new Queue<Point>();
            reached.Add(from);
            frontier.Enqueue(from);

            while (frontier.Count > 0 && reached.Count < shoreSearchSpread)
            {
                Point current = frontier.Dequeue();
                for (int i = 0; i < Pathfinder.DIRS.Length; i++)
                {
                    Point next = current + Pathfinder.DIRS[i];
                    if (reached.Contains(next))
                        continue;
                    if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.water, next))
                    {
                        reached.Add(next);
                        frontier.Enqueue(next);
                    }
                    else if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, next))
                    {
                        float dist = Point.Distance(next, to);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            shore = current;
                            inWater = next;
                        }
                    }
                }
            }

            return shore != null;
        }
    }
}
