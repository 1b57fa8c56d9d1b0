using System.Collections.Generic;
using Priority_Queue;

namespace Brinetor
{
    /// <summary>
    /// The line of tiles a road or wall is dragged along: orthogonal steps only, so the pieces
    /// join, over tiles the movement can enter. path runs from the tile after from up to to;
    /// it stays empty when to is not reached within maxSpread tiles.
    /// </summary>
    public class ConstructPathfinder
    {
        public List<Point> path = new List<Point>();

        public ConstructPathfinder(Point from, Point to, UnitBlueprint.MovementType movementType, int maxSpread)
        {
            if (from == to || !UnitManager.instance.CanMoveOver(movementType, to))
                return;

            Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
            Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();
            SimplePriorityQueue<Point> frontier = new SimplePriorityQueue<Point>();
            frontier.Enqueue(from, 0);
            cameFrom[from] = from;
            costSoFar[from] = 0;

            while (frontier.Count > 0 && cameFrom.Count <= maxSpread)
            {
                Point current = frontier.Dequeue();
                if (current == to)
                {
                    for (Point p = to; p != from; p = cameFrom[p])
                    {
                        path.Add(p);
                    }
                    path.Reverse();
                    return;
                }

                for (int i = 0; i < 4; i++)
                {
                    Point next = current + Pathfinder.DIRS[i];
                    if (!UnitManager.instance.CanMoveOver(movementType, next))
                        continue;

                    float newCost = costSoFar[current] + 1;
                    float oldCost;
                    if (!costSoFar.TryGetValue(next, out oldCost) || newCost < oldCost)
                    {
                        costSoFar[next] = newCost;
                        cameFrom[next] = current;
                        // The heuristic weighs a little more than a step, so of the equally short
                        // lines the one that keeps heading for to wins: on open ground a line
                        // with one bend.
                        float priority = newCost + Distance(next, to) * 1.001f;
                        if (!frontier.TryUpdatePriority(next, priority))
                        {
                            frontier.Enqueue(next, priority);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps between the tiles, x the short way around the map.
        /// </summary>
        static float Distance(Point a, Point b)
        {
            int x = System.Math.Abs(a.x - b.x);
            if (x > Grid.mapWidth / 2) { x = Grid.mapWidth - x; }
            return x + System.Math.Abs(a.y - b.y);
        }
    }
}
