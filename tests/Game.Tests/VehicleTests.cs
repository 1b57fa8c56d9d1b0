/*
 * Integration tests that start a new game with Play.NewGame, create units and buildings through
 * the managers, and then run the simulation with Play.RunUntil until a condition holds. Each test
 * asserts that its condition was reached. The helpers New, Crew and Open create an object and
 * block until the sim has registered it, so later commands never refer to something the sim has
 * not seen yet. Player commands go through the shared Select singleton and Play's click,
 * menu-label and panel helpers. Selection is cleared around each command so that it does not carry
 * over to the next one.
 */
using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Vehicles and ships from a new game: grass around the camp at (60,58), a river at x 52..53
    /// west of it.
    /// </summary>
    public class VehicleTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this reset runs before every
        /// Fact.
        /// </summary>
        public VehicleTests()
        {
            // A test that failed half way must not leave a key held for the next one.
            foreach (KeyCode key in new[] { KeyCode.Tab, KeyCode.Mouse0, KeyCode.Mouse1 })
                Input.SetKey(key, false);
        }

        /// <summary>The selected units sent to a tile with a right click.</summary>
        static void Send(Point tile, params Unit[] units)
        {
            // Clearing first makes the right click command exactly the given units and nothing
            // left selected earlier.
            Select.instance.ClearUnitSelection();
            foreach (Unit u in units)
                Select.instance.AddUnitToSelection(u, false);
            // Button 1 is the right click named in the summary; Play.Click issues the move order
            // to the current selection.
            Play.Click(tile, 1);
            // Clearing afterwards keeps later Choose or MouseOver calls from also commanding these
            // units.
            Select.instance.ClearUnitSelection();
        }

        static Unit New(Sim sim, Unit.Type type, Point at)
        {
            // AddUnit hands back the unit before the sim holds it, so the helper waits until the
            // ID appears in simData.units. Spawns that AddUnit rejects, such as a boat on land,
            // are called directly instead.
            Unit unit = UnitManager.instance.AddUnit(type, at, null);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(unit.ID)));
            return unit;
        }

        static Unit Crew(Sim sim, Unit.Type type, Unit vehicle)
        {
            // The unit is placed on the vehicle's own tile, and the wait lasts until it counts as
            // seated crew rather than merely created.
            Unit unit = UnitManager.instance.AddUnitInVehicle(type, vehicle.point, null, vehicle);
            Assert.True(Play.RunUntil(() => unit.IsSeatedCrew()));
            return unit;
        }

        static T Open<T>(Sim sim, Building.Type type, Point at) where T : Building
        {
            // The building is first waited into simData, then finished and repaired by its
            // blueprint's full hitpoints so it works at once. The cast to T throws if the type
            // does not make a building of that class.
            Building building = BuildingManager.instance.AddBuilding(at, type);
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsValue(building)));
            building.FinishConstruction();
            building.Repair(building.GetBlueprint().hitpoints);
            return (T)building;
        }

        static int Stored(StorageBuilding building, Mats.Type mat)
        {
            // Only the stored amount is counted, so the tests read what actually sits in the
            // building.
            return building.storage.NumOfMats(mat, MatContainer.MatAmountParam.stored);
        }

        static bool Near(Unit unit, Point p, int dist)
        {
            // Compares the squared distance with dist squared, so no square root is needed; for
            // dist 3 any SquareDist up to 9 passes.
            return Point.SquareDist(unit.point, p) <= dist * dist;
        }

        // ---- Jobs ----

        [Fact]
        public void AGarageMakesItsVehiclesAndASoldierPicksUpTheTankItOffers()
        {
            Sim sim = Play.NewGame();
            FactoryBuilding garage = Open<FactoryBuilding>(sim, Building.Type.garage, new Point(65, 56));
            // Wood and waste are given directly so production does not wait on deliveries.
            garage.storage.AddMats(Mats.Type.wood, 10);
            garage.storage.AddMats(Mats.Type.waste, 10);
            New(sim, Unit.Type.housekeeper, new Point(64, 55)).SetWorkplace(garage);
            New(sim, Unit.Type.housekeeper, new Point(64, 57)).SetWorkplace(garage);
            // Two workers need far longer than the default wait, hence the explicit limit of 4000.
            Assert.True(Play.RunUntil(() => garage.VehiclesStored().Length == 3, 4000));

            // A recruit may drive the truck or the tank: it is offered the tank and takes it.
            Unit driver = New(sim, Unit.Type.recruit, new Point(62, 56));
            // The label names the vehicle the garage offers this unit; a recruit qualifies for the
            // tank, which is chosen here.
            Play.Choose(garage.point, new[] { driver }, "Pick up tank");
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            Assert.Equal(Unit.Type.tank, driver.inVehicle.type);
            // Seat 0 of crew is the driver's seat.
            Assert.Same(driver, driver.inVehicle.crew[0]);
            Assert.Equal(0, Stored(garage, Mats.Type.tank));
            Assert.Equal(1, Stored(garage, Mats.Type.truck));
            // Only the tank has left the garage, so one vehicle counts as born.
            Assert.Equal(1, sim.simData.vehiclesBorn);
        }

        [Fact]
        public void AShipyardWithOnlyRaftsAllowedMakesRaftsAndOffersThem()
        {
            Sim sim = Play.NewGame();
            FactoryBuilding shipyard = Open<FactoryBuilding>(sim, Building.Type.shipyard, new Point(54, 56));
            // Barge, balloon, zeppelin and gunboat are switched off in the panel, leaving rafts as
            // the only allowed product.
            Mats.Type[] forbidden = { Mats.Type.barge, Mats.Type.baloon, Mats.Type.zeppelin, Mats.Type.gunboat };
            StorageMenu panel = Play.Panel(shipyard);
            foreach (Mats.Type mat in forbidden)
                panel.mats[(int)mat].ToggleAllowed();
            shipyard.storage.AddMats(Mats.Type.wood, 10);
            New(sim, Unit.Type.housekeeper, new Point(56, 55)).SetWorkplace(shipyard);
            New(sim, Unit.Type.housekeeper, new Point(56, 57)).SetWorkplace(shipyard);
            Assert.True(Play.RunUntil(() => Stored(shipyard, Mats.Type.raft) == 1, 4000));
            // None of the forbidden products were made while the raft was built.
            Assert.All(forbidden, mat => Assert.Equal(0, Stored(shipyard, mat)));

            Unit driver = New(sim, Unit.Type.housekeeper, new Point(57, 56));
            Play.Choose(shipyard.point, new[] { driver }, "Pick up raft");
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            // A housekeeper may take a raft, unlike the tank in the garage test.
            Assert.Equal(Unit.Type.raft, driver.inVehicle.type);
            // The workers fetch wood and go on making rafts.
            Assert.True(Play.RunUntil(() => Stored(shipyard, Mats.Type.raft) == 1, 4000));
        }

        [Fact]
        public void ADriverAndPassengersRideATruckAndGetOffButTheDriver()
        {
            Sim sim = Play.NewGame();
            Unit truck = New(sim, Unit.Type.truck, new Point(64, 56));
            Unit driver = New(sim, Unit.Type.housekeeper, new Point(62, 55));
            Unit[] riders = { New(sim, Unit.Type.recruit, new Point(62, 57)), New(sim, Unit.Type.recruit, new Point(63, 57)) };
            Play.Choose(truck.point, new[] { driver }, "Board truck");
            // The driver boards first and alone, so it takes seat 0 before the riders arrive.
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            Play.Choose(truck.point, riders, "Board truck");
            Assert.True(Play.RunUntil(() => riders.All(r => r.IsSeatedCrew())));
            Assert.Same(driver, truck.crew[0]);
            // Driver plus two riders.
            Assert.Equal(3, truck.crew.Count);

            Point goal = new Point(66, 50);
            // Only the truck is ordered; its crew is carried along and must end on the same tile.
            Send(goal, truck);
            Assert.True(Play.RunUntil(() => truck.point.Equals(goal)));
            Assert.All(truck.crew, c => Assert.Equal(goal, c.point));

            Assert.True(truck.CanDisembark());
            // The unit menu acts on the current selection, so the truck must be selected first.
            Select.instance.AddUnitToSelection(truck, true);
            Select.instance.unitMenu.DisembarkButDriver();
            // DisembarkButDriver takes effect at once, so this is checked without running the sim.
            Assert.Equal(new[] { driver }, truck.crew);
            Assert.All(riders, r => Assert.Null(r.inVehicle));
        }

        [Fact]
        public void AVehicleSentBackToItsGarageReturnsToStock()
        {
            Sim sim = Play.NewGame();
            FactoryBuilding cartMaker = Open<FactoryBuilding>(sim, Building.Type.cartMaker, new Point(65, 56));
            Unit cart = New(sim, Unit.Type.cart, new Point(62, 54));
            Unit driver = Crew(sim, Unit.Type.housekeeper, cart);

            // The cart itself is commanded, and the Return vehicle label appears at the building
            // that makes carts.
            Play.Choose(cartMaker.point, new[] { cart }, "Return vehicle");
            Assert.True(Play.RunUntil(() => Stored(cartMaker, Mats.Type.cart) == 1));
            // Returning removes the vehicle unit from the sim after adding it to stock, while its
            // driver remains as a unit on foot.
            Assert.True(Play.RunUntil(() => !sim.simData.units.ContainsKey(cart.ID)));
            Assert.Null(driver.inVehicle);
            Assert.True(sim.simData.units.ContainsKey(driver.ID));
        }

        [Fact]
        public void ARaftTakesPassengersAcrossTheRiverAndLandsThem()
        {
            Sim sim = Play.NewGame();
            // x 53 lies in the river, so the raft starts on water.
            Unit raft = New(sim, Unit.Type.raft, new Point(53, 56));
            Crew(sim, Unit.Type.housekeeper, raft);
            Unit[] riders = { New(sim, Unit.Type.recruit, new Point(57, 55)), New(sim, Unit.Type.recruit, new Point(57, 57)) };

            // They walk to the shore and board there.
            Play.Choose(raft.point, riders, "Board raft");
            Assert.True(Play.RunUntil(() => riders.All(r => r.IsSeatedCrew())));
            // Landed on the far bank; the skipper stays aboard.
            Point far = new Point(47, 56);
            Play.Choose(far, new[] { raft }, "Disembark");
            // x below 52 is the west bank, beyond the river.
            Assert.True(Play.RunUntil(() => riders.All(r => r.inVehicle == null && r.point.x < 52)));
            // Only the skipper placed by Crew remains aboard.
            Assert.Single(raft.crew);
        }

        [Fact]
        public void ATruckPicksUpAContainerWithItsStock()
        {
            Sim sim = Play.NewGame();
            StorageBuilding container = Open<StorageBuilding>(sim, Building.Type.smallCamp, new Point(66, 52));
            container.storage.AddMats(Mats.Type.waste, 5);
            Unit truck = New(sim, Unit.Type.truck, new Point(62, 54));
            Crew(sim, Unit.Type.housekeeper, truck);

            Play.Choose(container.point, new[] { truck }, "Pick up small camp");
            // The picked-up building rides as a containerCargo crew member rather than as a
            // building.
            Assert.True(Play.RunUntil(() => truck.crew.Any(c => c.type == Unit.Type.containerCargo && c.IsSeatedCrew())));
            Unit cargo = truck.crew.First(c => c.type == Unit.Type.containerCargo);
            // The 5 waste moved from the building's storage into the cargo unit's mats.
            Assert.Equal(5, cargo.mats.NumOfMats(Mats.Type.waste, MatContainer.MatAmountParam.stored));
            // The building is removed from its tile once it has been loaded.
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(container.point) == null));
            // It rides along.
            Send(new Point(62, 50), truck);
            Assert.True(Play.RunUntil(() => truck.point.Equals(new Point(62, 50))));
            // The cargo keeps the truck's position while riding.
            Assert.Equal(truck.point, cargo.point);
        }

        [Fact]
        public void AUnitSentToAPortRidesTheShipToTheLinkedPort()
        {
            Sim sim = Play.NewGame();
            StorageBuilding port = Open<StorageBuilding>(sim, Building.Type.port, new Point(54, 50));
            StorageBuilding otherPort = Open<StorageBuilding>(sim, Building.Type.port, new Point(54, 60));
            // The rally point links this port to the other one as the ship's destination.
            Play.Rally(port, otherPort.point);
            // MovePoint with the water movement type gives a tile next to the port that a boat may
            // stand on.
            Unit raft = New(sim, Unit.Type.raft, port.MovePoint(UnitBlueprint.MovementType.water));
            Crew(sim, Unit.Type.housekeeper, raft);
            // The crewed raft works for the port, so it is the ship that serves transfers there.
            raft.SetWorkplace(port);
            Unit traveller = New(sim, Unit.Type.recruit, new Point(58, 48));

            Play.Choose(port.point, new[] { traveller }, "Go to ship transfer");
            Assert.True(Play.RunUntil(() => traveller.inVehicle == raft));
            // The traveller has arrived once it is off the raft within 3 tiles of the linked port.
            Assert.True(Play.RunUntil(() => traveller.inVehicle == null && Near(traveller, otherPort.point, 3)));
        }

        [Fact]
        public void ABalloonFliesOverTheRiver()
        {
            Sim sim = Play.NewGame();
            // The path from x 56 to x 48 crosses the river at x 52..53, which a flying vehicle can
            // pass.
            Unit baloon = New(sim, Unit.Type.baloon, new Point(56, 48));
            Unit pilot = Crew(sim, Unit.Type.housekeeper, baloon);
            Point far = new Point(48, 48);
            Send(far, baloon);
            Assert.True(Play.RunUntil(() => baloon.point.Equals(far)));
            Assert.Equal(far, pilot.point);
        }

        // ---- Rules ----

        [Fact]
        public void SeatsAndDriverTypesDecideWhoBoards()
        {
            Sim sim = Play.NewGame();
            Unit cart = New(sim, Unit.Type.cart, new Point(64, 56));
            Unit tank = New(sim, Unit.Type.tank, new Point(64, 52));
            Unit keeper = New(sim, Unit.Type.housekeeper, new Point(62, 56));
            Unit recruit = New(sim, Unit.Type.recruit, new Point(62, 55));
            // Only a driver type takes the empty seat: a housekeeper may not drive a tank.
            Assert.False(keeper.CanBoardVehicle(tank));
            Assert.True(recruit.CanBoardVehicle(tank));
            // A unit that is not a vehicle cannot be boarded.
            Assert.False(recruit.CanBoardVehicle(keeper));
            // A cart has one seat: with its driver in, nobody else boards.
            keeper.BoardVehicle(cart);
            Assert.Same(cart, keeper.inVehicle);
            Assert.False(recruit.CanBoardVehicle(cart));
            Assert.Equal(0, cart.FreeCrewSlots());
            // A nuke on a truck fills it.
            Unit truck = New(sim, Unit.Type.truck, new Point(64, 54));
            recruit.BoardVehicle(truck);
            New(sim, Unit.Type.nuke, new Point(64, 54)).BoardVehicle(truck);
            // The recruit driving and the nuke together leave the truck with no free slot.
            Assert.Equal(0, truck.FreeCrewSlots());
            Assert.False(New(sim, Unit.Type.recruit, new Point(63, 54)).CanBoardVehicle(truck));
        }

        [Fact]
        public void BoatsKeepToWaterAndGaragesTakeOnlyTheirOwnVehicles()
        {
            Sim sim = Play.NewGame();
            // A boat is not put on land.
            Assert.Null(UnitManager.instance.AddUnit(Unit.Type.raft, new Point(60, 54), null));
            // A cart maker takes carts back, not trucks, and no truck can be picked up there.
            FactoryBuilding cartMaker = Open<FactoryBuilding>(sim, Building.Type.cartMaker, new Point(65, 56));
            Assert.True(cartMaker.ProducesVehicle(Unit.Type.cart));
            Assert.False(cartMaker.ProducesVehicle(Unit.Type.truck));
            Unit truck = New(sim, Unit.Type.truck, new Point(62, 54));
            Crew(sim, Unit.Type.housekeeper, truck);
            cartMaker.storage.AddMats(Mats.Type.cart, 1);
            // With the truck selected and the mouse over the cart maker, the menu would offer a
            // return if the building accepted trucks.
            Select.instance.AddUnitToSelection(truck, false);
            Play.MouseOver(cartMaker.point);
            // Two frames let the hover menu refresh before its labels are read.
            Play.Frames(2);
            Assert.False(Play.Offers("Return vehicle"));
            Select.instance.ClearUnitSelection();
            // A nuke drives nothing out of the garage; a housekeeper takes the cart.
            Assert.Equal(Unit.Type.none, cartMaker.VehicleStored(Unit.Type.nuke));
            Assert.Equal(Unit.Type.cart, cartMaker.VehicleStored(Unit.Type.housekeeper));
            // A shipyard makes rafts and launches them on the water.
            FactoryBuilding shipyard = Open<FactoryBuilding>(sim, Building.Type.shipyard, new Point(54, 56));
            Assert.True(shipyard.ProducesVehicle(Unit.Type.raft));
            shipyard.storage.AddMats(Mats.Type.raft, 1);
            Unit sailor = New(sim, Unit.Type.housekeeper, new Point(56, 56));
            // The pickup action is queued directly on the unit, without going through the menu.
            sailor.actions.Add(new ActionPickupVehicle(sailor, shipyard));
            Assert.True(Play.RunUntil(() => sailor.IsSeatedCrew()));
            Assert.Equal(Unit.Type.raft, sailor.inVehicle.type);
            // The launched raft stands on a tile passable for water movement.
            Assert.True(UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.water, sailor.inVehicle.point));
        }
    }
}
