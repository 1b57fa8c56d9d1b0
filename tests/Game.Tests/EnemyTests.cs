/*
 * Exercises the horde, giants and hives of a fresh game through the Sim. Bugs are placed with
 * horde.AddBugs at a tile and a type index, damage is dealt with InflictDamage or DetonateNuke,
 * and Play.RunUntil advances frames until the sim's steps produce the expected state. Several
 * checks cover bookkeeping that must agree across structures: a tile with bugs is a key of
 * simData.enemies, an entry of safeListEnemies and one entry in its area's enemies list, and
 * tentacles in simData.hive match safeListHive. The points used come from the new game's fixed
 * map.
 */
using System.Collections.Generic;
using System.Linq;
using Brinetor;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests
    {
        // The abandoned city next to the camp: its houses at x 66..72, y 60..62 (map.txt).
        static Area City(Sim sim)
        {
            // Finds the city's area from a world point that lies inside it. Tests use its
            // groundMeeting as the tile where its bugs breed.
            return sim.areas.GetAreaFromWorldPoint(new Point(72, 56));
        }

        static Building Ready(Building building)
        {
            // A full repair followed by FinishConstruction opens the building at once, with no
            // workers. The building is returned for chaining.
            building.Repair(building.GetBlueprint().hitpoints);
            building.FinishConstruction();
            return building;
        }

        [Fact]
        public void TheHordeBreedsInTheAbandonedCityAndGoesForWhatComesNear()
        {
            Sim sim = Play.NewGame();
            Point meeting = City(sim).groundMeeting;

            // Every type breeds at the meeting point of the city nobody holds.
            Assert.True(Play.RunUntil(() => sim.horde.NumOfEnemies(meeting) > 0f));
            // The per-tile array holds one count per type, and every type's count is positive.
            Assert.All(sim.simData.enemies[meeting], count => Assert.True(count > 0f));

            // A well and its worker come within sight: the bugs come over the ground and hurt both.
            Building well = Ready(BuildingManager.instance.AddBuilding(meeting + new Point(-5, 0), Building.Type.well));
            Unit worker = UnitManager.instance.AddUnit(Unit.Type.housekeeper, meeting + new Point(-5, -1), null);
            // Twenty type-0 bugs are added at the meeting point to bring the horde into contact.
            sim.horde.AddBugs(meeting, 0, 20f);
            Assert.True(Play.RunUntil(() => sim.horde.EnemyPresentAround(well.point)));
            Assert.True(Play.RunUntil(() => well.Health() < well.GetBlueprint().hitpoints && !worker.FullHealth()));

            // Wherever they went, each tile with bugs is registered once.
            Assert.Equal(sim.simData.enemies.Count, sim.safeListEnemies.Count);
            Assert.All(sim.simData.enemies.Keys, p => Assert.Single(sim.areas.GetAreaFromWorldPoint(p).enemies, e => e == p));
        }

        [Fact]
        public void FightersKillTheBugsTheyReachAndANukeTheRest()
        {
            Sim sim = Play.NewGame();
            Point post = new Point(66, 44);
            Unit recruit = UnitManager.instance.AddUnit(Unit.Type.recruit, post, null);
            Point swarm = post + new Point(3, 0);
            sim.horde.AddBugs(swarm, 0, 3f);
            // Snapshot of the type-0 kill count, so the check below counts only this fight.
            float killed = sim.simData.bugsKilled[0];

            // Searching within 5 tiles finds the swarm 3 tiles off. The giant output is null
            // because only bugs are there.
            Assert.True(EnemyManager.instance.NearestEnemy(post, 5, out Point target, out Giant giant));
            Assert.Equal(swarm, target);
            Assert.Null(giant);

            // The bugs come at the recruit, who fights them in melee until none is left.
            Assert.True(Play.RunUntil(() => sim.horde.EnemyPresentAround(post)));
            // The radius 4 wait passes once no bugs remain near the post.
            Assert.True(Play.RunUntil(() => !sim.horde.EnemyPresentAround(post, 4)));
            Assert.True(recruit.Health() > 0f);
            // Exactly the 3 added bugs are counted as killed, compared to 3 decimal places.
            Assert.Equal(killed + 3f, sim.simData.bugsKilled[0], 3);
            Assert.Empty(sim.horde.EnemiesAround(post));
            Assert.False(EnemyManager.instance.NearestEnemy(post, 4, out target, out giant));

            // A nuke's damage is queued and dealt in the horde's next step.
            Point far = new Point(112, 40);
            sim.horde.AddBugs(far, 2, 50f);
            sim.DetonateNuke(far);
            // Right after detonation the bugs are still there, because the damage waits in
            // killNuke until the horde's next step.
            Assert.True(sim.horde.EnemyPresent(far));
            Assert.True(Play.RunUntil(() => !sim.horde.EnemyPresent(far)));
            // After that step the nuke queue is empty again.
            Assert.Empty(sim.horde.killNuke);
            Assert.False(sim.hive.nukeOff);
        }

        [Fact]
        public void ABugAttackMarchesOnTheCityAndStopsItsAreaBreeding()
        {
            Sim sim = Play.NewGame();
            Area city = City(sim);
            Building well = Ready(BuildingManager.instance.AddBuilding(new Point(68, 46), Building.Type.well));
            sim.horde.AddBugs(city.groundMeeting, 0, 40f);
            // The attack needs the well registered in the sim's buildings before it can pick it as
            // a target.
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsKey(well.point)));

            // The launched wave targets the well. While it runs, the city's area may not breed.
            BugAttack attack = sim.horde.LaunchBugAttack();
            Assert.NotNull(attack);
            Assert.Equal(well.point, attack.target);
            Assert.True(attack.ShoWskull());
            Assert.False(city.CanContinueSpawnNewBugs());

            // The wave's head walks down its flood to the well and hurts it.
            Assert.True(Play.RunUntil(() => Point.Distance(attack.point, well.point) < 1.5f && well.Health() < well.GetBlueprint().hitpoints));

            // Killed, the wave ends: no skull, and its area may breed again once the well's worker
            // has walked through it.
            sim.horde.InflictDamage(attack.point, 1000f);
            Assert.True(Play.RunUntil(() => !sim.simData.bugAttacks.Contains(attack)));
            Assert.False(attack.ShoWskull());
            Assert.True(Play.RunUntil(() => city.CanContinueSpawnNewBugs()));
        }

        [Fact]
        public void AGiantRisesFromAFullAreaAndGoesForTheCity()
        {
            Sim sim = Play.NewGame();
            Point meeting = City(sim).groundMeeting;
            Building well = Ready(BuildingManager.instance.AddBuilding(new Point(68, 44), Building.Type.well));
            // 1100 bugs at one meeting point are enough for a giant to rise there.
            sim.horde.AddBugs(meeting, 0, 1100f);

            Assert.True(Play.RunUntil(() => sim.simData.giants.Count > 0));
            Giant giant = sim.simData.giants[0];
            Assert.Equal(meeting, giant.point);
            // The giant can be found by its ID and, once it has moved, by its tile.
            Assert.Same(giant, sim.horde.giants.GetGiant(giant.ID));

            // It walks to the well's area (AttackableByGiant) and hurts the well.
            Assert.True(Play.RunUntil(() => Point.Distance(giant.point, well.point) < 1.5f && well.Health() < well.GetBlueprint().hitpoints));
            Assert.Same(giant, sim.horde.giants.GetGiant(giant.point));

            // Damage on its tile goes to the giant; killed, it is counted once.
            int killed = sim.simData.giantsKilled[0];
            sim.horde.InflictDamage(giant.point, 100000f);
            // The second hit on a dead giant does not add a second kill.
            sim.horde.InflictDamage(giant.point, 100000f);
            Assert.Equal(0f, giant.Health());
            Assert.Equal(killed + 1, sim.simData.giantsKilled[0]);
        }

        [Fact]
        public void HivesGrowTentaclesThatFightersCutDown()
        {
            Sim sim = Play.NewGame();
            Assert.True(Play.RunUntil(() => sim.hive.AliveHivesPoints().Length > 0));
            Point[] nests = sim.hive.AliveHivesPoints();
            // A new game has three living nests, and the first is the mother.
            Assert.Equal(3, nests.Length);
            Assert.Equal(nests[0], sim.simData.motherPoint);
            Assert.All(nests, nest => Assert.True(sim.hive.HiveValue(nest) > 0f));

            // Tentacles grow onto the ground around each nest.
            Point nest = nests[1];
            // A tentacle is any hive tile whose nest is this one and whose key is not the nest
            // itself.
            Assert.True(Play.RunUntil(() => sim.simData.hive.Any(kvp => kvp.Value.nest == nest && kvp.Key != nest)));
            Point tentacle = sim.simData.hive.First(kvp => kvp.Value.nest == nest && kvp.Key != nest).Key;

            // Fighters standing on it strike it in melee until it dies.
            for (int i = 0; i < 3; i++)
            {
                // Three veterans are placed right on the tentacle tile.
                UnitManager.instance.AddUnit(Unit.Type.veteran, tentacle, null);
            }
            Assert.True(Play.RunUntil(() => sim.hive.HiveValue(tentacle) == 0f));
            // A dead tentacle leaves the hive safe list.
            Assert.DoesNotContain(tentacle, sim.safeListHive);

            // A nuke kills the whole nest.
            int hivesKilled = sim.simData.hivesKilled;
            sim.DetonateNuke(nest);
            Assert.True(Play.RunUntil(() => !sim.hive.AliveHivesPoints().Contains(nest)));
            Assert.Equal(hivesKilled + 1, sim.simData.hivesKilled);
            Assert.False(sim.hive.nukeOff);
            // Besides the nest, every tentacle belonging to it is removed.
            Assert.DoesNotContain(sim.simData.hive.Values, t => t.nest == nest);
        }

        [Fact]
        public void TheSpawnerShowsSwarmsGiantsAndTentacles()
        {
            Sim sim = Play.NewGame();
            EnemySpawner spawner = Ground.instance.enemySpawner;
            Point swarm = new Point(64, 44);
            sim.horde.AddBugs(swarm, 0, 5f);
            // Bugs show once the spawner has placed an active object on their tile, and they
            // vanish once killed.
            Assert.True(Play.RunUntil(() => ShownAt(spawner, swarm)));
            sim.horde.InflictDamage(swarm, 1000f);
            Assert.True(Play.RunUntil(() => !ShownAt(spawner, swarm)));

            sim.horde.AddBugs(City(sim).groundMeeting, 0, 1100f);
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count > 0 && spawner.GetGiantObject(sim.simData.giants[0].ID) != null));
            Giant giant = sim.simData.giants[0];
            GiantObject giantObject = spawner.GetGiantObject(giant.ID);
            // The giant's object is flagged as a giant and holds the same Giant instance.
            Assert.True(giantObject.isGiant);
            Assert.Same(giant, giantObject.giant);
            sim.horde.InflictDamage(giant.point, 100000f);
            Assert.True(Play.RunUntil(() => spawner.GetGiantObject(giant.ID) == null));

            // Tentacles show where the ground view is.
            Assert.True(Play.RunUntil(() => sim.hive.AliveHivesPoints().Length > 0));
            Point nest = sim.hive.AliveHivesPoints()[0];
            // Tentacles show only where the ground view is, so the view is prepared at the nest
            // and the ground camera is moved onto it.
            Ground.instance.Prepare(nest);
            GameManager.instance.groundCamera.camTarget.position = Grid.PointToVec3(nest) + Utils.halfVec;
            Assert.True(Play.RunUntil(() => ShownAt(spawner, nest)));
        }

        static bool ShownAt(EnemySpawner spawner, Point point)
        {
            // Counts only active, non-giant enemy objects whose position maps to the tile.
            return spawner.master.GetComponentsInChildren<EnemyObject>().Any(e => !e.isGiant && e.gameObject.activeSelf && Grid.Vec3ToPoint(e.transform.position) == point);
        }

        [Fact]
        public void CleanupDropsDeadGiantsAndAfterLoadRegistersEverythingOnce()
        {
            Sim sim = Play.NewGame();
            sim.horde.AddBugs(City(sim).groundMeeting, 0, 1100f);
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count > 0));
            Giant giant = sim.simData.giants[0];
            sim.horde.InflictDamage(giant.point, 100000f);
            // A killed giant stays in the list until a later cleanup drops it.
            Assert.Contains(giant, sim.simData.giants);
            Assert.True(Play.RunUntil(() => !sim.simData.giants.Contains(giant)));

            // A loaded game's sim registers every tile and tentacle of its data once.
            Sim loaded = new Sim();
            loaded.simData = sim.simData;
            loaded.horde.AfterLoad();
            loaded.hive.AfterLoad();
            loaded.Cleanup();
            Assert.Equal(sim.simData.enemies.Count, loaded.safeListEnemies.Count);
            Assert.All(sim.simData.enemies.Keys, p => Assert.Single(loaded.areas.GetAreaFromWorldPoint(p).enemies, e => e == p));
            Assert.Equal(sim.simData.hive.Count, loaded.safeListHive.Count);
            // Sets are compared, so the order of the nest points does not matter.
            Assert.Equal(new HashSet<Point>(sim.hiveNestPoints), new HashSet<Point>(loaded.hiveNestPoints));
        }

        [Fact]
        public void BreedingStopsNextToAUnitOrALiberatedHouse()
        {
            // The harbour town: houses at x 114..120, y 93..95.
            Sim sim = Play.NewGame();
            Area city = sim.areas.GetAreaFromWorldPoint(new Point(118, 88));
            // Uses the town's house closest to its meeting point.
            Point house = city.houses.OrderBy(h => Point.Distance(h, city.groundMeeting)).First();
            // Clears the bugs already at the meeting point, so the zero count below comes from
            // breeding having stopped.
            sim.horde.InflictDamage(city.groundMeeting, 1000f);
            Unit keeper = UnitManager.instance.AddUnit(Unit.Type.housekeeper, house, house);
            keeper.actions.Add(new ActionLiberate(keeper, house));
            // Waits until the house's liberation exceeds 1.
            Assert.True(Play.RunUntil(() => BuildingManager.instance.Liberation(house) > 1f));
            Assert.Equal(0f, city.EnemyTotalCount());

            // The keeper leaves the town; the house, partly liberated, still stops it.
            keeper.MoveTo(new Point(132, 93), ActionMoveTo.MovePriority.high, null, true, false);
            // The keeper must be beyond minClearSpawnRange and out of the town's unit list, so
            // only the house can be what stops the breeding.
            Assert.True(Play.RunUntil(() => Point.Distance(keeper.point, house) > Areas.minClearSpawnRange && !city.units.Contains(keeper)));
            // Twenty more frames give breeding a chance to resume. It does not.
            Play.Frames(20);
            Assert.Equal(0f, city.EnemyTotalCount());

            // Bugs that reach the house wear its liberation down.
            float liberation = BuildingManager.instance.Liberation(house);
            // Ten bugs placed one tile off the house.
            sim.horde.AddBugs(house + new Point(0, -1), 0, 10f);
            Assert.True(Play.RunUntil(() => BuildingManager.instance.Liberation(house) < liberation));
        }

        [Fact]
        public void DamageIsSplitOverTheTypesByTheirHitPoints()
        {
            Sim sim = Play.NewGame();
            Point point = new Point(112, 40);
            sim.horde.AddBugs(point, 0, 10f);
            sim.horde.AddBugs(point, 1, 10f);
            // Two types on one tile still make a single entry in the area.
            Assert.Single(sim.areas.GetAreaFromWorldPoint(point).enemies, e => e == point);
            // Cloned, so later kills cannot change the snapshot.
            float[] killed = (float[])sim.simData.bugsKilled.Clone();

            // 10 bugs of 1 hit point and 10 of 3: 20 damage kills half of each.
            sim.horde.InflictDamage(point, 20f);
            Assert.Equal(5f, sim.simData.enemies[point][0], 3);
            Assert.Equal(5f, sim.simData.enemies[point][1], 3);
            Assert.Equal(killed[0] + 5f, sim.simData.bugsKilled[0], 3);
            Assert.Equal(killed[1] + 5f, sim.simData.bugsKilled[1], 3);
            // 5 left of each type: 10 in total.
            Assert.Equal(10f, sim.horde.NumOfEnemies(point), 3);

            // What remains is 5 × 1 + 5 × 3 = 20 hit points, so another 20 damage kills all of it,
            // and the tile leaves every registry.
            sim.horde.InflictDamage(point, 20f);
            Assert.False(sim.horde.EnemyPresent(point));
            Assert.DoesNotContain(point, sim.safeListEnemies);
            Assert.DoesNotContain(point, sim.areas.GetAreaFromWorldPoint(point).enemies);
        }

        [Fact]
        public void NoGiantRisesWithinTheSpacingOfALivingOne()
        {
            Sim sim = Play.NewGame();
            sim.horde.AddBugs(City(sim).groundMeeting, 0, 1100f);
            // Waits until there is exactly one giant before adding bugs to the other two cities.
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count == 1));

            // The city west of the river is within 150 tiles (SquareDist) of the giant, the one at
            // the north-east edge beyond.
            Area near = sim.areas.GetAreaFromWorldPoint(new Point(39, 58));
            Area far = sim.areas.GetAreaFromWorldPoint(new Point(234, 7));
            sim.horde.AddBugs(near.groundMeeting, 0, 1100f);
            sim.horde.AddBugs(far.groundMeeting, 0, 1100f);
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count == 2));
            // Ten more frames pass without a third giant, and the second one is the far city's.
            Play.Frames(10);
            Assert.Equal(2, sim.simData.giants.Count);
            Assert.Contains(sim.simData.giants, g => g.point == far.groundMeeting);
        }
    }
}
