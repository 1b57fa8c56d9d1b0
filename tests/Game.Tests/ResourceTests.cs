/*
 * Each test starts a fresh game with Play.NewGame, places a finished building with Play.Ready,
 * gives it one of the idle starting units through Staff, and then runs frames with Play.RunUntil
 * until the sim shows the expected outcome. Assertions read building storage through NumOfMats,
 * the worker's current action, and the terrain diffs the sim records when trees are cut or used
 * up. No test shares state with another, but each depends on the new game's layout, such as trees
 * near the camp points and ruins within reach of the office. Slow processes such as growth, scans
 * and construction get frame limits of 3000 or 4000 instead of RunUntil's default 2000.
 */
using System.Linq;
using Brinetor;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Collectors, factories, farms, the radar and the construction office, from a new game with
    /// their buildings placed and staffed through the game's own calls.
    /// </summary>
    public class ResourceTests
    {
        // One of the starting housekeepers takes the job.
        static Unit Staff(Sim sim, Building building)
        {
            // The unit is the first one without a workplace, in the units dictionary's enumeration
            // order. First throws if every unit is already employed, so a test that staffs two
            // buildings needs the new game to start with at least two idle units.
            Unit unit = sim.simData.units.Values.First(u => u.GetWorkplace() == null);
            // Setting the workplace is the only step the test takes here; the worker's trips and
            // work all come from the sim on later frames.
            unit.SetWorkplace(building);
            return unit;
        }

        [Fact]
        public void LumberCampWorkersCutTheNearestTreeAndDeliverFullLoads()
        {
            Sim sim = Play.NewGame();
            StorageBuilding camp = (StorageBuilding)Play.Ready(new Point(60, 68), Building.Type.lumberCamp);
            Staff(sim, camp);

            // A tree gives 5 units, a housekeeper carries 2: the third load finishes the tree, which
            // turns arid, and is topped up from the next tree.
            Assert.True(Play.RunUntil(() => camp.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored) == 6));
            // Exactly one arid diff: only the first tree was used up.
            Assert.Single(sim.simData.diffs.Values, diff => diff.type == Biome.BiomeType.arid);
            // Loads of 2 bring the camp to 2, then 4, then 6. The third load takes the first
            // tree's last unit and one unit from the next tree, which is left with 4 of its 5 and
            // recorded with step 4.
            Assert.Single(sim.simData.diffs.Values, diff => diff.type == Biome.BiomeType.tree && diff.step == 4);
        }

        [Fact]
        public void WellWorkerDrawsWaterInPlaceAndExportsWhenFull()
        {
            Sim sim = Play.NewGame();
            StorageBuilding well = (StorageBuilding)Play.Ready(new Point(54, 58), Building.Type.well);
            // The camp placed nearby gives the full well somewhere to send its water.
            StorageBuilding camp = (StorageBuilding)Play.Ready(new Point(56, 60), Building.Type.smallCamp);
            Unit worker = Staff(sim, well);

            Assert.True(Play.RunUntil(() => well.storage.FullCapacity()));
            // The worker is on the well's own tile once storage is full, so the water was drawn in
            // place and not fetched from elsewhere.
            Assert.Equal(well.point, worker.point);
            Assert.True(Play.RunUntil(() => camp.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0));
            // No diffs at all: drawing water changes no tile, unlike cutting trees.
            Assert.Empty(sim.simData.diffs);
        }

        [Fact]
        public void FactoryWithItsInputsProducesWhileItsWorkerWorks()
        {
            Sim sim = Play.NewGame();
            FactoryBuilding range = (FactoryBuilding)Play.Ready(new Point(62, 56), Building.Type.firingRange);
            // Two wood and one rags are the inputs whose use the later asserts check.
            range.storage.AddMats(Mats.Type.wood, 2);
            range.storage.AddMats(Mats.Type.rags, 1);
            Unit worker = Staff(sim, range);

            Assert.True(Play.RunUntil(() => range.production > 0));
            Assert.Equal(Action.Type.work, worker.CurrentActionType());
            // Wood is already at 0 while production has only just started, so the inputs are taken
            // when production begins and not when it ends.
            Assert.Equal(0, range.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
            // The run ends with two quivers and one bow, and the rags are used up as well.
            Assert.True(Play.RunUntil(() => range.storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 2));
            Assert.Equal(1, range.storage.NumOfMats(Mats.Type.bow, MatContainer.MatAmountParam.stored));
            Assert.Equal(0, range.storage.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.stored));
        }

        [Fact]
        public void FarmerWatersAFieldAndHarvestsItIntoTheFarm()
        {
            Sim sim = Play.NewGame();
            FarmBuilding farm = (FarmBuilding)Play.Ready(new Point(62, 52), Building.Type.farm);
            // The field is added with AddBuilding alone and not through Ready, so it starts
            // unbuilt and the farmer must construct it first; the open status is checked once it
            // grows.
            FieldBuilding field = (FieldBuilding)BuildingManager.instance.AddBuilding(new Point(63, 52), Building.Type.field);
            // A single water is enough for exactly one watering.
            farm.storage.AddMats(Mats.Type.water, 1);
            Staff(sim, farm);

            // The farmer builds the field, waters it with the farm's water, lets it grow and
            // brings the harvest in; the field then waits for water again.
            Assert.True(Play.RunUntil(() => field.growth > 0f));
            Assert.Equal(Building.Status.open, field.status);
            Assert.Equal(0, farm.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored));
            // Growth takes longer than the default limit, so this waits up to 3000 frames for the
            // harvest.
            Assert.True(Play.RunUntil(() => farm.storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.stored) == 1, 3000));
            // After the harvest, growth is back at minus the watering time.
            // AFieldWithoutWaterDoesNotGrow shows this is the value a field keeps while it waits
            // for water.
            Assert.Equal(-ActionWaterField.wateringTime, field.growth);
        }

        [Fact]
        public void RadarWorkersWorkUntilTheScanIsDone()
        {
            Sim sim = Play.NewGame();
            RadarBuilding radar = (RadarBuilding)Play.Ready(new Point(62, 56), Building.Type.radar);
            Unit worker = Staff(sim, radar);

            // This first waits for a scan to be under way, with the worker doing the work action.
            Assert.True(Play.RunUntil(() => worker.CurrentActionType() == Action.Type.work && radar.progress < radar.GetBlueprint().productionTime));
            // Progress returning to 0 marks the end of the scan; this can take up to 4000 frames.
            Assert.True(Play.RunUntil(() => radar.progress == 0f, 4000));
            // Once the scan is done, the worker stops working.
            Assert.True(Play.RunUntil(() => worker.CurrentActionType() != Action.Type.work));
        }

        [Fact]
        public void ConstructionOfficeWorkersBuildSitesAndRepairHouses()
        {
            Sim sim = Play.NewGame();
            // A small camp serves as the construction office.
            StorageBuilding office = (StorageBuilding)Play.Ready(new Point(62, 68), Building.Type.smallCamp);
            // The site is only added, so it stays under construction until the office's worker
            // builds it.
            Building site = BuildingManager.instance.AddBuilding(new Point(60, 68), Building.Type.lumberCamp);
            // No house has any liberation before staffing, so the later check can only be met by
            // the office's work.
            Assert.DoesNotContain(sim.simData.houses.Values, house => house.liberation > 0f);
            Staff(sim, office);

            // The site's wood is cut from the trees nearby, and the city's ruins are in reach.

            Assert.True(Play.RunUntil(() => site.status == Building.Status.open, 4000));
            // A tree or arid diff shows that the site's wood was cut nearby.
            Assert.Contains(sim.simData.diffs.Values, diff => diff.type == Biome.BiomeType.tree || diff.type == Biome.BiomeType.arid);
            Assert.True(Play.RunUntil(() => sim.simData.houses.Values.Any(house => house.liberation > 0f), 4000));
        }

        [Fact]
        public void AFullCollectorStopsGathering()
        {
            Sim sim = Play.NewGame();
            StorageBuilding camp = (StorageBuilding)Play.Ready(new Point(60, 68), Building.Type.lumberCamp);
            // The camp is filled to its full capacity before the worker arrives.
            camp.storage.AddMats(Mats.Type.wood, camp.storage.capacity);
            Unit worker = Staff(sim, camp);

            // With no room left the worker waits at the camp and no tree is touched.
            Assert.True(Play.RunUntil(() => worker.point == camp.point && worker.actions.Count == 0));
            // A hundred more frames show that the idle state lasts and is not just a pause between
            // trips.
            Play.Frames(100);
            Assert.Empty(sim.simData.diffs);
            // The worker holds no gather action at all, whether queued or running.
            Assert.DoesNotContain(worker.actions, action => action.type == Action.Type.gatherResource);
        }

        [Fact]
        public void AFactoryShortOfAnInputHasItsWorkerFetchIt()
        {
            Sim sim = Play.NewGame();
            // Wood is cut from the trees nearby.
            FactoryBuilding range = (FactoryBuilding)Play.Ready(new Point(60, 68), Building.Type.firingRange);
            // Only rags are given, which leaves wood as the sole missing input.
            range.storage.AddMats(Mats.Type.rags, 1);
            Unit cutter = Staff(sim, range);
            // Anything else is hauled from a storage.
            FactoryBuilding plant = (FactoryBuilding)Play.Ready(new Point(62, 56), Building.Type.wastePlant);
            StorageBuilding camp = (StorageBuilding)Play.Ready(new Point(65, 56), Building.Type.smallCamp);
            // Four waste in the camp are what the plant's worker has to haul in.
            camp.storage.AddMats(Mats.Type.waste, 4);
            Staff(sim, plant);

            // MissingMats lists only the inputs that are absent, one for each factory here.
            Assert.Equal(new[] { Mats.Type.wood }, range.MissingMats());
            Assert.Equal(new[] { Mats.Type.waste }, plant.MissingMats());
            // The range's worker cuts wood himself, with the free gather action, instead of
            // hauling it.
            Assert.True(Play.RunUntil(() => cutter.CurrentActionType() == Action.Type.gatherResourceFree));
            Assert.True(Play.RunUntil(() => range.storage.NumOfMats(Mats.Type.bow, MatContainer.MatAmountParam.stored) == 1
                && plant.storage.NumOfMats(Mats.Type.rifle, MatContainer.MatAmountParam.stored) == 1, 3000));
            // A tree diff proves that the bow's wood came from a tree; the camp's waste is emptied
            // by the plant.
            Assert.Contains(sim.simData.diffs.Values, diff => diff.type == Biome.BiomeType.tree);
            Assert.Equal(0, camp.storage.NumOfMats(Mats.Type.waste, MatContainer.MatAmountParam.stored));
        }

        [Fact]
        public void AFieldWithoutWaterDoesNotGrow()
        {
            Sim sim = Play.NewGame();
            FarmBuilding farm = (FarmBuilding)Play.Ready(new Point(62, 52), Building.Type.farm);
            // Unlike the farmer test, the field is finished through Ready, so only watering stands
            // between it and growth.
            FieldBuilding field = (FieldBuilding)Play.Ready(new Point(63, 52), Building.Type.field);
            Unit farmer = Staff(sim, farm);

            // The farm has no water: the field is not watered and does not grow.
            Assert.True(Play.RunUntil(() => farmer.point == farm.point && farmer.actions.Count == 0));
            // A hundred more frames show that nothing changes while the farm has no water.
            Play.Frames(100);
            Assert.Equal(-ActionWaterField.wateringTime, field.growth);
            // A farmerID of -1 shows that no farmer has claimed the field.
            Assert.Equal(-1, field.farmerID);

            farm.storage.AddMats(Mats.Type.water, 1);
            // Adding one water is enough to get the field watered and growing.
            Assert.True(Play.RunUntil(() => field.growth >= 0f));
        }
    }
}
