using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// The bugs. simData.enemies holds, for each tile, the number of bugs of each type
    /// (EnemyManager.numOfEnemyTypes entries, fractional because damage removes parts of bugs).
    /// Every key is registered once in its area: RegisterEnemy when a key is added, UnRegisterEnemy
    /// when it is removed. Runs inside the sim step, so it touches no GameObject.
    /// </summary>
    public class Horde
    {
        /// <summary>
        /// The giants of simData.giants, found by ID or by point.
        /// </summary>
        public class Giants
        {
            Sim sim;

            public Giants(Sim sim)
            {
                this.sim = sim;
            }

            public Giant GetGiant(int id)
            {
                List<Giant> giants = sim.simData.giants;
                for (int i = giants.Count - 1; i >= 0; i--)
                {
                    if (giants[i].ID == id)
                        return giants[i];
                }
                return null;
            }

            /// <summary>
            /// A living giant on the point comes first; a dead one is returned only if no other
            /// giant stands there.
            /// </summary>
            public Giant GetGiant(Point point)
            {
                List<Giant> giants = sim.simData.giants;
                Giant dead = null;
                for (int i = giants.Count - 1; i >= 0; i--)
                {
                    if (giants[i].point == point)
                    {
                        if (giants[i].Health() > 0f)
                            return giants[i];
                        dead = giants[i];
                    }
                }
                return dead;
            }
        }

        Sim sim;

        public Giants giants;

        /// <summary>
        /// Damage queued by a nuke for enemy and hive points. The horde deals the enemies' share,
        /// the hive deals the tentacles' share and clears it.
        /// </summary>
        public Dictionary<Point, float> killNuke;

        public Horde(Sim sim)
        {
            this.sim = sim;
            giants = new Giants(sim);
            killNuke = new Dictionary<Point, float>();
        }

        public void Advance(float stepTime, SimData data)
        {
            // Nuke damage queued this tick
            if (killNuke.Count > 0)
            {
                foreach (KeyValuePair<Point, float> kill in killNuke)
                {
                    DamageBugs(kill.Key, kill.Value);
                }
            }
            // Breeding, spreading, attacks and giants: issue 11.
        }

        /// <summary>
        /// Every key is registered in its area again, and short arrays are padded to the number of
        /// enemy types.
        /// </summary>
        public void AfterLoad()
        {
            SimData data = sim.simData;
            data.bugsKilled = Padded(data.bugsKilled);
            List<Point> points = new List<Point>(data.enemies.Keys);
            foreach (Point point in points)
            {
                data.enemies[point] = Padded(data.enemies[point]);
                sim.areas.RegisterEnemy(point);
            }
            foreach (BugAttack bugAttack in data.bugAttacks)
            {
                if (bugAttack.flood == null)
                {
                    bugAttack.flood = new BugAttack.Flood();
                }
            }
            killNuke.Clear();
        }

        /// <summary>
        /// Drops tiles with no bugs left and dead giants, and pads short arrays.
        /// </summary>
        public void Cleanup(SimData data)
        {
            List<Point> empty = new List<Point>();
            List<Point> shortArrays = new List<Point>();
            foreach (KeyValuePair<Point, float[]> kvp in data.enemies)
            {
                if (Total(kvp.Value) <= 0f)
                {
                    empty.Add(kvp.Key);
                }
                else if (kvp.Value.Length < EnemyManager.numOfEnemyTypes)
                {
                    shortArrays.Add(kvp.Key);
                }
            }
            foreach (Point point in empty)
            {
                data.enemies.Remove(point);
                sim.areas.UnRegisterEnemy(point);
            }
            foreach (Point point in shortArrays)
            {
                data.enemies[point] = Padded(data.enemies[point]);
            }
            data.giants.RemoveAll(g => g.Health() <= 0f);
        }

        public bool EnemyPresent(Point point)
        {
            float[] enemies;
            if (sim.simData.enemies.TryGetValue(point, out enemies))
            {
                return Total(enemies) > 0f;
            }
            return false;
        }

        /// <summary>
        /// Looks at the square of tiles within range of the point, the point included.
        /// </summary>
        public bool EnemyPresentAround(Point point, int range = 1)
        {
            for (int x = point.x - range; x <= point.x + range; x++)
            {
                for (int y = point.y - range; y <= point.y + range; y++)
                {
                    if (y < 0 || y >= Grid.mapHeight)
                        continue;
                    if (EnemyPresent(new Point(WrapX(x), y)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The tiles with bugs on the point and its eight neighbours.
        /// </summary>
        public Point[] EnemiesAround(Point point)
        {
            List<Point> around = new List<Point>();
            for (int x = point.x - 1; x <= point.x + 1; x++)
            {
                for (int y = point.y - 1; y <= point.y + 1; y++)
                {
                    if (y < 0 || y >= Grid.mapHeight)
                        continue;
                    Point p = new Point(WrapX(x), y);
                    if (EnemyPresent(p))
                        around.Add(p);
                }
            }
            return around.ToArray();
        }

        public float NumOfEnemies(Point point)
        {
            float[] enemies;
            if (sim.simData.enemies.TryGetValue(point, out enemies))
            {
                return Total(enemies);
            }
            return 0f;
        }

        /// <summary>
        /// A living giant on the point takes the damage; otherwise the bugs there do.
        /// </summary>
        public void InflictDamage(Point point, float damage)
        {
            Giant giant = giants.GetGiant(point);
            if (giant != null && giant.Health() > 0f)
            {
                giant.Hurt(damage);
                return;
            }
            DamageBugs(point, damage);
        }

        /// <summary>
        /// One point of damage kills one bug. The kills are split over the types by their share of
        /// the tile: 6 damage on 10 small and 20 big bugs kills 2 small and 4 big. An emptied tile
        /// leaves the dictionary and its area.
        /// </summary>
        void DamageBugs(Point point, float damage)
        {
            SimData data = sim.simData;
            float[] enemies;
            if (damage <= 0f || !data.enemies.TryGetValue(point, out enemies))
                return;
            float total = Total(enemies);
            float share = total > damage ? damage / total : 1f;
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i] <= 0f)
                    continue;
                float killed = enemies[i] * share;
                enemies[i] -= killed;
                if (i < data.bugsKilled.Length)
                {
                    data.bugsKilled[i] += killed;
                }
            }
            if (share >= 1f)
            {
                data.enemies.Remove(point);
                sim.areas.UnRegisterEnemy(point);
            }
        }

        static float Total(float[] enemies)
        {
            if (enemies == null)
                return 0f;
            float total = 0f;
            for (int i = 0; i < enemies.Length; i++)
            {
                total += enemies[i];
            }
            return total;
        }

        static float[] Padded(float[] enemies)
        {
            if (enemies != null && enemies.Length >= EnemyManager.numOfEnemyTypes)
                return enemies;
            float[] padded = new float[EnemyManager.numOfEnemyTypes];
            if (enemies != null)
            {
                Array.Copy(enemies, padded, enemies.Length);
            }
            return padded;
        }

        static int WrapX(int x)
        {
            // x wraps around the map, as in Point.
            if (Grid.mapWidth <= 0)
                return x;
            x %= Grid.mapWidth;
            if (x < 0)
                x += Grid.mapWidth;
            return x;
        }
    }
}
