using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Enemy settings and the search for the nearest enemy. numOfEnemyTypes is set before the
    /// first SimData is made, so it is not left to Awake.
    /// </summary>
    public class EnemyManager : MonoBehaviour
    {
        public static EnemyManager instance;

        public static int numOfEnemyTypes = 3;

        // Per difficulty: scales the bugs' damage to liberated houses
        public float[] houseDamageModifiers;

        // Per enemy type: the hit points of one bug, the damage one bug deals in a second, and
        // the type's share of the bugs an area breeds
        public float[] bugHitpoints;
        public float[] bugDamage;
        public float[] breedShares;

        // Per Giant.Type: hit points, and the damage a giant deals in a second
        public float[] giantHitpoints;
        public float[] giantDamage;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The nearest tile with bugs or living giant within range (straight distance). When the
        /// giant is as near or nearer, giant is set and target is its point; otherwise giant is
        /// null. Hives are not counted. Returns false with both null when nothing is in range.
        /// </summary>
        public bool NearestEnemy(Point from, int range, out Point target, out Giant giant)
        {
            Sim sim = SimManager.instance.sim;
            target = null;
            giant = null;
            float nearest = float.MaxValue;

            for (int x = from.x - range - Area.areaSize; x <= from.x + range + Area.areaSize; x += Area.areaSize)
            {
                for (int y = from.y - range - Area.areaSize; y <= from.y + range + Area.areaSize; y += Area.areaSize)
                {
                    Area area = sim.areas.GetAreaFromWorldPoint(new Point(x, y));
                    if (area == null || area.enemies == null)
                        continue;
                    for (int i = area.enemies.Count - 1; i >= 0; i--)
                    {
                        Point p = area.enemies[i];
                        float dist = Point.Distance(from, p);
                        if (dist <= range && dist < nearest && sim.horde.EnemyPresent(p))
                        {
                            nearest = dist;
                            target = p;
                        }
                    }
                }
            }

            for (int i = sim.simData.giants.Count - 1; i >= 0; i--)
            {
                Giant g = sim.simData.giants[i];
                if (g.Health() <= 0f)
                    continue;
                float dist = Point.Distance(from, g.point);
                if (dist <= range && dist <= nearest)
                {
                    nearest = dist;
                    giant = g;
                    target = g.point;
                }
            }

            return target != null;
        }
    }
}
