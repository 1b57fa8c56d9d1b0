using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// Floods from a tile until it reaches one of the targets: result is the cheapest one to
    /// walk to, null when none lies within range.
    /// </summary>
    public class FloodMultiTargetPathfinder : FloodPathfinder
    {
        public Point result;

        public FloodMultiTargetPathfinder(Point start, List<Point> targets, int range, UnitBlueprint.MovementType movementType)
        {
            result = Flood(start, range, float.MaxValue, movementType, new HashSet<Point>(targets));
        }
    }
}
