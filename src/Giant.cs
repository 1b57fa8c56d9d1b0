using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// A giant monster. Kept in simData.giants; fights and actions hold it by ID, so an ID is never
    /// reused. A dead giant stays in the list until the horde's cleanup, so callers test Health().
    /// </summary>
    [Serializable]
    public class Giant
    {
        public enum Type
        {
            basic
        }

        public int ID;
        public Point point;
        public Type type;
        public float health;

        // Where it walks (a building of an area it can attack, or the area's meeting point), the
        // path there from the goal back to the giant, and the walk toward the next tile.
        public Point goal;
        public List<Point> path;
        public float walk;

        /// <summary>
        /// Never below 0, so callers can test for exactly 0.
        /// </summary>
        public float Health()
        {
            if (health < 0f)
            {
                return 0f;
            }
            return health;
        }

        /// <summary>
        /// The kill is counted once, on the hit that takes health to 0.
        /// </summary>
        public void Hurt(float hurt)
        {
            if (health <= 0f)
            {
                return;
            }
            health -= hurt;
            if (health <= 0f)
            {
                health = 0f;
                SimManager.instance.sim.simData.giantsKilled[(int)type]++;
            }
        }
    }
}
