/*
 * Finds a coarse route between two map points by running A* over areas instead of tiles, where
 * each area links to up to eight neighbours through link points and costs kept per movement type.
 * The constructor checks that both endpoints are passable and then calls Long. Long fills longPath
 * with the meeting points of the areas crossed between the start and goal areas, and leaves its
 * search state in areaCameFrom and areaCostSoFar. Heuristic estimates the remaining area distance
 * with horizontal wrap-around. Passage uses this search, falling back to the tile Pathfinder, to
 * decide whether two points connect at all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;
using System.Linq;

namespace Brinetor
{
    public class LongPathfinder
    {
        /// <summary>
        /// Computed once, when the type is initialized, from AreaPoint.areasInRow. Heuristic treats
        /// an x above upperQuarter and an x below lowerQuarter as near each other across the
        /// horizontal seam.
        /// </summary>
        public static float upperQuarter = AreaPoint.areasInRow * 0.75f;
        public static float lowerQuarter = AreaPoint.areasInRow * 0.25f;
        public static float wholeWorld = AreaPoint.areasInRow;

        /// <summary>
        /// Filled by Long. The start area maps to itself so that path reconstruction can stop
        /// there.
        /// </summary>
        public Dictionary<Area, Area> areaCameFrom = new Dictionary<Area, Area>();
        public Dictionary<Area, float> areaCostSoFar = new Dictionary<Area, float>();

        /// <summary>
        /// Meeting points run from the goal side toward the start, and neither the start area nor
        /// the goal area contributes one. The list stays empty when the goal area is reached
        /// straight from the start area, when both points share an area, or when the search gives
        /// up.
        /// </summary>
        public List<Point> longPath = new List<Point>();
        private List<int> neighbourList = new List<int>();

        /// <summary>
        /// If either endpoint is impassable for the movement type, the search never runs and
        /// longPath stays empty.
        /// </summary>
        public LongPathfinder(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 1024)
        {
            if (UnitManager.instance.CanMoveOver(movementType, start) == false) { return; }
            if (UnitManager.instance.CanMoveOver(movementType, goal) == false) { return; }

            Long(start, goal, movementType, maxSpread);
        }

        public void Long(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 1024)
        {
            SimplePriorityQueue<Area> areaFrontier = new SimplePriorityQueue<Area>();

            Area areaStart = SimManager.instance.sim.areas.NearestMeetingPoint(start, movementType);
            if (areaStart == null) { return; }

            Area areaGoal = SimManager.instance.sim.areas.NearestMeetingPoint(goal, movementType);
            if (areaGoal == null) { return; }

            areaFrontier.Enqueue(areaStart, 0);
            areaCameFrom[areaStart] = areaStart;
            areaCostSoFar[areaStart] = 0;
            while (areaFrontier.Count > 0)
            {
                Area current = areaFrontier.Dequeue();

                // Cílová oblast. Vyskládat vozejk.
                if (current.areaPoint.Equals(areaGoal.areaPoint))
                {
                    // Walks areaCameFrom back from the goal area. Each area other than the goal
                    // adds its ground or water meeting point, and the walk stops on reaching the
                    // start area, which adds nothing. Example: the route A, B, C, D (D the goal)
                    // gives longPath [C's point, B's point].
                    Area path = areaGoal;

                    while (path.areaPoint != areaStart.areaPoint)
                    {
                        if (path.areaPoint != areaGoal.areaPoint)
                        {
                            if (movementType == UnitBlueprint.MovementType.ground) { longPath.Add(path.groundMeeting); }
                            else if (movementType == UnitBlueprint.MovementType.water) { longPath.Add(path.waterMeeting); }
                        }
                        
                        // A missing entry ends the walk instead of throwing.
                        if (!areaCameFrom.TryGetValue(path, out path))
                            break;
                    }

                    return;
                }

                Point[] neighbourLinksPoints = null;
                float[] neighbourLinkCosts = null;

                // Only ground and water have link arrays here; the other movement types leave both
                // arrays null.
                switch (movementType)
                {
                    case UnitBlueprint.MovementType.ground:
                        neighbourLinksPoints = current.groundLinks;
                        neighbourLinkCosts = current.groundLinkCosts;
                        break;
                    case UnitBlueprint.MovementType.water:
                        neighbourLinksPoints = current.waterLinks;
                        neighbourLinkCosts = current.waterLinkCosts;
                    break;
                    case UnitBlueprint.MovementType.air:
                        break;
                    case UnitBlueprint.MovementType.constructionFlood:
                        break;
                }

                // Indices cover the eight directions, and a null link means there is no crossing
                // into that neighbour.
                for (int i = 0; i<8; i++)
                {
                    if (neighbourLinksPoints[i] == null) { continue; } // not al neighbours has to have link in this area

                    float newCost = areaCostSoFar[current] + neighbourLinkCosts[i];

                    Area next = SimManager.instance.sim.areas.GetAreaFromWorldPoint(neighbourLinksPoints[i]);
                    
                    // A neighbour is queued again whenever it is reached more cheaply, and its
                    // cameFrom entry is replaced.
                    if (!areaCostSoFar.ContainsKey(next) || newCost < areaCostSoFar[next])
                    {
                        areaCostSoFar[next] = newCost;

                        float priority = newCost + Heuristic(next.areaPoint, areaGoal.areaPoint);
                        areaFrontier.Enqueue(next, priority);
                        areaCameFrom[next] = current;
                    }
                }

                // This counts areas recorded, not areas expanded. Once more than maxSpread are
                // known, the search gives up and longPath stays empty.
                if (areaCameFrom.Count > maxSpread) { return; }
            }
        }

        /// <summary>
        /// Returns the direction indices 0 to 7 whose link point is non-null for the movement type;
        /// air and constructionFlood give an empty array. neighbourList is reused between calls,
        /// but ToArray returns a new array each time.
        /// </summary>
        public int[] AreaNeighbours(Area ofArea, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();

            switch (movementType)
            {
                case UnitBlueprint.MovementType.ground:
                    for (int i = 0; i < 8; i++) { if (ofArea.groundLinks[i] != null) { neighbourList.Add(i); } } // store points in DIRS
                    break;
                case UnitBlueprint.MovementType.water:
                    for (int i = 0; i < 8; i++) { if (ofArea.waterLinks[i] != null) { neighbourList.Add(i); } }
                    break;
                case UnitBlueprint.MovementType.air:
                    break;
                case UnitBlueprint.MovementType.constructionFlood:
                    break;
            }

            return neighbourList.ToArray();
        }

        /// <summary>
        /// Octile distance in area units, with x wrapped across the seam. With areasInRow 40,
        /// node.x 35 and goal.x 3 give x = 40 - 35 + 3 = 8 instead of 32. With y = 3 the result is
        /// 8 + 3 + (1.414 - 2) * 3 ≈ 9.24.
        /// </summary>
        public static float Heuristic(AreaPoint node, AreaPoint goal)
        {
            float x;

            if (node.x > upperQuarter && goal.x < lowerQuarter) { x = wholeWorld - node.x + goal.x; }
            else if (goal.x > upperQuarter && node.x < lowerQuarter) { x = wholeWorld - goal.x + node.x; }
            else { x = Math.Abs(node.x - goal.x); }
            
            float y = Math.Abs(node.y - goal.y);

            // Octile distance
            return x + y + (Pathfinder.diagonalLength - 2) * Math.Min(x, y);
        }

        /// <summary>
        /// Air always passes. For other types an empty area route is not final, because a goal area
        /// reached straight from the start area also yields an empty one. The tile Pathfinder,
        /// without enemy avoidance and with its default spread, then decides, so false comes back
        /// only when both searches are empty.
        /// </summary>
        public static bool Passage(Point a, Point b, UnitBlueprint.MovementType movementType)
        {
            if (movementType == UnitBlueprint.MovementType.air) { return true; }

            LongPathfinder longPathfinder = new LongPathfinder(a, b, movementType);
            if (longPathfinder.longPath == null || longPathfinder.longPath.Count == 0)
            {
                Pathfinder pathfinder = new Pathfinder(a, b, movementType, false);
                if (pathfinder.path == null || pathfinder.path.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }

    
}
