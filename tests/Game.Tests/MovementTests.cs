using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Selecting units and commanding them with the mouse and keys, their views walking after
    /// them, and the paths they walk. Mouse button 0 selects, 1 commands.
    /// </summary>
    public class MovementTests
    {
        static readonly Point camp = new Point(60, 58);

        public MovementTests()
        {
            // A test that failed half way must not leave a key held for the next one.
            foreach (KeyCode key in new[] { KeyCode.LeftAlt, KeyCode.LeftShift, KeyCode.Tab, KeyCode.Alpha2, KeyCode.Mouse0, KeyCode.Mouse1 })
                Input.SetKey(key, false);
        }

        // ---- The player's hands ----

        // Press over one tile, the mouse moved tile by tile to another, released there.
        static void Drag(Point from, Point to, int button)
        {
            Play.MouseOver(from);
            Input.SetMouseButton(button, true);
            Play.Frames(1);
            int steps = Mathf.Max(Mathf.Abs(to.x - from.x), Mathf.Abs(to.y - from.y));
            for (int i = 1; i <= steps; i++)
            {
                Play.MouseOver(new Point(from.x + (to.x - from.x) * i / steps, from.y + (to.y - from.y) * i / steps));
                Play.Frames(1);
            }
            Input.SetMouseButton(button, false);
            Play.Frames(1);
        }

        static void WithKey(KeyCode key, System.Action action)
        {
            Input.SetKey(key, true);
            try { action(); }
            finally { Input.SetKey(key, false); }
        }

        // The new game's housekeepers (and whoever else stands there), selected by a box drawn
        // round the camp.
        static List<Unit> SelectCamp()
        {
            Drag(new Point(camp.x - 3, camp.y - 3), new Point(camp.x + 3, camp.y + 3), 0);
            return Select.instance.selectedUnits.ToList();
        }

        // ---- Situations, made through the game's own calls ----

        static Unit New(Unit.Type type, Point at)
        {
            return UnitManager.instance.AddUnit(type, at, null);
        }

        static Unit Crew(Unit.Type type, Unit vehicle)
        {
            return UnitManager.instance.AddUnitInVehicle(type, vehicle.point, null, vehicle);
        }

        // Steps until the queued units are in the sim and their crews seated.
        static void Arrive(Sim sim, params Unit[] units)
        {
            Assert.True(Play.RunUntil(() => units.All(u => sim.simData.units.ContainsKey(u.ID) && (u.inVehicle == null || u.IsSeatedCrew()))));
        }

        static Building Placed(Sim sim, Building.Type type, Point at)
        {
            Building building = BuildingManager.instance.AddBuilding(at, type);
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsValue(building)));
            return building;
        }

        // Placed, built and at full health.
        static Building Open(Sim sim, Building.Type type, Point at)
        {
            Building building = Placed(sim, type, at);
            building.FinishConstruction();
            building.Repair(building.GetBlueprint().hitpoints);
            return building;
        }

        // The player pauses the game: orders are still given, nothing moves.
        static void Pause()
        {
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.pause);
        }

        static ActionMoveTo Move(Unit unit)
        {
            return unit.actions.OfType<ActionMoveTo>().FirstOrDefault();
        }

        static Vector2 Goal(Unit unit)
        {
            return new Vector2(Move(unit).destinationX, Move(unit).destinationZ);
        }

        static Action.Type[] Actions(Unit unit)
        {
            return unit.actions.Select(a => a.type).ToArray();
        }

        // ---- Move ----

        [Fact]
        public void ClickOnGroundSendsOneUnitThereAndItsViewFollows()
        {
            Sim sim = Play.NewGame();
            Unit unit = sim.simData.units.Values.First();
            Play.Click(unit.point, 0);
            Assert.Equal(new[] { unit }, Select.instance.selectedUnits);

            Point target = new Point(66, 52);
            Play.Click(target, 1);
            Assert.Equal(Action.Type.moveTo, unit.CurrentActionType());
            Assert.Equal("unitMovement", Sound.instance.lastPlayed);

            // The view walks after the unit, turned the way it goes.
            UnitObject view = Ground.instance.unitSpawner.spawned[unit.ID];
            Vector3 start = view.transform.position;
            Play.Frames(20);
            Assert.True((view.transform.position - start).magnitude > 0.3f);
            Assert.True(Vector3.Dot(view.transform.forward, new Vector3(1, 0, -1).normalized) > 0.7f);

            Assert.True(Play.RunUntil(() => unit.point == target && unit.CurrentActionType() != Action.Type.moveTo));
            Assert.Equal(target.x + 0.5f, unit.worldX, 3);
            Assert.True(Play.RunUntil(() => Vector3.Distance(view.transform.position, new Vector3(unit.worldX, 0, unit.worldZ)) < 0.2f, 100));
        }

        [Fact]
        public void RepeatedClicksOnOneTileSelectEachUnitThereThenTheBuilding()
        {
            Sim sim = Play.NewGame();
            Building storage = Open(sim, Building.Type.mediumStorage, new Point(66, 46));
            Unit[] units = Enumerable.Range(0, 3).Select(i => New(Unit.Type.recruit, storage.point)).ToArray();
            Arrive(sim, units);
            Pause();

            List<Unit> picked = new List<Unit>();
            for (int i = 0; i < 3; i++)
            {
                Play.Click(storage.point, 0);
                picked.Add(Assert.Single(Select.instance.selectedUnits));
            }
            Assert.Equal(units.OrderBy(u => u.ID), picked.OrderBy(u => u.ID));
            Play.Click(storage.point, 0);
            Assert.Empty(Select.instance.selectedUnits);
            Assert.Same(storage, Select.instance.selectedBuilding);
            Play.Click(storage.point, 0);
            Assert.Equal(new[] { picked[0] }, Select.instance.selectedUnits);

            // After a box takes all three, a click takes the first unit alone.
            Drag(new Point(storage.point.x - 4, storage.point.y - 4), new Point(storage.point.x + 4, storage.point.y + 4), 0);
            Assert.Equal(3, Select.instance.selectedUnits.Count);
            Play.Click(storage.point, 0);
            Assert.Equal(new[] { picked[0] }, Select.instance.selectedUnits);
        }

        [Fact]
        public void GroupScattersRoundTheClickedPoint()
        {
            Sim sim = Play.NewGame();
            List<Unit> group = SelectCamp();
            Assert.Equal(8, group.Count);

            Play.Click(new Point(66, 52), 1);
            Assert.All(group, u => Assert.Equal(Action.Type.moveTo, u.CurrentActionType()));
            // The first to the point itself, the others over a disc of radius sqrt(8 / 40 / pi).
            Vector2 point = new Vector2(66.5f, 52.5f);
            Assert.True(Vector2.Distance(Goal(group[0]), point) < 0.001f);
            Assert.Contains(group, u => Vector2.Distance(Goal(u), point) > 0.001f);
            Assert.All(group, u => Assert.True(Vector2.Distance(Goal(u), point) <= 0.26f));

            Assert.True(Play.RunUntil(() => group.All(u => u.CurrentActionType() != Action.Type.moveTo)));
            Assert.All(group, u => Assert.True(Vector2.Distance(new Vector2(u.worldX, u.worldZ), point) <= 0.26f));
        }

        [Fact]
        public void LongTripOfALargeGroupSharesOneLongPath()
        {
            Sim sim = Play.NewGame();
            Arrive(sim, Enumerable.Range(0, 4).Select(i => New(Unit.Type.housekeeper, camp)).ToArray());
            List<Unit> group = SelectCamp();
            Assert.Equal(12, group.Count);

            Point target = new Point(130, 58);
            Play.Click(target, 1);
            // The units round the first share its path through the areas' meeting points.
            List<Point> shared = Move(group[1]).longPath;
            Assert.True(shared.Count > 2);
            Assert.All(group.Skip(1), u => Assert.Equal(shared.Skip(1), Move(u).longPath.Skip(1)));
            Assert.Contains(shared, p => sim.areas.areas.Any(a => a.groundMeeting == p));

            Assert.True(Play.RunUntil(() => group.All(u => u.CurrentActionType() != Action.Type.moveTo), 3000));
            Assert.All(group, u => Assert.True(Point.Distance(u.point, target) <= 1.5f));
        }

        [Fact]
        public void ShiftQueuesTheOrderBehindTheCurrentOne()
        {
            Sim sim = Play.NewGame();
            Unit unit = sim.simData.units.Values.First();
            Play.Click(unit.point, 0);

            Point first = new Point(64, 58);
            Point second = new Point(64, 54);
            Play.Click(first, 1);
            WithKey(KeyCode.LeftShift, () => Play.Click(second, 1));
            Assert.Equal(2, unit.actions.OfType<ActionMoveTo>().Count());

            // It walks to the first point, then on from there to the second. A slow step covers
            // more time, so the unit is seen near the first point, not always on it.
            float nearestFirst = float.MaxValue;
            Assert.True(Play.RunUntil(() =>
            {
                nearestFirst = Mathf.Min(nearestFirst, Point.Distance(unit.point, first));
                return unit.point == second && unit.CurrentActionType() != Action.Type.moveTo;
            }));
            Assert.True(nearestFirst <= 1.5f, "passed the first point at " + nearestFirst);
        }

        [Fact]
        public void EnemyOnTheTargetMakesAnAttackMove()
        {
            Sim sim = Play.NewGame();
            List<Unit> group = SelectCamp();
            Point target = new Point(66, 52);
            sim.horde.AddBugs(target, 0, 5f);

            Play.Click(target, 1);
            Assert.All(group, u => Assert.True(Move(u).attackMove));
        }

        [Fact]
        public void GroupSpeedSettingHoldsTheGroupToItsSlowest()
        {
            Sim sim = Play.NewGame();
            Arrive(sim, New(Unit.Type.elite, camp));
            List<Unit> group = SelectCamp();

            Play.Click(new Point(66, 52), 1);
            Assert.All(group, u => Assert.Equal(0f, Move(u).limitSpeed));

            Settings.instance.gameSettings.limitGroupSpeed = true;
            Play.Click(new Point(66, 54), 1);
            Assert.All(group, u => Assert.Equal(1.5f, Move(u).limitSpeed));
        }

        // ---- Formations ----

        // The camp's housekeepers (melee: they hit with bare hands), two recruits with bows
        // (ranged) and a cart with its driver seated, all selected.
        static List<Unit> MixedGroup(Sim sim, out Unit cart, out Unit driver)
        {
            Unit[] archers = { New(Unit.Type.recruit, camp), New(Unit.Type.recruit, camp) };
            cart = New(Unit.Type.cart, camp);
            driver = Crew(Unit.Type.housekeeper, cart);
            Arrive(sim, archers.Append(cart).Append(driver).ToArray());
            foreach (Unit archer in archers)
                archer.AddEquipment(Mats.Type.bow);
            return SelectCamp();
        }

        // Each kind's units head for that kind's slots, one unit a slot.
        static void AssertTakeTheirSlots(List<Unit> group, Vector2[][] slots)
        {
            Unit.UnitFilter[] kinds = { Unit.UnitFilter.melee, Unit.UnitFilter.ranged, Unit.UnitFilter.vehicle };
            for (int i = 0; i < 3; i++)
            {
                List<Unit> kind = group.Where(u => u.Filter(kinds[i], false)).ToList();
                Assert.Equal(kind.Count, slots[i].Length);
                List<Vector2> left = slots[i].ToList();
                foreach (Unit u in kind)
                {
                    int slot = left.FindIndex(v => Vector2.Distance(v, Goal(u)) < 0.001f);
                    Assert.True(slot >= 0, u.type + " goes to " + Goal(u).x + "," + Goal(u).y + ", no slot of its kind");
                    left.RemoveAt(slot);
                }
            }
        }

        [Fact]
        public void AltDragLinesTheGroupUpAcrossTheDrag()
        {
            Sim sim = Play.NewGame();
            List<Unit> group = MixedGroup(sim, out Unit cart, out Unit driver);
            Assert.Equal(11, group.Count);

            Input.SetKey(KeyCode.LeftAlt, true);
            Play.MouseOver(new Point(64, 50));
            Input.SetMouseButton(1, true);
            Play.Frames(1);
            Assert.Null(GroundMarks.instance.formation);
            Play.MouseOver(new Point(74, 50));
            Play.Frames(1);
            // The preview: rows across the drag, centred on its start, melee first, then the
            // ranged half a tile further back, then the vehicles.
            Vector2[][] slots = GroundMarks.instance.formation;
            Assert.Equal(new[] { 8, 2, 1 }, slots.Select(s => s.Length));
            Assert.All(slots[0], v => Assert.Equal(64.5f, v.x, 3));
            Assert.Equal(new[] { 48.5, 49, 49.5, 50, 50.5, 51, 51.5, 52 }, slots[0].Select(v => System.Math.Round(v.y, 2)).OrderBy(y => y));
            Assert.All(slots[1], v => Assert.Equal(63.5f, v.x, 3));
            Assert.All(slots[2], v => Assert.Equal(62.5f, v.x, 3));

            Input.SetMouseButton(1, false);
            Play.Frames(1);
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.Null(GroundMarks.instance.formation);
            AssertTakeTheirSlots(group, slots);

            // The driver's view sits in its seat, without a selector of its own.
            Play.Frames(1);
            UnitObject driverView = UnitManager.instance.GetUnitObject(driver);
            Assert.False(driverView.selectorObject.activeSelf);
            Assert.Equal(UnitManager.instance.GetUnitObject(cart).driverSeats[0].position, driverView.transform.position);

            Assert.True(Play.RunUntil(() => group.All(u => u.CurrentActionType() != Action.Type.moveTo)));
            Assert.All(group, u => Assert.Equal(u.point, new Point(Mathf.FloorToInt(u.worldX), Mathf.FloorToInt(u.worldZ))));
        }

        [Fact]
        public void DragWithoutAltSpreadsTheGroupAlongTheDrawnLine()
        {
            Sim sim = Play.NewGame();
            List<Unit> group = MixedGroup(sim, out Unit cart, out Unit driver);

            Play.MouseOver(new Point(66, 46));
            Input.SetMouseButton(1, true);
            Play.Frames(1);
            for (int y = 47; y <= 58; y++)
            {
                Play.MouseOver(new Point(66, y));
                Play.Frames(1);
            }
            // Points 0.4 apart along the drawn line; the melee row stands on it end to end, the
            // ranged and the vehicles in rows behind it, on the side the units come from.
            Vector2[][] slots = GroundMarks.instance.formation;
            Assert.Equal(new[] { 8, 2, 1 }, slots.Select(s => s.Length));
            Assert.All(slots[0], v => Assert.Equal(66.5f, v.x, 3));
            Assert.Equal(46.5f, slots[0].Min(v => v.y), 3);
            Assert.Equal(58.1f, slots[0].Max(v => v.y), 3);
            Assert.All(slots[1], v => Assert.True(v.x < 66f));
            Assert.All(slots[2], v => Assert.True(v.x < slots[1][0].x));
            Assert.Equal(2, GroundMarks.instance.formationArrow.Length);

            Input.SetMouseButton(1, false);
            Play.Frames(1);
            AssertTakeTheirSlots(group, slots);
        }

        // ---- Group keys ----

        [Fact]
        public void AltWithANumberStoresTheSelectionAndTheNumberRecallsIt()
        {
            Sim sim = Play.NewGame();
            List<Unit> group = SelectCamp();
            WithKey(KeyCode.LeftAlt, () => Play.Tap(KeyCode.Alpha2));
            Assert.Equal(group.Select(u => u.ID), sim.simData.selectGroups[1]);

            Play.Click(new Point(66, 52), 0);
            Assert.Empty(Select.instance.selectedUnits);
            Assert.All(group, u => Assert.False(UnitManager.instance.GetUnitObject(u).underline.activeSelf));

            Play.Tap(KeyCode.Alpha2);
            Assert.Equal(group, Select.instance.selectedUnits);
            Assert.Equal("unitSelection", Sound.instance.lastPlayed);
            Assert.All(group, u => Assert.True(UnitManager.instance.GetUnitObject(u).underline.activeSelf));
        }

        // ---- Context commands (numbered as in UnitManager.GroundInteract) ----

        [Fact]
        public void HoveringAUnitOffersItsCommandsAndTabCyclesThem()
        {
            Sim sim = Play.NewGame();
            Unit wounded = New(Unit.Type.housekeeper, new Point(62, 50));
            Unit driver = New(Unit.Type.housekeeper, new Point(62, 49));
            Unit cart = New(Unit.Type.cart, new Point(64, 50));
            Unit raft = New(Unit.Type.raft, new Point(53, 50));
            Unit sailor = New(Unit.Type.housekeeper, new Point(56, 50));
            Unit baloon = New(Unit.Type.baloon, new Point(66, 48));
            Unit pilot = New(Unit.Type.housekeeper, new Point(66, 50));
            Unit truck = New(Unit.Type.truck, new Point(68, 50));
            Unit trucker = Crew(Unit.Type.housekeeper, truck);
            Unit hitcher = New(Unit.Type.housekeeper, new Point(72, 50));
            Arrive(sim, wounded, driver, cart, raft, sailor, baloon, pilot, truck, trucker, hitcher);
            wounded.Hurt(6f);
            cart.mats.AddMats(Mats.Type.bandage, 2);
            Pause();

            // Two options over the cart: the first shows, Tab brings the next, then the first.
            Select.instance.AddUnitToSelection(wounded, false);
            Select.instance.AddUnitToSelection(driver, false);
            Play.MouseOver(cart.point);
            Play.Frames(1);
            Assert.Equal(2, UnitManager.instance.multiOptions);
            Assert.Equal("Heal at cart\nTAB-change command", CursorInfo.shown);
            Assert.Equal(GameCursor.CursorType.heal, GameCursor.instance.shown);
            Play.Tap(KeyCode.Tab);
            Assert.Equal("Drive cart\nTAB-change command", CursorInfo.shown);
            Assert.Equal(GameCursor.CursorType.drive, GameCursor.instance.shown);
            Play.Tap(KeyCode.Tab);
            Assert.StartsWith("Heal at cart", CursorInfo.shown);

            // 3 drive a ground vehicle
            Play.Choose(cart.point, new[] { driver }, "Drive cart", GameCursor.CursorType.drive);
            Assert.Same(cart, driver.inVehicle);
            Assert.Equal(new[] { Action.Type.moveTo }, Actions(driver));
            Assert.DoesNotContain(driver, Select.instance.selectedUnits);
            // 4 board a boat: the walk to the shore, then the drive
            Play.Choose(raft.point, new[] { sailor }, "Board raft", GameCursor.CursorType.enter);
            Assert.Same(raft, sailor.inVehicle);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.drive }, Actions(sailor));
            // 5 pilot an air vehicle
            Play.Choose(baloon.point, new[] { pilot }, "Board balloon", GameCursor.CursorType.drive);
            Assert.Same(baloon, pilot.inVehicle);
            // 6 a truck picks a unit up
            Play.Choose(hitcher.point, new[] { truck }, "Pick up housekeeper", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo }, Actions(truck));
            Assert.Equal(new[] { Action.Type.drive }, Actions(hitcher));
            Assert.Equal("unitConfirmation", Sound.instance.lastPlayed);
        }

        [Fact]
        public void HoveringTheGroundOffersItsCommands()
        {
            Sim sim = Play.NewGame();
            sim.simData.allTechUnlocked = true;
            Unit walker = New(Unit.Type.housekeeper, new Point(66, 62));
            Unit raft = New(Unit.Type.raft, new Point(52, 46));
            Unit skipper = Crew(Unit.Type.housekeeper, raft);
            Unit rower = Crew(Unit.Type.housekeeper, raft);
            Building camp = Open(sim, Building.Type.lumberCamp, new Point(70, 46));
            Arrive(sim, walker, raft, skipper, rower);
            sim.horde.AddBugs(camp.point, 0, 3f);
            Pause();

            // 8 a building with enemies on it: a plain move there
            Play.Choose(camp.point, new[] { walker }, null, GameCursor.CursorType.normal);
            Assert.Equal(new[] { Action.Type.moveTo }, Actions(walker));
            Assert.Equal(camp.point, Move(walker).destination);
            // 30 a crewed boat lands its crew on the shore
            Play.Choose(new Point(57, 46), new[] { raft }, "Disembark", GameCursor.CursorType.moveTo);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.deploy }, Actions(raft));
        }

        [Fact]
        public void HoveringABuildingOffersItsJobs()
        {
            Sim sim = Play.NewGame();
            // Placed in one step, so the game is paused before they first look for workers.
            Building Add(Building.Type type, Point at) => BuildingManager.instance.AddBuilding(at, type);
            Building lumber = Add(Building.Type.lumberCamp, new Point(62, 46));
            Building mine = Add(Building.Type.mine, new Point(64, 46));
            Building wall = Add(Building.Type.palisade, new Point(68, 46));
            Building small = Add(Building.Type.smallCamp, new Point(70, 46));
            Building port = Add(Building.Type.port, new Point(54, 44));
            Building site = Add(Building.Type.mediumStorage, new Point(74, 46));
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsValue(site)));
            foreach (Building b in new[] { lumber, mine, wall, small, port })
            {
                b.FinishConstruction();
                b.Repair(b.GetBlueprint().hitpoints);
            }

            Unit[] keepers = Enumerable.Range(0, 6).Select(i => New(Unit.Type.housekeeper, new Point(62 + 2 * i, 48))).ToArray();
            Unit recruit = New(Unit.Type.recruit, new Point(64, 44));
            Unit archer = New(Unit.Type.recruit, new Point(68, 44));
            Unit cart = New(Unit.Type.cart, new Point(70, 44));
            Unit carter = Crew(Unit.Type.housekeeper, cart);
            Unit raft = New(Unit.Type.raft, new Point(53, 44));
            Unit barge = New(Unit.Type.barge, new Point(53, 42));
            Unit bargee = Crew(Unit.Type.housekeeper, barge);
            Arrive(sim, keepers.Concat(new[] { recruit, archer, cart, carter, raft, barge, bargee }).ToArray());
            archer.AddEquipment(Mats.Type.bow);
            // The workers in place: a recruit in the mine, housekeepers on the wall and the
            // storage, a raft in the port.
            recruit.SetWorkplace(mine);
            keepers[2].SetWorkplace(wall);
            keepers[3].SetWorkplace(small);
            raft.SetWorkplace(port);
            Pause();

            // 9 a free job
            Play.Choose(lumber.point, new[] { keepers[0] }, "Assign job in lumber camp", GameCursor.CursorType.enter);
            Assert.Same(lumber, keepers[0].GetWorkplace());
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.gatherResource }, Actions(keepers[0]));
            // 14 housekeepers for soldiers
            Play.Choose(mine.point, new[] { keepers[5] }, "Replace soldiers with housekeepers", GameCursor.CursorType.enter);
            Assert.Same(mine, keepers[5].GetWorkplace());
            Assert.DoesNotContain(recruit, mine.workers);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.gatherResource }, Actions(keepers[5]));
            // 16 ranged soldiers for a wall's workers (15, a cannon's, takes the same way)
            Play.Choose(wall.point, new[] { archer }, "Replace workers with soldiers", GameCursor.CursorType.enter);
            Assert.Same(wall, archer.GetWorkplace());
            Assert.DoesNotContain(keepers[2], wall.workers);
            // 17 carts for a storage's walkers (18, trucks, takes the same way)
            Play.Choose(small.point, new[] { cart }, "Replace workers with carts", GameCursor.CursorType.enter);
            Assert.Same(small, cart.GetWorkplace());
            Assert.Equal(new[] { Action.Type.moveTo }, Actions(cart));
            // 19 barges for rafts
            Play.Choose(port.point, new[] { barge }, "Replace rafts with barges", GameCursor.CursorType.enter);
            Assert.Same(port, barge.GetWorkplace());
            Assert.DoesNotContain(raft, port.workers);
            // 29 a building site
            Play.Choose(site.point, new[] { keepers[3] }, "Construct medium storage", GameCursor.CursorType.construct);
            Assert.Equal(new[] { Action.Type.construct }, Actions(keepers[3]));
        }

        [Fact]
        public void AConstructOrderOverLineBuiltSitesFillsEachSiteInTurn()
        {
            Sim sim = Play.NewGame();
            Building[] sites = Enumerable.Range(0, 4).Select(i => Placed(sim, Building.Type.concreteWall, new Point(64 + i, 46))).ToArray();
            Unit[] keepers = Enumerable.Range(0, 9).Select(i => New(Unit.Type.housekeeper, new Point(60 + i, 48))).ToArray();
            Arrive(sim, keepers);
            Pause();

            // 3 stone a site, 2 carried a housekeeper: two for each site, the ninth stays.
            Play.Choose(sites[0].point, keepers, "Construct concrete wall", GameCursor.CursorType.construct);
            List<Building> ordered = keepers.SelectMany(u => u.actions.OfType<ActionConstruct>()).Select(a => a.building).ToList();
            Assert.Equal(8, ordered.Count);
            Assert.All(sites, site => Assert.Equal(2, ordered.Count(b => b == site)));
        }

        [Fact]
        public void HoveringABuildingOffersItsServices()
        {
            Sim sim = Play.NewGame();
            sim.simData.allTechUnlocked = true;
            // Placed in one step, so the game is paused before they first look for workers.
            Building Add(Building.Type type, Point at) => BuildingManager.instance.AddBuilding(at, type);
            StorageBuilding fitting = (StorageBuilding)Add(Building.Type.fittingStation, new Point(62, 46));
            StorageBuilding range = (StorageBuilding)Add(Building.Type.firingRange, new Point(64, 46));
            StorageBuilding storage = (StorageBuilding)Add(Building.Type.mediumStorage, new Point(72, 46));
            StorageBuilding cartMaker = (StorageBuilding)Add(Building.Type.cartMaker, new Point(74, 46));
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsValue(cartMaker)));
            foreach (Building b in new[] { fitting, range, storage, cartMaker })
            {
                b.FinishConstruction();
                b.Repair(b.GetBlueprint().hitpoints);
            }

            Unit[] keepers = Enumerable.Range(0, 3).Select(i => New(Unit.Type.housekeeper, new Point(62 + 2 * i, 48))).ToArray();
            Unit archer = New(Unit.Type.recruit, new Point(64, 44));
            Unit cart = New(Unit.Type.cart, new Point(70, 44));
            Unit carter = Crew(Unit.Type.housekeeper, cart);
            Arrive(sim, keepers.Concat(new[] { archer, cart, carter }).ToArray());
            archer.AddEquipment(Mats.Type.bow);
            keepers[1].AddEquipment(Mats.Type.woodenBat);
            fitting.storage.AddMats(Mats.Type.woodenBat, 2);
            range.storage.AddMats(Mats.Type.bow, 2);
            storage.storage.AddMats(Mats.Type.bandage, 5);
            cartMaker.storage.AddMats(Mats.Type.cart, 1);
            Pause();

            // 10 train and 11 retrain in melee, 12 train and 13 retrain in ranged combat
            Play.Choose(fitting.point, new[] { keepers[0] }, "Train in melee combat in fitting station", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.equip }, Actions(keepers[0]));
            Play.Choose(fitting.point, new[] { archer }, "Retrain in melee combat in fitting station", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.equip }, Actions(archer));
            Play.Choose(range.point, new[] { keepers[2] }, "Train in ranged combat in firing range", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.equip }, Actions(keepers[2]));
            Play.Choose(range.point, new[] { keepers[1] }, "Retrain in ranged combat in firing range", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.equip }, Actions(keepers[1]));
            // 24 supplies fetched from a storage, and back
            Play.Choose(storage.point, new[] { cart }, "Pick up supplies from medium storage", GameCursor.CursorType.pickup);
            Assert.Equal(new[] { Action.Type.moveTo, Action.Type.deliverMats, Action.Type.moveTo }, Actions(cart));
            // 25 a vehicle picked up from its factory
            Play.Choose(cartMaker.point, new[] { keepers[0] }, "Pick up cart from cart maker", GameCursor.CursorType.drive);
            Assert.Equal(new[] { Action.Type.pickupVehicle }, Actions(keepers[0]));
        }

        // ---- The rules the paths rest on ----

        static Pathfinder Path(int x1, int y1, int x2, int y2, UnitBlueprint.MovementType movementType)
        {
            return new Pathfinder(new Point(x1, y1), new Point(x2, y2), movementType, false);
        }

        // Each step to a neighbour tile, x counted round the seam.
        static bool Steps(Pathfinder pathfinder)
        {
            for (int i = 1; i < pathfinder.path.Count; i++)
            {
                Point a = pathfinder.path[i - 1];
                Point b = pathfinder.path[i];
                int dx = Mathf.Abs(a.x - b.x);
                if (Mathf.Min(dx, Grid.mapWidth - dx) > 1 || Mathf.Abs(a.y - b.y) > 1)
                    return false;
            }
            return true;
        }

        [Fact]
        public void PathsKeepToTheirGroundAndCrossTheMapsSeam()
        {
            Sim sim = Play.NewGame();
            UnitBlueprint.MovementType ground = UnitBlueprint.MovementType.ground;
            UnitBlueprint.MovementType water = UnitBlueprint.MovementType.water;

            // The river (x 52-53) runs from the lake in the north down to the sea; the only way
            // over is the neck of land between the lake and the river's head (y 28-29).
            Pathfinder round = Path(56, 58, 49, 58, ground);
            Assert.True(Steps(round));
            Assert.All(round.path, p => Assert.True(UnitManager.instance.CanMoveOver(ground, p)));
            Assert.True(round.path.Min(p => p.y) <= 30);
            // Further south the tile search gives up; the long one goes round by the areas'
            // meeting points, each leg a short walk.
            Assert.Empty(Path(56, 90, 49, 90, ground).path);
            LongPathfinder roundLong = new LongPathfinder(new Point(56, 90), new Point(49, 90), ground, 8000);
            List<Point> legs = roundLong.longPath.Prepend(new Point(49, 90)).Append(new Point(56, 90)).ToList();
            Assert.True(legs.Count > 2);
            for (int i = 1; i < legs.Count; i++)
                Assert.NotEmpty(new Pathfinder(legs[i], legs[i - 1], ground, false).path);
            // A boat follows the river and cannot leave it.
            Pathfinder river = Path(52, 58, 53, 80, water);
            Assert.Equal(new Point(53, 80), river.path[0]);
            Assert.Equal(new Point(52, 58), river.path[river.path.Count - 1]);
            Assert.True(Steps(river));
            Assert.All(river.path, p => Assert.True(UnitManager.instance.CanMoveOver(water, p)));
            Assert.Empty(Path(52, 58, 56, 58, water).path);
            // Straight through the forest: no step is walked as a diagonal one.
            Pathfinder forest = Path(90, 60, 96, 60, ground);
            Assert.All(forest.path, p => Assert.Equal(60, p.y));
            Assert.DoesNotContain(true, forest.pathDiagonals);

            // East over the seam, a tile at a time, on the map all the way.
            foreach (UnitBlueprint.MovementType movementType in new[] { ground, UnitBlueprint.MovementType.air })
            {
                Pathfinder seam = Path(250, 56, 6, 56, movementType);
                Assert.Equal(13, seam.path.Count);
                Assert.True(Steps(seam));
                Assert.All(seam.path, p => Assert.True(p.x >= 0 && p.x < Grid.mapWidth));
            }
            LongPathfinder seamLong = new LongPathfinder(new Point(200, 56), new Point(40, 56), ground, 8000);
            Assert.NotEmpty(seamLong.longPath);
            Assert.All(seamLong.longPath, p => Assert.True(p.x > 190 || p.x < 50));
        }

        [Fact]
        public void WallsAreWalkedRoundAndTheirCornersNotCut()
        {
            Sim sim = Play.NewGame();
            for (int y = 54; y <= 62; y++)
                Open(sim, Building.Type.palisade, new Point(64, y));
            Open(sim, Building.Type.palisade, new Point(63, 53));

            // Through the line costs 20 a wall tile, round its end a few tiles more.
            Pathfinder across = Path(62, 58, 66, 58, UnitBlueprint.MovementType.ground);
            Assert.NotEmpty(across.path);
            Assert.True(Steps(across));
            Assert.DoesNotContain(across.path, p => p.x == 64 && p.y >= 54 && p.y <= 62);
            // Two walls meeting at a corner: no diagonal step past both.
            Assert.True(Path(63, 54, 64, 53, UnitBlueprint.MovementType.ground).path.Count > 2);
        }

        [Fact]
        public void EachMovementTypeCrossesItsOwnTiles()
        {
            Sim sim = Play.NewGame();
            Point road = Placed(sim, Building.Type.road, new Point(62, 52)).point;
            Point storage = Placed(sim, Building.Type.smallCamp, new Point(62, 53)).point;
            Point grass = new Point(66, 52), river = new Point(52, 58), city = new Point(68, 61), tree = new Point(4, 58), offMap = new Point(10, -1);
            (UnitBlueprint.MovementType type, Point[] over, Point[] notOver)[] cases =
            {
                (UnitBlueprint.MovementType.ground, new[] { grass, city, road, storage }, new[] { river, tree, offMap, null }),
                (UnitBlueprint.MovementType.water, new[] { river }, new[] { grass, city, offMap }),
                (UnitBlueprint.MovementType.air, new[] { grass, river, tree, storage }, new[] { offMap, null }),
                (UnitBlueprint.MovementType.constructionFlood, new[] { grass, road }, new[] { storage, river, tree }),
            };
            foreach (var c in cases)
            {
                Assert.All(c.over, p => Assert.True(UnitManager.instance.CanMoveOver(c.type, p), c.type + " over " + p));
                Assert.All(c.notOver, p => Assert.False(UnitManager.instance.CanMoveOver(c.type, p), c.type + " over " + p));
            }
        }

        static int Distinct(IEnumerable<Vector2> slots)
        {
            return slots.Select(v => (System.Math.Round(v.x, 2), System.Math.Round(v.y, 2))).Distinct().Count();
        }

        [Fact]
        public void FormationsGiveEveryUnitItsOwnSlot()
        {
            Sim sim = Play.NewGame();
            Unit[] archers = Enumerable.Range(0, 3).Select(i => New(Unit.Type.recruit, camp)).ToArray();
            Unit[] carts = Enumerable.Range(0, 2).Select(i => New(Unit.Type.cart, camp)).ToArray();
            Arrive(sim, archers.Concat(carts).Concat(carts.Select(c => Crew(Unit.Type.housekeeper, c))).ToArray());
            foreach (Unit archer in archers)
                archer.AddEquipment(Mats.Type.bow);
            foreach (Unit u in archers.Concat(carts))
                Select.instance.AddUnitToSelection(u, false);

            // A line: an odd row of archers, then the carts side by side behind them.
            Vector2[][] line = UnitManager.instance.LineOfUnits(new Vector3(64.5f, 0, 50.5f), new Vector3(74.5f, 0, 50.5f));
            Assert.Equal(new[] { 0, 3, 2 }, line.Select(l => l.Length));
            Assert.Equal(5, Distinct(line.SelectMany(l => l)));

            // A drawn line shorter than the group: full rows, the rest in a last row, all on the
            // side the units come from; fewer than two points draw nothing.
            Select.instance.ClearUnitSelection();
            foreach (Unit u in sim.simData.units.Values.Where(u => u.type == Unit.Type.housekeeper && !u.IsSeatedCrew()))
                Select.instance.AddUnitToSelection(u, false);
            List<Vector2> drawn = new List<Vector2> { new Vector2(64f, 50f), new Vector2(64.4f, 50f), new Vector2(64.8f, 50f) };
            Vector2[][] spray = UnitManager.instance.SprayOfUnits(drawn, new Vector2(64f, 40f), out Vector2[] arrow);
            Assert.Equal(8, spray[0].Length);
            Assert.Equal(8, Distinct(spray[0]));
            Assert.Equal(3, spray[0].Count(v => Mathf.Abs(v.y - 50f) < 0.01f));
            Assert.All(spray[0], v => Assert.True(v.y <= 50.01f));
            Assert.Null(UnitManager.instance.SprayOfUnits(drawn.Take(1).ToList(), new Vector2(64f, 40f), out arrow));
        }

        [Fact]
        public void AMouseMoveUnderEightPixelsIsAClickALongerOneADrag()
        {
            Sim sim = Play.NewGame();
            Unit unit = sim.simData.units.Values.First();

            // Selecting: 7 pixels between press and release is a click where it is let go (on
            // bare ground here), 8.5 pixels a box.
            List<Unit> all = SelectCamp();
            Assert.Equal(8, all.Count);
            Drag(new Point(camp.x - 2, camp.y - 2), new Point(camp.x + 3, camp.y + 3), 0);
            Assert.Empty(Select.instance.selectedUnits);
            // A click another tool used is skipped, once; Shift adds.
            Select.instance.SuspendClick();
            Play.Click(unit.point, 0);
            Assert.Empty(Select.instance.selectedUnits);
            Play.Click(unit.point, 0);
            Assert.Equal(new[] { unit }, Select.instance.selectedUnits);
            WithKey(KeyCode.LeftShift, () => Play.Click(all.First(u => u != unit).point, 0));
            Assert.Equal(2, Select.instance.selectedUnits.Count);

            // Commanding: a 7 pixel drag is a click, a plain move where it is let go; a 9 pixel
            // one spreads the group along the drag from its start.
            Drag(new Point(66, 46), new Point(66, 53), 1);
            Assert.All(Select.instance.selectedUnits, u => Assert.True(Vector2.Distance(Goal(u), new Vector2(66.5f, 53.5f)) < 0.5f));
            Drag(new Point(66, 46), new Point(66, 55), 1);
            Assert.Contains(Select.instance.selectedUnits, u => Goal(u).y < 47f);
        }
    }
}
