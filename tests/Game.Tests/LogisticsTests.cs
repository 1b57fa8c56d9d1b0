using System.Linq;
using Brinetor;
using Xunit;

namespace Game.Tests
{
    public class LogisticsTests
    {
        const Mats.Type wood = Mats.Type.wood, stone = Mats.Type.stone, water = Mats.Type.water, clay = Mats.Type.clay, rags = Mats.Type.rags;
        const MatContainer.MatAmountParam stored = MatContainer.MatAmountParam.stored, available = MatContainer.MatAmountParam.available,
            free = MatContainer.MatAmountParam.freeStorage, limit = MatContainer.MatAmountParam.limit;

        /// <summary>Placed and made ready the way the new game makes its camp.</summary>
        static T Ready<T>(int x, int y, Building.Type type) where T : Building
        {
            Building building = BuildingManager.instance.AddBuilding(new Point(x, y), type);
            building.Repair(building.GetBlueprint().hitpoints);
            building.FinishConstruction();
            return (T)building;
        }

        /// <summary>Frames until the sim has taken in the building (placed ones wait for a step).</summary>
        static void Placed(Building building)
        {
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(building.point) == building));
        }

        /// <summary>A housekeeper at each storage, taken in by the sim, then given its job there.</summary>
        static Unit[] Haulers(params StorageBuilding[] workplaces)
        {
            Unit[] units = workplaces.Select(workplace => UnitManager.instance.AddUnit(Unit.Type.housekeeper, workplace.point, null)).ToArray();
            Assert.True(Play.RunUntil(() => units.All(SimManager.instance.sim.simData.units.ContainsValue)));
            for (int i = 0; i < units.Length; i++)
                units[i].SetWorkplace(workplaces[i]);
            return units;
        }

        static int Stored(StorageBuilding building, Mats.Type mat)
        {
            return building.storage.NumOfMats(mat, stored);
        }

        [Fact]
        public void StoragePanelShowsStockChangesSettingsAndMakesRoutes()
        {
            Play.NewGame();
            StorageBuilding depot = Ready<StorageBuilding>(66, 52, Building.Type.mediumStorage);
            StorageBuilding other = Ready<StorageBuilding>(66, 46, Building.Type.mediumStorage);
            Building site = BuildingManager.instance.AddBuilding(new Point(70, 52), Building.Type.smallCamp);
            Placed(other);
            Placed(site);
            MatContainer stock = depot.storage;
            stock.AddMats(wood, 30);
            stock.AddMats(stone, 15);

            // Selected, the depot shows its stock, and a row for each mat it may hold.
            StorageMenu panel = Play.Panel(depot);
            Assert.Equal("30", panel.mats[(int)wood].amountText.text);
            Assert.Equal("15", panel.mats[(int)stone].amountText.text);
            Assert.True(panel.mats[(int)water].gameObject.activeSelf);
            // What the blueprint does not allow here (a vehicle) starts disabled, with no row.
            Assert.False(stock.enabled[(int)Mats.Type.cart]);
            Assert.False(panel.mats[(int)Mats.Type.cart].gameObject.activeSelf);

            // The rows' buttons: stone's limit lowered to 20, water forbidden.
            panel.mats[(int)stone].ChangeLimit(-130);
            panel.mats[(int)water].ToggleAllowed();
            Assert.Equal(150, stock.capacity);
            Assert.Equal(new[] { 30, 30, 105, 150 }, new[] { stored, available, free, limit }.Select(p => stock.NumOfMats(wood, p)));
            Assert.Equal(new[] { 15, 15, 5, 20 }, new[] { stored, available, free, limit }.Select(p => stock.NumOfMats(stone, p)));
            Assert.Equal(0, stock.NumOfMats(water, free));

            // A wood route: plotted to the tile under the mouse while its target is chosen, added
            // by a click on the other storage, which stays unselected.
            panel.mats[(int)wood].StartRoute();
            Play.MouseOver(other.point);
            Play.Frames(1);
            Assert.Equal(other.point, LongArrows.instance.plotArrows.Single().to);
            Play.Click(other.point, 0);
            Assert.Same(depot, Select.instance.selectedBuilding);
            Assert.Empty(LongArrows.instance.plotArrows);
            Assert.Equal((other.point, wood), depot.connections.Select(c => (c.toPoint, c.matType)).Single());
            // On the routes overlay its arrow has a delete mark, which takes the route off.
            Overlays.instance.ToggleRoutes();
            Play.Frames(1);
            MatArrow arrow = GroundMarks.instance.overlayMaster.GetComponentInChildren<MatArrow>();
            Assert.True(arrow.delete.activeSelf);
            arrow.Delete();
            Assert.Empty(depot.connections.Concat(other.inConnections));

            // A selected site shows what was delivered of what it needs; bare ground hides the panel.
            Assert.Same(panel, Play.Panel(site));
            Assert.Equal("0/10", panel.mats[(int)wood].amountText.text);
            Assert.False(panel.mats[(int)stone].gameObject.activeSelf);
            Play.Click(new Point(62, 52), 0);
            Play.Frames(1);
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void HaulerUnloadsThenPullsFromAProducer()
        {
            Play.NewGame();
            StorageBuilding depot = Ready<StorageBuilding>(66, 52, Building.Type.mediumStorage);
            StorageBuilding lumberCamp = Ready<StorageBuilding>(70, 52, Building.Type.lumberCamp);
            lumberCamp.storage.AddMats(wood, 10);
            Unit hauler = Haulers(depot)[0];
            hauler.mats.AddMats(stone, 1);

            Assert.True(Play.RunUntil(() => Stored(depot, wood) >= 2));
            Assert.Equal(1, Stored(depot, stone));
            Assert.Equal(10, Stored(depot, wood) + Stored(lumberCamp, wood) + hauler.mats.NumOfMats(wood, stored));
        }

        [Fact]
        public void DepotsPushAndPullLevelledLoadsAlongConnections()
        {
            Play.NewGame();
            StorageBuilding from = Ready<StorageBuilding>(66, 52, Building.Type.mediumStorage);
            StorageBuilding to = Ready<StorageBuilding>(70, 52, Building.Type.largeStorage);
            from.storage.AddMats(wood, 20);
            from.storage.AddMats(stone, 20);
            Placed(from);
            Placed(to);
            Play.Route(from, to, wood);
            Play.Route(from, to, stone);
            // The target takes one more wood.
            Play.Panel(to).mats[(int)wood].ChangeLimit(1 - to.storage.GetLimit(wood));
            // The target knows its incoming routes at once.
            Assert.Equal(2, to.inConnections.Count);
            Unit[] haulers = Haulers(from, to);
            Unit pusher = haulers[0], puller = haulers[1];

            // The load is levelled over the route's mats (a housekeeper carries 2).
            pusher.LookForJob();
            AssertTrip(pusher, from, to, wood, 1);
            AssertTrip(pusher, from, to, stone, 1);
            // The target's last room for wood is already on its way: the puller takes only stone.
            puller.LookForJob();
            AssertTrip(puller, from, to, wood, 0);
            AssertTrip(puller, from, to, stone, 2);

            Assert.True(Play.RunUntil(() => Stored(to, stone) >= 3));
            Assert.Equal(1, Stored(to, wood));
        }

        [Fact]
        public void HaulerTakesACartAndHaulsFullCartLoads()
        {
            Play.NewGame();
            StorageBuilding depot = Ready<StorageBuilding>(66, 52, Building.Type.mediumStorage);
            StorageBuilding cartMaker = Ready<StorageBuilding>(62, 52, Building.Type.cartMaker);
            StorageBuilding mine = Ready<StorageBuilding>(70, 52, Building.Type.mine);
            cartMaker.storage.AddMats(Mats.Type.cart, 1);
            mine.storage.AddMats(stone, 20);
            Placed(mine);
            Unit hauler = Haulers(depot)[0];

            // Rallied to the cart maker, it drives off in the stored cart, which takes its job.
            hauler.RallyTo(cartMaker.point, true);
            Assert.True(Play.RunUntil(() => depot.workers.Any(worker => worker.type == Unit.Type.cart)));
            Assert.Equal(0, Stored(cartMaker, Mats.Type.cart));
            Assert.True(Play.RunUntil(() => Stored(depot, stone) > 0));
            Assert.Equal(10, Stored(depot, stone));
        }

        [Fact]
        public void AHousekeeperSentToWorkAtAnOpenDepotDrivesAFreeCartThere()
        {
            Play.NewGame();
            StorageBuilding depot = (StorageBuilding)Play.Ready(new Point(66, 52), Building.Type.mediumStorage);
            Unit cart = UnitManager.instance.AddUnit(Unit.Type.cart, new Point(68, 54), null);
            Unit keeper = UnitManager.instance.AddUnit(Unit.Type.housekeeper, new Point(64, 54), null);
            Assert.True(Play.RunUntil(() => SimManager.instance.sim.simData.units.ContainsValue(keeper)));

            // Selected by a click, then the command button over the depot.
            Play.Click(keeper.point, 0);
            Play.MouseOver(depot.point);
            Play.Frames(1);
            Assert.StartsWith("Assign job in", CursorInfo.shown);
            Play.Click(depot.point, 1);
            Assert.Same(depot, cart.GetWorkplace());
            Assert.Contains(keeper, cart.crew);
        }

        [Fact]
        public void ShipTransfersAlongAPortsConnection()
        {
            Play.NewGame();
            StorageBuilding port = Ready<StorageBuilding>(54, 50, Building.Type.port);
            StorageBuilding otherPort = Ready<StorageBuilding>(54, 60, Building.Type.port);
            port.storage.AddMats(wood, 8);
            Placed(port);
            Placed(otherPort);
            Play.Route(port, otherPort, wood);
            // The rally tool points the port at land, then at the other port.
            RallyPoint.instance.StartRally(port);
            Play.Click(new Point(57, 50), 0);
            Assert.Equal(new Point(57, 50), port.rallyPoint);
            RallyPoint.instance.StartRally(port);
            Play.Click(otherPort.point, 0);
            Assert.Equal(otherPort.point, port.rallyPoint);
            // A crewed raft works at the port.
            Unit raft = UnitManager.instance.AddUnit(Unit.Type.raft, port.MovePoint(UnitBlueprint.MovementType.water), null);
            Unit skipper = UnitManager.instance.AddUnit(Unit.Type.housekeeper, port.point, null);
            skipper.actions.Add(new ActionDrive(skipper, raft));
            raft.SetWorkplace(port);

            // A unit rallied through the port boards, and the ship takes the route's wood over.
            UnitManager.instance.AddUnit(Unit.Type.housekeeper, port.point, null).RallyTo(port.point, true);
            Assert.True(Play.RunUntil(() => Stored(otherPort, wood) > 0));
            Assert.Equal(8, Stored(otherPort, wood));
            Assert.Equal(0, Stored(port, wood));
        }

        [Fact]
        public void ContainerRules()
        {
            Play.NewGame();
            StorageBuilding camp = Ready<StorageBuilding>(66, 52, Building.Type.smallCamp);
            MatContainer stock = camp.storage;
            MatContainer carried = new MatContainer(2);
            Placed(camp);
            MatItemMenu woodRow = Play.Panel(camp).mats[(int)wood];

            // Limits and capacity bound the room for a mat; a disabled mat has none.
            woodRow.ChangeLimit(-50);
            stock.AddMats(wood, 8);
            Assert.Equal(2, stock.NumOfMats(wood, free));
            stock.AddMats(stone, 51);
            Assert.Equal(1, stock.NumOfMats(wood, free));
            stock.AddMats(clay, 5);
            Assert.True(stock.FullCapacity());
            Assert.Equal(0, stock.NumOfMats(water, free));

            // Remove gives what was there; the capacity as amount takes all of a mat.
            Assert.Equal(5, stock.RemoveMats(clay, 9));
            Assert.Equal(0, stock.RemoveMats(clay, 1));
            Assert.Equal(51, stock.RemoveMats(stone, stock.capacity));

            // Transfer is bounded by the source's stock and the target's room.
            Assert.Equal(2, MatContainer.TransferMats(stock, carried, wood, 5));
            Assert.Equal(0, MatContainer.TransferMats(stock, carried, wood, 1));
            Assert.Equal(0, MatContainer.TransferMats(stock, carried, water, 1));
            woodRow.ToggleAllowed();
            Assert.Equal(0, MatContainer.TransferMats(carried, stock, wood, 2));
            woodRow.ToggleAllowed();
            Assert.Equal(2, MatContainer.TransferMats(carried, stock, wood, 2));
            Assert.Equal(8, stock.NumOfMats(wood, stored));
        }

        /// <summary>The queued trip: fetch from one building, deliver to another.</summary>
        static void AssertTrip(Unit unit, Building from, Building to, Mats.Type mat, int amount)
        {
            Assert.Equal(2, unit.actions.Count);
            ActionDeliverMats fetch = (ActionDeliverMats)unit.actions[0];
            ActionDeliverMats deliver = (ActionDeliverMats)unit.actions[1];
            Assert.Equal((ActionDeliverMats.DeliverDirection.fromBuilding, from, amount), (fetch.deliverDirection, fetch.building, fetch.amounts[(int)mat]));
            Assert.Equal((ActionDeliverMats.DeliverDirection.toBuilding, to, amount), (deliver.deliverDirection, deliver.building, deliver.amounts[(int)mat]));
        }

        [Fact]
        public void HaulerChoosesItsTask()
        {
            Play.NewGame();
            StorageBuilding depot = Ready<StorageBuilding>(66, 52, Building.Type.mediumStorage);
            StorageBuilding fitting = Ready<StorageBuilding>(70, 52, Building.Type.fittingStation);
            StorageBuilding mine = Ready<StorageBuilding>(66, 56, Building.Type.mine);
            StorageBuilding camp = Ready<StorageBuilding>(63, 52, Building.Type.smallCamp);
            StorageBuilding otherDepot = Ready<StorageBuilding>(66, 46, Building.Type.largeStorage);
            Placed(otherDepot);
            // The panels' settings the trips below rest on: the camp takes no wood, the other
            // depot 40 water at most, the depot forbids rags and clay.
            Play.Panel(camp).mats[(int)wood].ToggleAllowed();
            Play.Panel(otherDepot).mats[(int)water].ChangeLimit(40 - otherDepot.storage.GetLimit(water));
            StorageMenu panel = Play.Panel(depot);
            panel.mats[(int)rags].ToggleAllowed();
            panel.mats[(int)clay].ToggleAllowed();
            Unit hauler = Haulers(depot)[0];

            // Nothing to move: nothing queued.
            hauler.LookForJob();
            Assert.Empty(hauler.actions);

            // Push to a consumer: the fitting station uses wood (the camp takes none).
            depot.storage.AddMats(wood, 10);
            hauler.LookForJob();
            AssertTrip(hauler, depot, fitting, wood, 2);
            hauler.ClearActions();
            depot.storage.RemoveMats(wood, 10);

            // Pull from a producer: the mine makes stone.
            mine.storage.AddMats(stone, 10);
            hauler.LookForJob();
            AssertTrip(hauler, mine, depot, stone, 2);
            hauler.ClearActions();
            mine.storage.RemoveMats(stone, 10);

            // Balance with a plain storage: half the difference, cut to what the hauler carries.
            // A full depot is left alone: depots trade only along connections.
            camp.storage.AddMats(water, 20);
            otherDepot.storage.AddMats(water, 40);
            hauler.LookForJob();
            AssertTrip(hauler, camp, depot, water, 2);
            hauler.ClearActions();
            camp.storage.RemoveMats(water, 20);

            // A disabled mat is emptied out, to the nearest storage with room.
            depot.storage.AddMats(rags, 5);
            hauler.LookForJob();
            AssertTrip(hauler, depot, camp, rags, 2);
            hauler.ClearActions();

            // Unloading comes first: into its own storage, else into one in reach with room.
            hauler.mats.AddMats(clay, 1);
            hauler.LookForJob();
            ActionDeliverMats unload = (ActionDeliverMats)hauler.actions.Single();
            Assert.Equal((camp, 1), (unload.building, unload.amounts[(int)clay]));
        }
    }
}
