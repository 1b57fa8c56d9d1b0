using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Rings of offsets around a tile: onions[k] holds the offsets whose distance rounds to k,
    /// nearest first, so onions[0] is the tile itself and walking onions[0..r-1] covers the
    /// disc of radius r - 0.5.
    /// </summary>
    public class Onions
    {
        // Half the map height: more than any reach or search distance
        public static Point[][] onions = MakeOnions(64);

        static Point[][] MakeOnions(int rings)
        {
            List<Point>[] lists = new List<Point>[rings];
            for (int k = 0; k < rings; k++)
            {
                lists[k] = new List<Point>();
            }

            for (int x = -rings; x <= rings; x++)
            {
                for (int y = -rings; y <= rings; y++)
                {
                    int k = Mathf.RoundToInt(Mathf.Sqrt(x * x + y * y));
                    if (k < rings)
                    {
                        lists[k].Add(new Point(x, y));
                    }
                }
            }

            Point[][] result = new Point[rings][];
            for (int k = 0; k < rings; k++)
            {
                lists[k].Sort((a, b) => (a.x * a.x + a.y * a.y).CompareTo(b.x * b.x + b.y * b.y));
                result[k] = lists[k].ToArray();
            }
            return result;
        }
    }
}
