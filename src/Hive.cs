using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// The hives: tentacles in simData.hive, each belonging to a nest. sim.hiveNestPoints, not saved,
    /// holds the nests that still have tentacles. Runs inside the sim step after the horde.
    /// </summary>
    public class Hive
    {
        // A new game gets hiveNests nests at the meeting points farthest from the start, at
        // least hiveNestSeparation apart; the farthest is the mother.
        static int hiveNests = 3;
        static float hiveNestSeparation = 48f;
        // Each nest grows a tentacle every tentacleGrowTime seconds onto the free ground of the
        // nest's tile and its eight neighbours.
        static float tentacleGrowTime = 10f;
        static float tentacleHitpoints = 30f;
        static float nestHitpoints = 100f;
        // The bugs a tentacle feeds into the horde in a second, while its area has fewer than
        // the horde's maxBugsPerArea and no fight
        static float tentacleBugs = 0.05f;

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
            SimData data = sim.simData;
            // Meeting points and houses are ready only once the areas are populated.
            if (Areas.populatingAreas)
                return;
            // Once a game: the hive has never had a tentacle or lost a nest.
            if (data.hive.Count == 0 && data.motherPoint == null && data.hivesKilled == 0)
            {
                Seed(data);
            }
            Fight(data);
            Grow(stepTime, data);
            Feed(stepTime, data);
        }

        void Seed(SimData data)
        {
            Point start = data.startPoint != null ? data.startPoint : new Point(0, 0);
            List<Area> areas = new List<Area>();
            foreach (Area area in sim.areas.areas)
            {
                if (area.groundMeeting != null)
                    areas.Add(area);
            }
            areas.Sort((a, b) => Point.Distance(b.groundMeeting, start).CompareTo(Point.Distance(a.groundMeeting, start)));
            foreach (Area area in areas)
            {
                if (sim.hiveNestPoints.Count >= hiveNests)
                    break;
                bool apart = true;
                foreach (Point nest in sim.hiveNestPoints)
                {
                    if (Point.Distance(nest, area.groundMeeting) < hiveNestSeparation)
                        apart = false;
                }
                if (!apart)
                    continue;
                sim.hiveNestPoints.Add(area.groundMeeting);
                AddTentacle(area.groundMeeting, area.groundMeeting);
            }
            if (sim.hiveNestPoints.Count > 0)
            {
                data.motherPoint = sim.hiveNestPoints[0];
            }
        }

        void AddTentacle(Point point, Point nest)
        {
            Tentacle tentacle = new Tentacle();
            tentacle.nest = nest;
            tentacle.health = point == nest ? nestHitpoints : tentacleHitpoints;
            sim.simData.hive.Add(point, tentacle);
            sim.areas.RegisterHive(point);
        }

        /// <summary>
        /// Melee on a tentacle's tile strikes the tentacle too: ActionFightMelee only hits the
        /// bugs around and draws blood, so in a blooded area each unit on a tentacle whose melee
        /// struck this step (its aim just reset) deals its MeleeDamage to it.
        /// </summary>
        void Fight(SimData data)
        {
            bool hit = false;
            foreach (KeyValuePair<Point, Tentacle> kvp in data.hive)
            {
                if (!sim.areas.GetAreaFromWorldPoint(kvp.Key).IsBlooded())
                    continue;
                foreach (Unit unit in sim.areas.FindUnitsOnPoint(kvp.Key))
                {
                    ActionFightMelee fight = unit.CurrentAction() as ActionFightMelee;
                    if (fight != null && fight.aim == 0f)
                    {
                        kvp.Value.health -= unit.MeleeDamage();
                        hit = true;
                    }
                }
            }
            if (hit)
            {
                RemoveDead();
            }
        }

        // Every tentacleGrowTime seconds played, each nest grows a tentacle onto the first free
        // ground tile of its nine (the nest's own tile first).
        void Grow(float stepTime, SimData data)
        {
            if ((int)(data.timePlayed / tentacleGrowTime) == (int)((data.timePlayed - stepTime) / tentacleGrowTime))
                return;
            foreach (Point nest in sim.hiveNestPoints)
            {
                for (int i = -1; i < Pathfinder.DIRS.Length; i++)
                {
                    Point point = i < 0 ? nest : nest + Pathfinder.DIRS[i];
                    if (point.y >= Grid.mapHeight || point.x >= Grid.mapWidth || data.hive.ContainsKey(point))
                        continue;
                    if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, point))
                        continue;
                    if (BuildingManager.instance.GetBuilding(point) != null || sim.areas.FindUnitsOnPoint(point).Length > 0)
                        continue;
                    AddTentacle(point, nest);
                    break;
                }
            }
        }

        // Living tentacles feed bugs into the horde on their tiles, in the shares an area breeds.
        void Feed(float stepTime, SimData data)
        {
            float[] shares = EnemyManager.instance.breedShares;
            foreach (Point point in data.hive.Keys)
            {
                Area area = sim.areas.GetAreaFromWorldPoint(point);
                if (area.IsBlooded() || area.EnemyTotalCount() >= Horde.maxBugsPerArea)
                    continue;
                for (int i = 0; i < shares.Length && i < EnemyManager.numOfEnemyTypes; i++)
                {
                    horde.AddBugs(point, i, tentacleBugs * stepTime * shares[i]);
                }
            }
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
