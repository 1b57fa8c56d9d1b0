using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CityHallTests
    {
        // Beside the start's city block, with trees, forest, clay, a hill and waste in reach.
        static readonly Point HallPoint = new Point(62, 66);

        static Unit Worker(Building workplace, Point at)
        {
            Unit unit = UnitManager.instance.AddUnit(Unit.Type.housekeeper, at, at);
            unit.SetWorkplace(workplace);
            return unit;
        }

        static string Name(Building.Type type)
        {
            return BuildingManager.instance.blueprints[(int)type].TranslatedNameSingular();
        }

        static Building Standing(Point point)
        {
            return BuildingManager.instance.GetBuilding(point);
        }

        [Fact]
        public void MayorHandsOutABackpackFoundsAndHelpsConstructAlongThePlan()
        {
            Play.NewGame();
            CityHallBuilding hall = (CityHallBuilding)Play.Ready(HallPoint, Building.Type.cityHall);
            Unit mayor = Worker(hall, HallPoint);
            StorageBuilding fittingStation = (StorageBuilding)Play.Ready(new Point(64, 63), Building.Type.fittingStation);
            fittingStation.storage.AddMats(Mats.Type.backpack, 1);

            // The first decision equips a worker of the hall with the backpack and founds the
            // plan's first building; the next ones found the buildings after it.
            Assert.True(Play.RunUntil(() => mayor.HasEquipment(Mats.Type.backpack)));
            Assert.True(Play.RunUntil(() => hall.decision == 2));
            Assert.Equal("Mayor is going to found " + Name(hall.decisionBuilding), hall.Decision());
            Building lumberCamp = null;
            Assert.True(Play.RunUntil(() => (lumberCamp = BuildingManager.instance.FindBuildingInRange(HallPoint, 10, Building.Type.lumberCamp)) != null));
            Assert.NotNull(BuildingManager.instance.FindBuildingInRange(HallPoint, 10, Building.Type.smallCamp));

            // The founded site finds its own workers and opens; the mayor helps construct the plan.
            Assert.True(Play.RunUntil(() => lumberCamp.workers.Count > 0));
            Assert.True(Play.RunUntil(() => lumberCamp.status == Building.Status.open));
            Assert.True(Play.RunUntil(() => hall.decision == 1));
            Assert.True(mayor.ActionTypeScheduled(Action.Type.construct));
            Assert.Equal("Mayor is helping with construction of " + Name(hall.decisionBuilding), hall.Decision());
        }

        [Fact]
        public void AFarmFoundedAtTheMapsEdgeLaysItsFieldsOnTheMap()
        {
            Play.NewGame();
            // The mayor's order for a farm on the western edge: the cells west of it lie off the map.
            Point at = new Point(0, 51);
            Unit mayor = UnitManager.instance.AddUnit(Unit.Type.housekeeper, at, at);
            mayor.actions.Add(new ActionFoundBuilding(mayor, at, Building.Type.farm));
            Assert.True(Play.RunUntil(() => Standing(new Point(1, 51)) != null));
            Assert.Equal(Building.Type.farm, Standing(at).type);
            Assert.Equal(Building.Type.field, Standing(new Point(1, 51)).type);
        }

        [Fact]
        public void MayorBranchesNoMayorNothingReachableAndNoIdleWorker()
        {
            Play.NewGame();
            CityHallBuilding noMayor = (CityHallBuilding)Play.Ready(HallPoint, Building.Type.cityHall);
            // Read before the hall's first worker search, which takes a refugee from the camp.
            Assert.True(Play.RunUntil(() => noMayor.decision == 0, 5));
            Assert.Equal("No mayor!", noMayor.Decision());
            // Inside the hill: its mayor can walk to nothing from it.
            CityHallBuilding enclosed = (CityHallBuilding)Play.Ready(new Point(66, 76), Building.Type.cityHall);
            Unit enclosedMayor = Worker(enclosed, new Point(63, 76));
            // Across the river by the west city block: no idle worker can walk there.
            Point westPoint = new Point(38, 63);
            CityHallBuilding west = (CityHallBuilding)Play.Ready(westPoint, Building.Type.cityHall);
            Unit westMayor = Worker(west, westPoint);

            Assert.True(Play.RunUntil(() => west.decision == 6 && enclosed.decision == 6));
            Assert.Equal("Not enough workers!", enclosed.Decision());
            Assert.Empty(enclosedMayor.actions);
            Assert.Null(BuildingManager.instance.FindBuildingInRange(enclosed.point, 10, Building.Type.smallCamp));

            // The west mayor repairs a ruined house of the block instead.
            Assert.True(westMayor.ActionTypeScheduled(Action.Type.liberate));
            Assert.True(Play.RunUntil(() => west.decision == 3));
            Assert.Equal("Mayor is repairing a house.", west.Decision());
        }

        [Fact]
        public void CityPlansShowTicksAndALineChoosesTheHallsPlan()
        {
            Play.NewGame();
            CityHallBuilding hall = (CityHallBuilding)Play.Ready(HallPoint, Building.Type.cityHall);
            CityPlan village = CityPlans.instance.plans[0];
            CityPlan depot = CityPlans.instance.plans[2];

            // A line clicked with no hall selected does nothing; selecting the hall marks its plan.
            depot.planLine.Click();
            Assert.Equal(0, hall.planIndex);
            Assert.False(depot.planLine.selectedImg.activeSelf);
            Play.Click(HallPoint, 0);
            Assert.Same(hall, Select.instance.selectedBuilding);
            Assert.True(village.planLine.selectedImg.activeSelf);

            Worker(hall, HallPoint);
            Point campPoint = new Point(63, 65);
            Play.Ready(campPoint, Building.Type.smallCamp);

            // Over the village plan's line: a row an entry, the standing small camp ticked.
            village.planLine.ShowPopup(true);
            Transform popup = village.planLine.popup;
            Assert.Equal(village.planOrder.Length + 1, popup.childCount);
            Assert.True(popup.GetChild(1).GetChild(6).gameObject.activeSelf);
            Assert.False(popup.GetChild(2).GetChild(6).gameObject.activeSelf);

            // Choosing the depot plan: the hall follows it and its line is highlighted.
            depot.planLine.Click();
            Assert.Equal(2, hall.planIndex);
            Assert.True(depot.planLine.selectedImg.activeSelf);
            Assert.False(village.planLine.selectedImg.activeSelf);

            // Its next entry after the small camp is the medium storage, founded on the camp.
            Assert.True(Play.RunUntil(() => Standing(campPoint) != null && Standing(campPoint).type == Building.Type.mediumStorage));
        }

        [Fact]
        public void MayorGivesStorageWorkersVehiclesAndReportsThePlanFinished()
        {
            Play.NewGame();
            CityHallBuilding hall = (CityHallBuilding)Play.Ready(HallPoint, Building.Type.cityHall);
            Play.Click(HallPoint, 0);
            Worker(hall, HallPoint);
            CityPlans.instance.plans[2].planLine.Click();

            // Every entry of the depot plan stands open, with its workers; the medium storage's
            // worker is a long walk away.
            Unit mediumWorker = Worker(Play.Ready(new Point(64, 63), Building.Type.mediumStorage), new Point(80, 56));
            Unit largeWorker = Worker(Play.Ready(new Point(60, 64), Building.Type.largeStorage), HallPoint);
            StorageBuilding cartMaker = (StorageBuilding)Play.Ready(new Point(60, 68), Building.Type.cartMaker);
            Worker(cartMaker, HallPoint);
            cartMaker.storage.AddMats(Mats.Type.cart, 1);
            StorageBuilding garage = (StorageBuilding)Play.Ready(new Point(64, 69), Building.Type.garage);
            Worker(garage, HallPoint);
            garage.storage.AddMats(Mats.Type.truck, 1);

            Assert.True(Play.RunUntil(() => hall.decision == 7));
            Assert.Equal("Finished!", hall.Decision());
            Assert.True(mediumWorker.ActionTypeScheduled(Action.Type.pickupVehicle));
            Assert.True(largeWorker.ActionTypeScheduled(Action.Type.pickupVehicle));

            // The passes while it walks there queue no second pickup; it drives off in the cart.
            int most = 0;
            Assert.True(Play.RunUntil(() =>
            {
                if (!SimManager.instance.SimIsRunning())
                    most = System.Math.Max(most, mediumWorker.actions.FindAll(a => a.type == Action.Type.pickupVehicle).Count);
                return mediumWorker.inVehicle != null;
            }));
            Assert.Equal(Unit.Type.cart, mediumWorker.inVehicle.type);
            Assert.Equal(1, most);
        }
    }
}
