using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// The hives: tentacles in simData.hive, each belonging to a nest. sim.hiveNestPoints, not saved,
    /// holds the nests that still have tentacles. Runs inside the sim step after the horde.
    /// </summary>
    public class Hive
    {
        Sim sim;

        public Horde horde;

        /// <summary>
        /// Set by every nuke: its queued damage in horde.killNuke waits for the next Advance.
        /// </summary>
        public bool nukeOff;

        public Hive(Sim sim)
        {
            this.sim = sim;
        }

        public void Advance(float stepTime)
        {
            if (nukeOff)
            {
                bool hit = false;
                foreach (KeyValuePair<Point, float> kill in horde.killNuke)
                {
                    Tentacle tentacle;
                    if (sim.simData.hive.TryGetValue(kill.Key, out tentacle))
                    {
                        tentacle.health -= kill.Value;
                        hit = true;
                    }
                }
                // The horde has dealt its share already this tick.
                horde.killNuke.Clear();
                nukeOff = false;
                if (hit)
                {
                    RemoveDead();
                }
            }
            // Growth, and the fighters' damage to tentacles: issue 11.
        }

        /// <summary>
        /// Every tentacle is registered in its area again and the nest list is rebuilt.
        /// </summary>
        public void AfterLoad()
        {
            sim.hiveNestPoints.Clear();
            foreach (KeyValuePair<Point, Tentacle> kvp in sim.simData.hive)
            {
                sim.areas.RegisterHive(kvp.Key);
                if (kvp.Value.nest != null && !sim.hiveNestPoints.Contains(kvp.Value.nest))
                {
                    sim.hiveNestPoints.Add(kvp.Value.nest);
                }
            }
        }

        /// <summary>
        /// The health of the tentacle on the point, or 0.
        /// </summary>
        public float HiveValue(Point point)
        {
            Tentacle tentacle;
            if (sim.simData.hive.TryGetValue(point, out tentacle) && tentacle.health > 0f)
            {
                return tentacle.health;
            }
            return 0f;
        }

        public Point[] AliveHivesPoints()
        {
            return sim.hiveNestPoints.ToArray();
        }

        /// <summary>
        /// Dead tentacles leave; a nest left without tentacles is killed, and the mother point
        /// goes with its tentacle.
        /// </summary>
        void RemoveDead()
        {
            SimData data = sim.simData;
            List<Point> dead = new List<Point>();
            foreach (KeyValuePair<Point, Tentacle> kvp in data.hive)
            {
                if (kvp.Value.health <= 0f)
                {
                    dead.Add(kvp.Key);
                }
            }
            foreach (Point point in dead)
            {
                data.hive.Remove(point);
                sim.areas.UnRegisterHive(point);
                if (data.motherPoint == point)
                {
                    data.motherPoint = null;
                }
            }
            for (int i = sim.hiveNestPoints.Count - 1; i >= 0; i--)
            {
                bool alive = false;
                foreach (Tentacle tentacle in data.hive.Values)
                {
                    if (tentacle.nest == sim.hiveNestPoints[i])
                    {
                        alive = true;
                        break;
                    }
                }
                if (!alive)
                {
                    sim.hiveNestPoints.RemoveAt(i);
                    data.hivesKilled++;
                }
            }
        }
    }
}
