/*
 * Finds tile paths on a map that wraps horizontally. The constructor rejects impassable endpoints,
 * sends air units down a straight line through AirWay, and runs A* in Short for all other movement
 * types. Short asks Neighbours for the usable directions around each tile. Neighbours also fills
 * the shared tileCosts buffer, which Short must read before the next call overwrites it. Results
 * are left in path, ordered from goal to start, together with pathDiagonals, totalCosts and the
 * search maps cameFrom, costSoFar and stepCosts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priority_Queue;

namespace Brinetor
{
    public class Pathfinder
    {
        public static float diagonalLength = Mathf.Sqrt(2);
        public static float upperQuarter = Grid.mapWidth * 0.75f;
        public static float lowerQuarter = Grid.mapWidth * 0.25f;
        public static float wholeWorld = Grid.mapWidth;

        /// <summary>
        /// costs[i] is the base cost of a step along DIRS[i]: indices 0 to 3 are orthogonal at 1,
        /// and 4 to 7 are diagonal at about √2. Each diagonal lies between two orthogonals that
        /// Neighbours checks: 4 between 0 and 1, 5 between 2 and 1, 6 between 2 and 3, and 7
        /// between 0 and 3.
        /// </summary>
        public static readonly float[] costs = new float[] { 1, 1, 1, 1, 1.414213f, 1.414213f, 1.414213f, 1.414213f };
        public static readonly Point[] DIRS = new Point[] { new Point(1,0), new Point(0, 1),
            new Point(-1, 0), new Point(0, -1), new Point(1, 1), new Point(-1,1), new Point(-1,-1), new Point(1,-1) };

        public Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();

        public Dictionary<Point, float> stepCosts = new Dictionary<Point, float>();

        public float totalCosts = 0;

        public List<Point> path = new List<Point>();
        public List<bool> pathDiagonals = new List<bool>();

        public Point start;
        public Point goal;
        public bool avoidEnemy;

        /// <summary>
        /// Per-direction terrain or building cost written by Neighbours. Entries for directions it
        /// skipped keep values from an earlier call; Short reads only the indices Neighbours
        /// returns.
        /// </summary>
        float[] tileCosts = new float[8];
        private List<int> neighbourList = new List<int>();

        /// <summary>
        /// Blocked flags for the four orthogonal directions, reset on each Neighbours call.
        /// </summary>
        bool[] walls = new bool[4];

        /// <summary>
        /// start, goal and avoidEnemy are set only after both endpoint checks pass. When a check
        /// fails, they keep their defaults and path stays empty.
        /// </summary>
        public Pathfinder(Point start, Point goal, UnitBlueprint.MovementType movementType, bool avoidEnemy, int maxSpread = 2048)
        {
            if (UnitManager.instance.CanMoveOver(movementType, start) == false) { return; }
            if (UnitManager.instance.CanMoveOver(movementType, goal) == false) { return; }

            this.start = start;
            this.goal = goal;
            this.avoidEnemy = avoidEnemy;

            if (movementType == UnitBlueprint.MovementType.air)
            {
                AirWay(start, goal);
                return;
            }

            Short(start, goal, movementType, maxSpread);
        }

        public void Short(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread)
        {
            SimplePriorityQueue<Point> frontier = new SimplePriorityQueue<Point>();
            frontier.Enqueue(start, 0);

            cameFrom[start] = start;
            costSoFar[start] = 0;

            while (frontier.Count > 0)
            {
                Point current = frontier.Dequeue();

                if (current.Equals(goal))
                {
                    // vozejk
                    Point pathPoint = new Point(goal.x, goal.y);

                    // Each entry is flagged and costed by the step into it, the goal's first.
                    stepCosts.TryGetValue(pathPoint, out float cost);
                    // The loop adds the step cost of every point except start, so totalCosts is
                    // the sum of the steps taken. Two straight steps onto tiles of cost 1 and 2
                    // give 3.
                    totalCosts = 0;

                    while (pathPoint != start)
                    {
                        path.Add(pathPoint);
                        // True when both x and y differ from the predecessor, that is, when the
                        // step into this point was diagonal; a point with no predecessor gives
                        // false.
                        pathDiagonals.Add(cameFrom.TryGetValue(pathPoint, out Point previous) && previous.x != pathPoint.x && previous.y != pathPoint.y);

                        totalCosts += cost;

                        if (!cameFrom.TryGetValue(pathPoint, out pathPoint))
                            break;

                        stepCosts.TryGetValue(pathPoint, out cost);
                    }

                    // Start is added after the loop with the flag false, so when start equals
                    // goal, path holds one entry and totalCosts is 0.
                    path.Add(start);
                    pathDiagonals.Add(false);

                    return;
                }

                // Defines what neighbour points unit can move over
                int[] neighbourPoints = Neighbours(current, movementType);
                
                for (int i = 0; i < neighbourPoints.Length; i++)
                {
                    // Absolute costs between the neighbour (1.0 / 1.4) + cost of tile (grass / metall etc.)
                    float stepCost = costs[neighbourPoints[i]] * tileCosts[neighbourPoints[i]];

                    // For each neighbour point it calculates the distance from start
                    float newCost = costSoFar[current] + stepCost;

                    Point nextPoint = current + DIRS[neighbourPoints[i]];

                    // If neighbour point isnt sorted in a priority / is cheaper -> change to new path / with new costs
                    if (!costSoFar.ContainsKey(nextPoint) || newCost < costSoFar[nextPoint])
                    {
                        // Rubber band filter
                        // this if is here because using FP numbers we are not sure if its a insanely big number or not
                        if (newCost < 1000000)
                        {
                            // Only costs under the limit are recorded, so a tile whose cost alone
                            // reaches the limit is never entered.
                            costSoFar[nextPoint] = newCost;
                            stepCosts[nextPoint] = stepCost;

                            // The tileCosts * 10 term ranks the frontier heavily by the terrain of
                            // the last step: a cost-3 tile adds 30, against 10 for cost 1.
                            // Expansion order therefore leans toward cheap tiles beyond what the
                            // cost so far implies.
                            float priority = newCost + Heuristic(nextPoint, goal) + tileCosts[neighbourPoints[i]] * 10;
                            frontier.Enqueue(nextPoint, priority);
                            cameFrom[nextPoint] = current;
                        }
                    }
                }

                // The search gives up once more than maxSpread points are known, and path then
                // stays empty.
                if (cameFrom.Count > maxSpread)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the direction indices a unit may step to from ofPoint. Orthogonals come first in
        /// DIRS, so by the time a diagonal is checked, walls already holds both of its flanks.
        /// </summary>
        public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();

            // Walls are in 0, 3 direction points. It asks if opposite two neighbour points are not walls. Is so -> allow entering this tile
            for (int i = 0; i < 4; i++) { walls[i] = false; }

            bool isWall = false;

            for (int i = 0; i<DIRS.Length; i++)
            {
                Point check = ofPoint + DIRS[i];

                // outside of map, point is not accessible by movement type
                if (UnitManager.instance.CanMoveOver(movementType, check))
                {
                    // Tiles with a building cost MoveHendicap. The goal tile is always allowed at
                    // cost 1 and skips wall marking, the enemy penalty and the diagonal checks.
                    Building building = BuildingManager.instance.GetBuilding(check);
                    if (building == null)
                    {
                        Biome biome = Grid.instance.GetBiome(check);
                        tileCosts[i] = biome.moveCost;
                    }
                    else
                    {
                        // Has to go there - so allow it
                        if (goal == check)
                        {
                            tileCosts[i] = 1; neighbourList.Add(i);
                            continue;
                        }

                        tileCosts[i] = building.MoveHendicap();

                        // Only standing, non-barbed-wire wall buildings in orthogonal directions
                        // count as walls. The wall tile itself is still returned as a neighbour at
                        // its handicap cost.
                        if (i < 4 && building.GetBlueprint().functionWall && building.type != Building.Type.barbedWire && building.Health() > 0)
                        {
                            isWall = true;
                            walls[i] = true;
                        }
                    }

                    if (avoidEnemy)
                    {
                        if (SimManager.instance.sim.horde.EnemyPresentAround(check))
                        {
                            // A tile near enemies costs 2 more; grass at 1 becomes 3, so a
                            // straight step onto it costs 3.
                            tileCosts[i] += 2;
                        }
                    }

                    bool allow = true;
                    // Diagonals cannot move through wall
                    if (i == 4)
                    {
                        // A diagonal is refused only when a wall building was seen (isWall) and
                        // both flanking orthogonals are blocked, either by a wall or by an
                        // impassable tile. With a wall to the east (0) and water to the north (1)
                        // for a ground unit, direction 4 is refused. With only impassable terrain
                        // on both flanks, it stays allowed.
                        if (isWall && walls[0] && walls[1]) { allow = false; }
                    }
                    else if (i == 5)
                    {
                        if (isWall && walls[2] && walls[1]) { allow = false; }
                    }
                    else if (i == 6)
                    {
                        if (isWall && walls[2] && walls[3]) { allow = false; }
                    }
                    else if (i == 7)
                    {
                        if (isWall && walls[0] && walls[3]) { allow = false; }
                    }

                    if (allow) { neighbourList.Add(i); }
                }
                else
                {
                    // Impassable or off-map orthogonals count as blocked for the diagonal check
                    // but do not set isWall.
                    if (i < 4)
                    {
                        walls[i] = true;
                    }
                } // Oblast za mapou
            }

            return neighbourList.ToArray();
        }

        /// <summary>
        /// Octile distance in tiles, with x wrapped across the seam. With mapWidth 200, node.x 190
        /// and goal.x 10 give x = 200 - 190 + 10 = 20 instead of 180.
        /// </summary>
        public static float Heuristic(Point node, Point goal)
        {
            float x;

            if (node.x > upperQuarter && goal.x < lowerQuarter) { x = wholeWorld - node.x + goal.x; }
            else if (goal.x > upperQuarter && node.x < lowerQuarter) { x = wholeWorld - goal.x + node.x; }
            else { x = Math.Abs(node.x - goal.x); }

            float y = Math.Abs(node.y - goal.y);

            // Octile distance
            return x + y + (diagonalLength - 2) * Math.Min(x, y);
        }

        /// <summary>
        /// Straight-line route for air units. When the x gap exceeds half the map width, the
        /// endpoint on the low side is shifted by one map width so the line crosses the seam, and
        /// path points at or beyond mapWidth are then folded back. With width 200, start.x 190 and
        /// goal.x 10, tempGoal.x becomes 210 and points 200 to 210 end up at 0 to 10.
        /// </summary>
        private void AirWay(Point start, Point goal)
        {
            // Create a temp point for manipulation
            Point tempStart = new Point(start.x, start.y);
            Point tempGoal = new Point(goal.x, goal.y);

            bool warping = false;

            if (Mathf.Abs(start.x - goal.x) > Grid.mapWidth / 2)
            {
                if (start.x > Grid.mapWidth / 2 && goal.x < Grid.mapWidth / 2) { warping = true; tempGoal.x += Grid.mapWidth; }
                if (goal.x > Grid.mapWidth / 2 && start.x < Grid.mapWidth / 2) { warping = true; tempStart.x += Grid.mapWidth; }
            }

            // The line runs from goal to start, the same goal-first order Short produces, and no
            // step is flagged as diagonal.
            path = new List<Point>(Utils.GetStraightLine(tempGoal, tempStart));
            pathDiagonals = new List<bool>();
            for (int i = 0; i < path.Count; i++)
            {
                pathDiagonals.Add(false);
            }

            // If was warping - normalize the map width
            if (warping)
            {
                for (int i = 0; i < path.Count; i++)
                {
                    if (path[i].x >= Grid.mapWidth) { path[i].x -= Grid.mapWidth; }
                }
            }
        }
    }
}
