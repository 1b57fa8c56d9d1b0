namespace Brinetor
{
    /// <summary>
    /// Where units can walk from a tile or a building: range bounds the flood in x and y, maxCost
    /// the walking cost, so a tile behind a long detour is left out.
    /// </summary>
    public class FloodUnitWalkPathfinder : FloodPathfinder
    {
        public FloodUnitWalkPathfinder(Point start, int range, float maxCost, UnitBlueprint.MovementType movementType)
        {
            Flood(start, range, maxCost, movementType, null);
        }

        public FloodUnitWalkPathfinder(Building building, int range, float maxCost, UnitBlueprint.MovementType movementType)
            : this(building.point, range, maxCost, movementType)
        {
        }

        public bool ContainsKey(Point point)
        {
            return costSoFar.ContainsKey(point);
        }

        public float CostSoFar(Point point)
        {
            return costSoFar[point];
        }

        /// <summary>
        /// The cheapest reached neighbour of point (a tile the flood cannot enter, like a
        /// resource); null if no neighbour was reached.
        /// </summary>
        public Point NearestAccesible(Point point)
        {
            Point nearest = null;
            float nearestCost = float.MaxValue;
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point check = point + Pathfinder.DIRS[i];
                float cost;
                if (costSoFar.TryGetValue(check, out cost) && cost < nearestCost)
                {
                    nearestCost = cost;
                    nearest = check;
                }
            }
            return nearest;
        }

        public void Clear()
        {
            flooded.Clear();
            costSoFar.Clear();
        }
    }
}
