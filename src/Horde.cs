using System;
using System.Collections.Generic;
using UnityEngine;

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

        // An abandoned city area breeds this many bugs a second for each of its houses, up to
        // maxBugsPerArea (above Area.minEnemPresenceGiantSpawn, so a full area can raise a giant).
        static float bugsPerHouse = 0.02f;
        public static float maxBugsPerArea = 1500f;
        // A tile holds this many bugs; more spill over to the emptiest neighbour in the area.
        static float bugsPerTile = 25f;
        // Swarms move a tile this many times a second, all together.
        static float bugSpeed = 1f;
        // Idle bugs go for targets within this many tiles.
        static int bugSight = 6;

        // Bug attacks: the first comes after a calm start, then one each interval. A wave lasts
        // at most bugAttackDuration and needs an area with minBugAttackBugs bugs within
        // bugAttackRange of what it attacks.
        static float firstBugAttack = 900f;
        static float bugAttackInterval = 600f;
        static float bugAttackDuration = 300f;
        static float minBugAttackBugs = 30f;
        static int bugAttackRange = 64;

        // Giants walk this many tiles a second
        static float giantSpeed = 1f;

        Sim sim;

        public Giants giants;

        /// <summary>
        /// Damage queued by a nuke for enemy and hive points. The horde deals the enemies' share,
        /// the hive deals the tentacles' share and clears it.
        /// </summary>
        public Dictionary<Point, float> killNuke;

        struct Move
        {
            public Point from;
            public Point to;
            public float share;
        }

        List<Point> tiles = new List<Point>();
        List<Move> moves = new List<Move>();
        Dictionary<Area, bool> targetsNear = new Dictionary<Area, bool>();
        Dictionary<Area, bool> targetsIn = new Dictionary<Area, bool>();
        List<Point> reach = new List<Point>();

        public Horde(Sim sim)
        {
            this.sim = sim;
            giants = new Giants(sim);
            killNuke = new Dictionary<Point, float>();
        }

        public void Advance(float stepTime, SimData data)
        {
            // Meeting points, links and houses are ready only once the areas are populated.
            if (!Areas.populatingAreas)
            {
                ScheduleBugAttacks(stepTime, data);
                AdvanceSwarms(stepTime, data);
                Breed(stepTime, data);
                AdvanceGiants(stepTime, data);
            }

            // Nuke damage queued this tick. This stays last: a nuke set off by the horde's own
            // attacks above still has its enemies' share dealt this tick.
            if (killNuke.Count > 0)
            {
                foreach (KeyValuePair<Point, float> kill in killNuke)
                {
                    DamageBugs(kill.Key, kill.Value);
                }
            }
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
        /// Bugs of one type come onto a tile: breeding, the hive's tentacles and the swarms'
        /// moves all add them here, so a new tile is registered in its area once.
        /// </summary>
        public void AddBugs(Point point, int type, float count)
        {
            if (count <= 0f)
                return;
            Tile(point)[type] += count;
        }

        float[] Tile(Point point)
        {
            float[] enemies;
            if (!sim.simData.enemies.TryGetValue(point, out enemies))
            {
                enemies = new float[EnemyManager.numOfEnemyTypes];
                sim.simData.enemies.Add(point, enemies);
                sim.areas.RegisterEnemy(point);
            }
            return enemies;
        }

        /// <summary>
        /// The damage goes against the bugs' hit points (EnemyManager.bugHitpoints), and every
        /// type loses the same share of its bugs: 20 damage on 10 bugs of 1 hit point and 10 of 3
        /// kills half of each. An emptied tile leaves the dictionary and its area.
        /// </summary>
        void DamageBugs(Point point, float damage)
        {
            SimData data = sim.simData;
            float[] enemies;
            if (damage <= 0f || !data.enemies.TryGetValue(point, out enemies))
                return;
            float hitpoints = 0f;
            for (int i = 0; i < enemies.Length; i++)
            {
                hitpoints += enemies[i] * BugHitpoints(i);
            }
            float share = hitpoints > damage ? damage / hitpoints : 1f;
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

        static float BugHitpoints(int type)
        {
            float[] hitpoints = EnemyManager.instance.bugHitpoints;
            if (hitpoints == null || type >= hitpoints.Length || hitpoints[type] <= 0f)
                return 1f;
            return hitpoints[type];
        }

        // Breeding: an abandoned city area (houses and a meeting point) breeds at its meeting
        // point while nothing of the player's is in it or near the meeting point, no liberated
        // house stands there and no bug attack's flood has reached it.
        void Breed(float stepTime, SimData data)
        {
            float[] shares = EnemyManager.instance.breedShares;
            foreach (Area area in sim.areas.areas)
            {
                if (!area.CanSpawnNewBugs() || !area.CanContinueSpawnNewBugs())
                    continue;
                if (!sim.areas.CanSpawnBugs(area.groundMeeting))
                    continue;
                if (area.EnemyTotalCount() >= maxBugsPerArea)
                    continue;
                float bred = area.houses.Count * bugsPerHouse * stepTime;
                for (int i = 0; i < shares.Length && i < EnemyManager.numOfEnemyTypes; i++)
                {
                    AddBugs(area.groundMeeting, i, bred * shares[i]);
                }
            }
        }

        // Each tile's bugs attack what they reach, or else march with their bug attack, go for a
        // target in sight, or spill over when the tile is full. Swarms move whole, bugSpeed times
        // a second of time played; the moves are gathered first and made after, so no bugs move
        // twice in one step.
        void AdvanceSwarms(float stepTime, SimData data)
        {
            targetsNear.Clear();
            targetsIn.Clear();
            moves.Clear();
            tiles.Clear();
            tiles.AddRange(data.enemies.Keys);
            bool moving = (int)(data.timePlayed * bugSpeed) != (int)((data.timePlayed - stepTime) * bugSpeed);

            // Each wave's bugs and its head, the tile with bugs nearest its target
            int waves = data.bugAttacks.Count;
            float[] waveBugs = new float[waves];
            float[] headCosts = new float[waves];
            Point[] heads = new Point[waves];

            foreach (Point p in tiles)
            {
                float[] bugs;
                if (!data.enemies.TryGetValue(p, out bugs))
                    continue;
                float total = Total(bugs);
                if (total <= 0f)
                    continue;
                Area area = sim.areas.GetAreaFromWorldPoint(p);
                bool near = TargetsNear(area);

                // A wave counts its bugs, the fighting ones too; its head is the tile nearest
                // its target.
                int a = AttackOn(p, data);
                if (a >= 0)
                {
                    float cost = data.bugAttacks[a].flood.costSoFar[p];
                    waveBugs[a] += total;
                    if (heads[a] == null || cost < headCosts[a])
                    {
                        heads[a] = p;
                        headCosts[a] = cost;
                    }
                }

                if (near && InReach(p))
                {
                    float damage = 0f;
                    float[] bugDamage = EnemyManager.instance.bugDamage;
                    for (int i = 0; i < bugs.Length && i < bugDamage.Length; i++)
                    {
                        damage += bugs[i] * bugDamage[i];
                    }
                    Hit(reach, damage * stepTime);
                    area.DrawBlood();
                    continue;
                }

                if (!moving)
                    continue;
                Point next = null;
                if (a >= 0)
                {
                    next = DownFlood(p, data.bugAttacks[a]);
                }
                else if (near)
                {
                    Point target = NearestTarget(p, bugSight);
                    if (target != null)
                    {
                        next = Toward(p, target);
                    }
                }
                if (next != null)
                {
                    moves.Add(new Move { from = p, to = next, share = 1f });
                }
                else if (total > bugsPerTile)
                {
                    Point spill = Emptiest(p, area, total);
                    if (spill != null)
                    {
                        moves.Add(new Move { from = p, to = spill, share = (total - bugsPerTile) / total });
                    }
                }
            }

            foreach (Move move in moves)
            {
                MoveBugs(move.from, move.to, move.share);
            }
            for (int i = 0; i < waves; i++)
            {
                data.bugAttacks[i].bugs = waveBugs[i];
                if (heads[i] != null)
                {
                    data.bugAttacks[i].point = heads[i];
                }
            }
            EndBugAttacks(data);
        }

        void MoveBugs(Point from, Point to, float share)
        {
            SimData data = sim.simData;
            float[] source;
            if (!data.enemies.TryGetValue(from, out source))
                return;
            float[] destination = Tile(to);
            for (int i = 0; i < source.Length && i < destination.Length; i++)
            {
                float moved = source[i] * share;
                destination[i] += moved;
                source[i] -= moved;
            }
            if (share >= 1f)
            {
                data.enemies.Remove(from);
                sim.areas.UnRegisterEnemy(from);
            }
        }

        // Something of the player's in the area or around it: only then do its bugs look for
        // targets, which keeps the search to the tiles that can find one.
        bool TargetsNear(Area area)
        {
            bool near;
            if (targetsNear.TryGetValue(area, out near))
                return near;
            Point corner = Area.AreaToPoint(area.areaPoint);
            near = false;
            for (int x = -1; x <= 1 && !near; x++)
            {
                for (int y = -1; y <= 1 && !near; y++)
                {
                    Area around = sim.areas.GetAreaFromWorldPoint(new Point(WrapX(corner.x + x * Area.areaSize), Mathf.Clamp(corner.y + y * Area.areaSize, 0, Grid.mapHeight - 1)));
                    if (around != null && TargetsIn(around))
                        near = true;
                }
            }
            targetsNear.Add(area, near);
            return near;
        }

        bool TargetsIn(Area area)
        {
            bool any;
            if (targetsIn.TryGetValue(area, out any))
                return any;
            any = (area.units != null && area.units.Count > 0) || (area.buildings != null && area.buildings.Count > 0);
            if (!any && area.houses != null)
            {
                foreach (Point house in area.houses)
                {
                    if (BuildingManager.instance.Liberation(house) > 0f)
                    {
                        any = true;
                        break;
                    }
                }
            }
            targetsIn.Add(area, any);
            return any;
        }

        /// <summary>
        /// The targets on the point and its eight neighbours go into reach.
        /// </summary>
        bool InReach(Point point)
        {
            reach.Clear();
            foreach (Point target in sim.areas.FindTargetsInRange(point, 2))
            {
                if (Point.Distance(point, target) < 1.5f && !reach.Contains(target) && Attackable(target))
                {
                    reach.Add(target);
                }
            }
            return reach.Count > 0;
        }

        /// <summary>
        /// What bugs and giants hurt: living units, living buildings their blueprint lets bugs
        /// attack (bugsAtack), and houses with some liberation.
        /// </summary>
        bool Attackable(Point point)
        {
            if (sim.areas.FindUnitsOnPoint(point).Length > 0)
                return true;
            if (AttackableBuilding(point) != null)
                return true;
            return BuildingManager.instance.Liberation(point) > 0f;
        }

        static Building AttackableBuilding(Point point)
        {
            Building building = BuildingManager.instance.GetBuilding(point);
            if (building != null && building.Health() > 0f && building.GetBlueprint().bugsAtack)
                return building;
            return null;
        }

        /// <summary>
        /// The damage is split evenly over the targets, and on each over what stands there: its
        /// units, its building and its house (House.Damage adds the difficulty's modifier).
        /// </summary>
        void Hit(List<Point> targets, float damage)
        {
            if (targets.Count == 0 || damage <= 0f)
                return;
            float perTarget = damage / targets.Count;
            foreach (Point target in targets)
            {
                Unit[] units = sim.areas.FindUnitsOnPoint(target);
                Building building = AttackableBuilding(target);
                House house = BuildingManager.instance.GetHouse(target);
                if (house != null && house.liberation <= 0f)
                {
                    house = null;
                }
                int victims = units.Length + (building != null ? 1 : 0) + (house != null ? 1 : 0);
                if (victims == 0)
                    continue;
                float each = perTarget / victims;
                foreach (Unit unit in units)
                {
                    unit.Hurt(each);
                }
                if (building != null)
                {
                    building.Damage(each);
                }
                if (house != null)
                {
                    house.Damage(each);
                }
            }
        }

        Point NearestTarget(Point point, int range)
        {
            Point nearest = null;
            float nearestDist = float.MaxValue;
            foreach (Point target in sim.areas.FindTargetsInRange(point, range))
            {
                float dist = Point.Distance(point, target);
                if (dist < nearestDist && Attackable(target))
                {
                    nearest = target;
                    nearestDist = dist;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The neighbour that brings the bugs nearest to the target, over ground; null when no
        /// step gets nearer.
        /// </summary>
        Point Toward(Point from, Point to)
        {
            Point next = null;
            float best = Point.Distance(from, to);
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point q = Neighbour(from, i);
                if (q == null || !Walkable(q))
                    continue;
                float dist = Point.Distance(q, to);
                if (dist < best)
                {
                    best = dist;
                    next = q;
                }
            }
            return next;
        }

        /// <summary>
        /// Bugs and giants walk over ground, and around the buildings they attack rather than
        /// onto them.
        /// </summary>
        static bool Walkable(Point point)
        {
            return UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, point) && AttackableBuilding(point) == null;
        }

        Point Emptiest(Point from, Area area, float total)
        {
            Point emptiest = null;
            float fewest = total;
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point q = Neighbour(from, i);
                if (q == null || !Walkable(q) || Area.PointToArea(q) != area.areaPoint)
                    continue;
                float bugs = NumOfEnemies(q);
                if (bugs < fewest)
                {
                    fewest = bugs;
                    emptiest = q;
                }
            }
            return emptiest;
        }

        static Point Neighbour(Point point, int dir)
        {
            int y = point.y + Pathfinder.DIRS[dir].y;
            if (y < 0 || y >= Grid.mapHeight)
                return null;
            return new Point(WrapX(point.x + Pathfinder.DIRS[dir].x), y);
        }

        // ---- Bug attacks ----

        // A wave each bugAttackInterval from firstBugAttack on, counted in time played (saved).
        // During the intro the second wave waits for its tech.
        void ScheduleBugAttacks(float stepTime, SimData data)
        {
            float time = data.timePlayed - firstBugAttack;
            if (time < 0f)
                return;
            int wave = (int)(time / bugAttackInterval);
            float before = time - stepTime;
            if (before >= 0f && (int)(before / bugAttackInterval) == wave)
                return;
            if (wave > 0 && data.isIntro && !Tech.TechUnlocked(Tech.TechType.introWaitForSecondAttack))
                return;
            LaunchBugAttack();
        }

        /// <summary>
        /// Sends the bugs of the fullest area within reach of the player's city against its
        /// nearest target: a living building bugs attack or a liberated house. The flood holds
        /// the ground costs to that target as far as the area's meeting point; every bug on it
        /// marches down the costs. Null when no area has bugs enough or none reaches a target.
        /// </summary>
        public BugAttack LaunchBugAttack()
        {
            SimData data = sim.simData;
            List<Point> targets = new List<Point>();
            foreach (Building building in data.buildings.Values)
            {
                if (AttackableBuilding(building.point) == building)
                    targets.Add(building.point);
            }
            foreach (House house in data.houses.Values)
            {
                if (house.liberation > 0f)
                    targets.Add(house.point);
            }
            if (targets.Count == 0)
                return null;

            Area source = null;
            Point target = null;
            float most = minBugAttackBugs;
            foreach (Area area in sim.areas.areas)
            {
                if (area.groundMeeting == null || area.enemies == null || area.enemies.Count == 0)
                    continue;
                if (AttackOn(area.groundMeeting, data) >= 0)
                    continue;
                float bugs = area.EnemyTotalCount();
                if (bugs < most)
                    continue;
                Point nearest = null;
                float nearestDist = bugAttackRange;
                foreach (Point t in targets)
                {
                    float dist = Point.Distance(area.groundMeeting, t);
                    if (dist <= nearestDist)
                    {
                        nearest = t;
                        nearestDist = dist;
                    }
                }
                if (nearest == null)
                    continue;
                source = area;
                target = nearest;
                most = bugs;
            }
            if (source == null)
                return null;

            FloodMultiTargetPathfinder flood = new FloodMultiTargetPathfinder(target, new List<Point> { source.groundMeeting }, bugAttackRange + Area.areaSize, UnitBlueprint.MovementType.ground);
            if (flood.result == null)
                return null;
            BugAttack attack = new BugAttack();
            attack.point = source.groundMeeting;
            attack.target = target;
            attack.started = data.timePlayed;
            attack.bugs = most;
            attack.flood.costSoFar = flood.costSoFar;
            data.bugAttacks.Add(attack);
            return attack;
        }

        // The first running bug attack whose flood holds the point, or -1.
        static int AttackOn(Point point, SimData data)
        {
            for (int i = 0; i < data.bugAttacks.Count; i++)
            {
                if (data.bugAttacks[i].flood.costSoFar.ContainsKey(point))
                    return i;
            }
            return -1;
        }

        Point DownFlood(Point from, BugAttack attack)
        {
            Dictionary<Point, float> costs = attack.flood.costSoFar;
            Point next = null;
            float best = costs[from];
            for (int i = 0; i < Pathfinder.DIRS.Length; i++)
            {
                Point q = Neighbour(from, i);
                float cost;
                if (q == null || !costs.TryGetValue(q, out cost) || cost >= best || !Walkable(q))
                    continue;
                best = cost;
                next = q;
            }
            return next;
        }

        // A wave ends when no bugs are left on its flood, its target is gone, or its time is up.
        void EndBugAttacks(SimData data)
        {
            for (int i = data.bugAttacks.Count - 1; i >= 0; i--)
            {
                BugAttack attack = data.bugAttacks[i];
                if (attack.bugs <= 0f || attack.target == null || !Attackable(attack.target) || data.timePlayed - attack.started > bugAttackDuration)
                {
                    data.bugAttacks.RemoveAt(i);
                }
            }
        }

        // ---- Giants ----

        void AdvanceGiants(float stepTime, SimData data)
        {
            foreach (Area area in sim.areas.areas)
            {
                if (area.enemies == null || area.enemies.Count == 0)
                    continue;
                if (area.CanSpawnNewGiant())
                {
                    RaiseGiant(area.groundMeeting, data);
                }
            }
            for (int i = data.giants.Count - 1; i >= 0; i--)
            {
                if (data.giants[i].Health() > 0f)
                {
                    AdvanceGiant(data.giants[i], stepTime);
                }
            }
        }

        void RaiseGiant(Point point, SimData data)
        {
            // IDs are never reused: every giant ever raised is alive or counted in giantsKilled,
            // so their sum numbers the next one even after dead giants left the list.
            int id = 0;
            foreach (int killed in data.giantsKilled)
            {
                id += killed;
            }
            foreach (Giant other in data.giants)
            {
                if (other.Health() > 0f)
                    id++;
            }
            foreach (Giant other in data.giants)
            {
                if (other.ID >= id)
                    id = other.ID + 1;
            }
            Giant giant = new Giant();
            giant.ID = id;
            giant.point = point;
            giant.type = Giant.Type.basic;
            giant.health = EnemyManager.instance.giantHitpoints[(int)giant.type];
            data.giants.Add(giant);
        }

        /// <summary>
        /// A giant hurts what it reaches; otherwise it walks toward the nearest area it can
        /// attack (Area.AttackableByGiant), aiming at the nearest building there.
        /// </summary>
        void AdvanceGiant(Giant giant, float stepTime)
        {
            if (InReach(giant.point))
            {
                Hit(reach, EnemyManager.instance.giantDamage[(int)giant.type] * stepTime);
                sim.areas.GetAreaFromWorldPoint(giant.point).DrawBlood();
                giant.walk = 0f;
                return;
            }

            giant.walk += giantSpeed * stepTime;
            if (giant.walk < 1f)
                return;
            giant.walk -= 1f;

            if (giant.goal == null || giant.path == null || giant.path.Count < 2 || !sim.areas.GetAreaFromWorldPoint(giant.goal).AttackableByGiant())
            {
                Plan(giant);
            }
            if (giant.goal == null)
                return;

            Point next = null;
            if (giant.path != null && giant.path.Count >= 2)
            {
                // The path runs from the goal back to the giant.
                next = giant.path[giant.path.Count - 2];
                if (Walkable(next))
                {
                    giant.path.RemoveAt(giant.path.Count - 1);
                }
                else
                {
                    next = null;
                    giant.path = null;
                }
            }
            if (next == null)
            {
                next = Toward(giant.point, giant.goal);
            }
            if (next != null)
            {
                giant.point = next;
            }
        }

        void Plan(Giant giant)
        {
            giant.goal = null;
            giant.path = null;
            Area nearest = null;
            float nearestDist = float.MaxValue;
            foreach (Area area in sim.areas.areas)
            {
                if (!area.AttackableByGiant())
                    continue;
                float dist = Point.Distance(giant.point, area.groundMeeting);
                if (dist < nearestDist)
                {
                    nearest = area;
                    nearestDist = dist;
                }
            }
            if (nearest == null)
                return;

            giant.goal = nearest.groundMeeting;
            nearestDist = float.MaxValue;
            if (nearest.buildings != null)
            {
                foreach (Building building in nearest.buildings)
                {
                    float dist = Point.Distance(giant.point, building.point);
                    if (dist < nearestDist && AttackableBuilding(building.point) == building)
                    {
                        giant.goal = building.point;
                        nearestDist = dist;
                    }
                }
            }
            Pathfinder pathfinder = new Pathfinder(giant.point, giant.goal, UnitBlueprint.MovementType.ground, false);
            if (pathfinder.path.Count >= 2)
            {
                giant.path = pathfinder.path;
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
