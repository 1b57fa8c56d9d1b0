/*
 * Runs combat through the simulation's own calls, starting each test from Play.NewGame. Each test
 * places units, buildings and bugs near post and then advances the game with Play.RunUntil until a
 * condition holds; it asserts that RunUntil returned true. The tests then check the sim's
 * counters, the units' current or scheduled actions and the objects spawned in the ground view.
 * Archer and RaiseGiant build the usual fighters and foes, and Shown checks whether a view master
 * shows any child. Before a test checks ground-view objects, it moves the ground camera's target
 * onto the cell and waits for the spawner to create them.
 */
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Combat from a new game: open grass north-east of the camp around (66,44), bugs placed
    /// through the horde's own calls.
    /// </summary>
    public class CombatTests
    {
        /// <summary>
        /// Every unit, building and swarm in these tests is placed at this cell or at an offset
        /// from it.
        /// </summary>
        static readonly Point post = new Point(66, 44);

        /// <summary>
        /// Makes a recruit with a bow and the given number of quivers in its mats; passing 0 gives
        /// an archer that is already out of ammo, as the resupply test needs.
        /// </summary>
        static Unit Archer(Point point, int quivers)
        {
            Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, null);
            unit.AddEquipment(Mats.Type.bow);
            unit.mats.AddMats(Mats.Type.quiver, quivers);
            return unit;
        }

        /// <summary>
        /// Adds 1100 bugs at the ground meeting point of the area that holds (72,56). It then runs
        /// the game until the sim lists a giant and returns the first one.
        /// </summary>
        static Giant RaiseGiant(Sim sim)
        {
            sim.horde.AddBugs(sim.areas.GetAreaFromWorldPoint(new Point(72, 56)).groundMeeting, 0, 1100f);
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count > 0));
            return sim.simData.giants[0];
        }

        /// <summary>
        /// GetComponentsInChildren also returns master itself, so master is left out; the result is
        /// true only when at least one descendant is active.
        /// </summary>
        static bool Shown(Transform master)
        {
            return master.GetComponentsInChildren<Transform>().Any(t => t != master && t.gameObject.activeSelf);
        }

        [Fact]
        public void AnEnemyNextToAUnitStartsAMeleeFight()
        {
            Sim sim = Play.NewGame();
            Unit recruit = UnitManager.instance.AddUnit(Unit.Type.recruit, post, null);
            sim.horde.AddBugs(post + new Point(1, 0), 0, 2f);
            // A baseline taken before the fight; the kill counter is read at index 0, the same
            // index that was passed to AddBugs.
            float killed = sim.simData.bugsKilled[0];

            Assert.True(Play.RunUntil(() => recruit.CurrentActionType() == Action.Type.fightMelee));
            Assert.True(Play.RunUntil(() => !sim.horde.EnemyPresentAround(post, 3)));
            // The fight must have killed exactly the 2 bugs added, to three decimal places: a
            // baseline of 10 must read 12.
            Assert.Equal(killed + 2f, sim.simData.bugsKilled[0], 3);
            Assert.True(recruit.GetXP() > 0);
        }

        [Fact]
        public void ARangedUnitShootsTheNearestEnemyAndSpendsArrows()
        {
            Sim sim = Play.NewGame();
            Unit archer = Archer(post, 1);
            Point swarm = post + new Point(3, 0);
            sim.horde.AddBugs(swarm, 0, 1f);
            int shot = sim.simData.arrowsShot;

            Assert.True(Play.RunUntil(() => archer.CurrentActionType() == Action.Type.fightRanged));
            // The shot is aimed at a target within the archer's ranged range of its own cell, so
            // the swarm 3 cells away is in reach.
            Assert.True(Point.Distance(post, ((ActionFightRanged)archer.CurrentAction()).target) <= archer.RangedRange());
            Assert.True(Play.RunUntil(() => !sim.horde.EnemyPresentAround(post, 5)));
            Assert.True(sim.simData.arrowsShot > shot);
            // Any ammo below one full quiver's count shows that at least one arrow left the
            // quiver.
            Assert.True(archer.AmmoLeft() < MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo);
            Assert.True(Play.RunUntil(() => archer.CurrentActionType() != Action.Type.fightRanged));
        }

        [Fact]
        public void EveryArrowShotDoesDamageTheLastOneToo()
        {
            Sim sim = Play.NewGame();
            // On a wall, so the bugs that come at it don't end the shooting.
            Unit archer = Archer(post, 1);
            // The palisade becomes the archer's workplace at the same cell, so the archer shoots
            // from the wall.
            archer.SetWorkplace(Play.Ready(post, Building.Type.palisade));
            sim.horde.AddBugs(post + new Point(3, 0), 0, 100f);
            int shot = sim.simData.arrowsShot;
            float killed = sim.simData.bugsKilled[0];
            int hits = 0;

            // Each arrow shot kills bugs, until the quiver is spent.
            Assert.True(Play.RunUntil(() =>
            {
                // The predicate runs at each check. A check counts as a hit only when both the
                // shot counter and the kill counter rose since the previous check.
                if (sim.simData.arrowsShot > shot && sim.simData.bugsKilled[0] > killed)
                    hits++;
                // The baselines move to the current values, so each check compares only against
                // the one before it.
                shot = sim.simData.arrowsShot;
                killed = sim.simData.bugsKilled[0];
                return archer.AmmoLeft() == 0;
            }));
            // Hits must equal one quiver's ammo. If two arrows fell in the same check, or one
            // arrow killed nothing, fewer hits would be counted and the test would fail.
            Assert.Equal(MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo, hits);
        }

        [Fact]
        public void AClickOnAGiantSendsTheSelectedFightersAfterIt()
        {
            Sim sim = Play.NewGame();
            Giant giant = RaiseGiant(sim);
            Unit archer = Archer(post, 5);
            Ground.instance.Prepare(giant.point);
            // Centering the ground camera on the giant's cell lets the spawner create the giant's
            // object; the next line waits for that object.
            GameManager.instance.groundCamera.camTarget.position = Grid.PointToVec3(giant.point) + Utils.halfVec;
            Assert.True(Play.RunUntil(() => Ground.instance.enemySpawner.GetGiantObject(giant.ID) != null));

            // The archer becomes the only selected unit before the right click on the giant.
            Select.instance.ClearUnitSelection();
            Select.instance.AddUnitToSelection(archer, false);
            Play.MouseOver(giant.point);
            // A frame between hover, press and release lets the game read each input state on its
            // own frame.
            Play.Frames(1);
            Input.SetMouseButton(1, true);
            Play.Frames(1);
            Input.SetMouseButton(1, false);
            Play.Frames(1);

            Assert.True(archer.ActionTypeScheduled(Action.Type.fightGiant));
            float health = giant.Health();
            // Out of range it follows; in range it shoots.
            Assert.True(Play.RunUntil(() => giant.Health() < health, 4000));
            // The 1.5 added to the range gives some slack over the exact ranged range at the
            // moment the giant is first hit.
            Assert.True(Point.Distance(archer.point, giant.point) <= archer.RangedRange() + 1.5f);

            // A dead giant ends the fight.
            sim.horde.InflictDamage(giant.point, 100000f);
            sim.horde.InflictDamage(giant.point, 100000f);
            Assert.True(Play.RunUntil(() => !archer.ActionTypeScheduled(Action.Type.fightGiant)));
        }

        [Fact]
        public void ATanksCrewAndTurretFireAtTheBugs()
        {
            Sim sim = Play.NewGame();
            // The tank goes first; AddUnitInVehicle then puts two recruits into it, and only the
            // second is given a bow and quivers.
            Unit tank = UnitManager.instance.AddUnit(Unit.Type.tank, post, null);
            Unit driver = UnitManager.instance.AddUnitInVehicle(Unit.Type.recruit, post, null, tank);
            Unit gunner = UnitManager.instance.AddUnitInVehicle(Unit.Type.recruit, post, null, tank);
            gunner.AddEquipment(Mats.Type.bow);
            gunner.mats.AddMats(Mats.Type.quiver, 2);
            // Crew seating takes game steps, so the test waits for both crew members to be seated
            // before bugs appear.
            Assert.True(Play.RunUntil(() => gunner.IsSeatedCrew() && driver.IsSeatedCrew()));
            Ground.instance.Prepare(post);
            GameManager.instance.groundCamera.camTarget.position = Grid.PointToVec3(post) + Utils.halfVec;

            // Enough bugs that the tank's own grenades leave some for the crew.
            sim.horde.AddBugs(post + new Point(4, 0), 0, 500f);
            // The gunner stays in its drive action while it picks a ranged target.
            Assert.True(Play.RunUntil(() => gunner.CurrentAction() is ActionDrive drive && drive.rangedTarget != null));
            Assert.True(Play.RunUntil(() => tank.CurrentActionType() == Action.Type.fightRanged));
            // The bullet master shows a child only once a shot is drawn in the ground view, which
            // was prepared around post.
            Assert.True(Play.RunUntil(() => Shown(Ground.instance.bulletMaster)));
        }

        [Fact]
        public void ACannonWallsWorkerLoadsFiresAndHasAmmoBrought()
        {
            Sim sim = Play.NewGame();
            // The wall starts with one explosives round in storage. The camp, 3 cells west, holds
            // 5 more for the later restock.
            StorageBuilding wall = (StorageBuilding)Play.Ready(post, Building.Type.concreteWall);
            wall.storage.AddMats(Mats.Type.explosives, 1);
            StorageBuilding camp = (StorageBuilding)Play.Ready(post + new Point(-3, 0), Building.Type.smallCamp);
            camp.storage.AddMats(Mats.Type.explosives, 5);
            Unit worker = UnitManager.instance.AddUnit(Unit.Type.recruit, post + new Point(-1, 0), null);
            worker.SetWorkplace(wall);
            sim.horde.AddBugs(post + new Point(5, 0), 0, 100f);
            int shot = sim.simData.granadesShot;

            Assert.True(Play.RunUntil(() => worker.CurrentActionType() == Action.Type.fireCannon && sim.simData.granadesShot > shot));
            // Once a shot has been fired, the wall's only stored round is gone from storage.
            Assert.Equal(0, wall.storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored));
            // Out of rounds, the worker fetches explosives from the camp.
            Assert.True(Play.RunUntil(() => wall.ammo == 0));
            // Either explosives arriving in storage or ammo rising on the wall counts as a
            // restock. The next check confirms that the explosives came out of the camp.
            Assert.True(Play.RunUntil(() => wall.storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) > 0 || wall.ammo > 0));
            Assert.True(camp.storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) < 5);
        }

        [Fact]
        public void AnArcherOutOfArrowsIsResuppliedAtAFiringRange()
        {
            Sim sim = Play.NewGame();
            Unit archer = Archer(post, 0);
            StorageBuilding camp = (StorageBuilding)Play.Ready(post + new Point(-4, 0), Building.Type.firingRange);
            camp.storage.AddMats(Mats.Type.quiver, 3);

            // With a bow and no quivers, the archer counts as out of ammo and as able to resupply.
            Assert.True(archer.OutOfAmmo());
            Assert.True(archer.Resupplyable());
            Select.instance.AddUnitToSelection(archer, true);
            Select.instance.unitMenu.Resupply();
            Assert.True(Play.RunUntil(() => archer.AmmoLeft() > 0));
            // The ammo the archer gained came from the firing range's three quivers.
            Assert.True(camp.storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) < 3);
        }

        [Fact]
        public void ATruckInReachBringsArrowsToAnArcherFightingWithout()
        {
            Sim sim = Play.NewGame();
            // This veteran has a bow but no quivers, so it fights the adjacent swarm in melee.
            Unit archer = UnitManager.instance.AddUnit(Unit.Type.veteran, post, null);
            archer.AddEquipment(Mats.Type.bow);
            archer.AddEquipment(Mats.Type.veteranArmor);
            Unit truck = UnitManager.instance.AddUnit(Unit.Type.truck, post + new Point(-3, 0), null);
            // A housekeeper seated in the truck drives it; the truck itself carries the three
            // quivers.
            UnitManager.instance.AddUnitInVehicle(Unit.Type.housekeeper, truck.point, null, truck);
            truck.mats.AddMats(Mats.Type.quiver, 3);
            sim.horde.AddBugs(post + new Point(1, 0), 0, 30f);

            Assert.True(Play.RunUntil(() => archer.CurrentActionType() == Action.Type.fightMelee));
            Assert.True(Play.RunUntil(() => truck.ActionTypeScheduled(Action.Type.supplyAmmo)));
            Assert.True(Play.RunUntil(() => archer.AmmoLeft() > 0));
            // Exactly one of the truck's three quivers went to the archer.
            Assert.Equal(2, truck.mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored));
        }

        [Fact]
        public void AnOffensiveUnitHuntsBugsAndAKilledUnitFallsInTheGroundView()
        {
            Sim sim = Play.NewGame();
            Unit recruit = UnitManager.instance.AddUnit(Unit.Type.recruit, post, null);
            Select.instance.AddUnitToSelection(recruit, true);
            // In the offensive stance, the recruit goes after the swarm 5 cells away in melee.
            Select.instance.unitMenu.SetOffensiveStance();
            Point swarm = post + new Point(5, 0);
            sim.horde.AddBugs(swarm, 0, 1f);
            Assert.True(Play.RunUntil(() => recruit.CurrentActionType() == Action.Type.fightMelee));

            // A housekeeper of the camp killed in the ground view: it dies, its view goes.
            Unit keeper = sim.simData.units.Values.First(u => u.type == Unit.Type.housekeeper && u.house != null);
            GameManager.instance.groundCamera.camTarget.position = Grid.PointToVec3(keeper.point) + Utils.halfVec;
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.ContainsKey(keeper.ID)));
            keeper.Hurt(100000f);
            // The die action is checked right away, without running the game, so the lethal hurt
            // sets it at once.
            Assert.Equal(Action.Type.die, keeper.CurrentActionType());
            // The unit must leave both the sim's unit table and the spawner's table before the
            // wait ends.
            Assert.True(Play.RunUntil(() => !sim.simData.units.ContainsKey(keeper.ID) && !Ground.instance.unitSpawner.spawned.ContainsKey(keeper.ID)));
        }
        [Fact]
        public void FightersOnTheMotherShipRingItInTheGroundView()
        {
            Sim sim = Play.NewGame();
            // The mother ship's point is set only after the game has run, so the test waits for
            // it.
            Assert.True(Play.RunUntil(() => sim.simData.motherPoint != null));
            Point mother = sim.simData.motherPoint;
            Unit veteran = UnitManager.instance.AddUnit(Unit.Type.veteran, mother, null);
            GameManager.instance.groundCamera.camTarget.position = Grid.PointToVec3(mother) + Utils.halfVec;
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.ContainsKey(veteran.ID)
                && veteran.CurrentActionType() == Action.Type.fightMelee));

            // Its stand-point, as the path debugger asks for it, is on the ring of radius 1.5
            // round the mother ship, and it faces the mother ship.
            UnitObject view = Ground.instance.unitSpawner.spawned[veteran.ID];
            Vector3 motherPos = Grid.PointToVec3(mother);
            Assert.Equal(1.5f, Vector3.Distance(view.objectActionMove.WorldPos(Vector3.zero), motherPos), 3);
            // The test adds the edge vector for the veteran's world x to the mother ship's
            // position before it measures the facing.
            Vector3 toMother = motherPos + Ground.instance.patch.EdgeSituationAddVector(veteran.worldX) - view.transform.position;
            // Only the horizontal part of the direction is compared; a dot product of 1 means the
            // view faces the mother ship exactly.
            Assert.Equal(1f, Vector3.Dot(view.transform.forward, new Vector3(toMother.x, 0f, toMother.z).normalized), 3);
        }

        [Fact]
        public void ArmourDividesDamageAndTheLoadedWeaponsOrderPicksTheShot()
        {
            Play.NewGame();
            Unit elite = UnitManager.instance.AddUnit(Unit.Type.elite, post, null);
            elite.AddEquipment(Mats.Type.eliteArmor);
            float armor = elite.Armor();
            // Elite armour must raise armour above the unit's basic value for the division in the
            // next step to show.
            Assert.True(armor > elite.GetBlueprint().basicArmor);
            elite.Hurt(8f);
            // Damage is divided by armour: with an armour of 2, a hurt of 8 takes 4 from full
            // hitpoints.
            Assert.Equal(elite.GetBlueprint().hitpoints - 8f / armor, elite.Health(), 3);

            // Launcher first, then rifle, then bow; an empty one gives way to the next.
            elite.AddEquipment(Mats.Type.bow);
            elite.AddEquipment(Mats.Type.rifle);
            elite.AddEquipment(Mats.Type.granadeLauncher);
            // All three weapons are empty, so there is no active ranged weapon and the ranged
            // damage is 0.
            Assert.Equal(Mats.Type.none, elite.ActiveRangedWeapon());
            Assert.True(elite.OutOfAmmo());
            Assert.Equal(0f, elite.RangedDamage(true));
            elite.mats.AddMats(Mats.Type.ammoBox, 1);
            elite.Relaod();
            // After an ammo box and a reload, the rifle becomes active while the launcher still
            // has nothing to fire.
            Assert.Equal(Mats.Type.rifle, elite.ActiveRangedWeapon());
            Assert.True(elite.RangedDamage(true) > 0f);
            elite.mats.AddMats(Mats.Type.explosives, 1);
            elite.Relaod();
            // After explosives are added and the unit reloads, the launcher takes precedence over
            // the loaded rifle.
            Assert.Equal(Mats.Type.granadeLauncher, elite.ActiveRangedWeapon());
        }

        [Fact]
        public void XPPromotesARecruitToVeteran()
        {
            Play.NewGame();
            Unit recruit = UnitManager.instance.AddUnit(Unit.Type.recruit, post, null);
            // The XP threshold is read from the recruit's blueprint before the loop; that many
            // GainXP calls reach it.
            int level = recruit.GetBlueprint().nextXPlevel;
            for (int i = 0; i < level; i++)
                recruit.GainXP();
            // The promotion changes the unit's type in place, so the same object is now a veteran.
            Assert.Equal(Unit.Type.veteran, recruit.type);
            Assert.Equal(0, recruit.GetXP());
            // The XP counter resets to 0, and health equals the hitpoints of the blueprint read
            // after the promotion.
            Assert.Equal(recruit.GetBlueprint().hitpoints, recruit.Health());

        }
    }
}
