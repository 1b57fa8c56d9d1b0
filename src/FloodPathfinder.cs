using System.Collections.Generic;
using Priority_Queue;

namespace Brinetor
{
    /// <summary>
    /// A flood from a tile over what the movement can enter, cheapest first (the step and tile
    /// costs of Pathfinder), up to range tiles away in x or in y. Callers then ask which tiles it
    /// reached and at what cost.
    /// </summary>
    public class FloodPathfinder
    {
        // Each reached tile and the tile it was reached from
        public Dictionary<Point, Point> flooded = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();

        protected FloodPathfinder()
        {
        }

        public FloodPathfinder(Point start, int range, UnitBlueprint.MovementType movementType)
        {
            Flood(start, range, float.MaxValue, movementType, null);
        }

        /// <summary>
        /// Floods no further than maxCost. With targets it stops at the first target reached and
        /// returns it; otherwise, or when none is reached, it returns null.
        /// </summary>
        protected Point Flood(Point start, int range, float maxCost, UnitBlueprint.MovementType movementType, HashSet<Point> targets)
        {
            SimplePriorityQueue<Point> frontier = new SimplePriorityQueue<Point>();
            frontier.Enqueue(start, 0);
            flooded[start] = start;
            costSoFar[start] = 0;

            while (frontier.Count > 0)
            {
                Point current = frontier.Dequeue();
                if (targets != null && targets.Contains(current))
                {
                    return current;
                }

                for (int i = 0; i < Pathfinder.DIRS.Length; i++)
                {
                    Point next = current + Pathfinder.DIRS[i];
                    if (!InRange(start, next, range) || !UnitManager.instance.CanMoveOver(movementType, next))
                        continue;

                    float newCost = costSoFar[current] + Pathfinder.costs[i] * Grid.MoveCost(next);
                    if (newCost > maxCost)
                        continue;

                    float oldCost;
                    if (!costSoFar.TryGetValue(next, out oldCost) || newCost < oldCost)
                    {
                        costSoFar[next] = newCost;
                        flooded[next] = current;
                        if (!frontier.TryUpdatePriority(next, newCost))
                        {
                            frontier.Enqueue(next, newCost);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Within range tiles in x (the short way around the map) and in y.
        /// </summary>
        static bool InRange(Point start, Point point, int range)
        {
            int x = System.Math.Abs(point.x - start.x);
            if (x > Grid.mapWidth / 2) { x = Grid.mapWidth - x; }
            return x <= range && System.Math.Abs(point.y - start.y) <= range;
        }
    }
}
