using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Houses and their people, from a new game: the refugee camp at (60,58) with its tents, grass
    /// east of it, the town's houses at x 66..72, y 60..66.
    /// </summary>
    public class HouseTests
    {
        static readonly Point house = new Point(66, 60);

        public HouseTests()
        {
            Input.SetMouseButton(1, false);
            Input.SetKey(KeyCode.Tab, false);
        }

        static Unit New(Sim sim, Unit.Type type, Point at)
        {
            Unit unit = UnitManager.instance.AddUnit(type, at, null);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(unit.ID)));
            return unit;
        }

        /// <summary>Between two steps (the game paused), so the sim's lists hold still.</summary>
        static void Between(System.Action action)
        {
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.pause);
            Assert.True(Play.RunUntil(() => !SimManager.instance.SimIsRunning()));
            action();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
        }

        /// <summary>Every house of the town.</summary>
        static IEnumerable<Point> Town()
        {
            for (int x = 66; x <= 72; x++)
                for (int y = 60; y <= 66; y++)
                    if (Grid.instance.GetBiome(new Point(x, y)).type == Biome.BiomeType.city)
                        yield return new Point(x, y);
        }

        /// <summary>
        /// Houses liberated as ActionLiberate leaves them, with water and food as given.
        /// </summary>
        static List<House> Liberated(Sim sim, IEnumerable<Point> points, int water = 0, int food = 0)
        {
            List<House> houses = new List<House>();
            Between(() =>
            {
                foreach (Point p in points)
                {
                    if (!sim.simData.houses.TryGetValue(p, out House h))
                    {
                        h = new House(p);
                        sim.simData.houses.Add(p, h);
                    }
                    h.liberation = 100f;
                    h.water = water;
                    h.food = food;
                    houses.Add(h);
                }
            });
            return houses;
        }

        static int Stored(StorageBuilding building, Mats.Type type)
        {
            return building.storage.NumOfMats(type, MatContainer.MatAmountParam.stored);
        }

        [Fact]
        public void RepairHouseLiberatesItAHousekeeperIsBornAndTheUnitGoesOn()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            Assert.True(Play.RunUntil(() => Tech.TechUnlocked(Tech.TechType.liberateHouse)));
            Unit liberator = sim.simData.units.Values.First(u => u.GetWorkplace() == null);
            int born = sim.simData.unitsBorn;

            // The ruined house stands in the view; a bug sits in it.
            Assert.NotNull(Ground.instance.environs.GetHouse(house));
            Between(() => sim.horde.AddBugs(house, 0, 1f));

            Play.Choose(house, new[] { liberator }, "Repair house");
            Assert.True(liberator.ActionTypeScheduled(Action.Type.liberate));
            // It fights what is there first.
            Assert.True(Play.RunUntil(() => liberator.CurrentActionType() == Action.Type.fightMelee, 600));
            Assert.Equal(0f, BuildingManager.instance.Liberation(house));
            Assert.True(Play.RunUntil(() => BuildingManager.instance.Liberation(house) >= 100f, 4000));

            House record = BuildingManager.instance.GetHouse(house);
            Assert.Equal(100f, record.liberation);
            Unit keeper = sim.simData.units.Values.Concat(sim.unitsToAdd).FirstOrDefault(u => u.ID == record.inhabitants[0]);
            Assert.Equal(Unit.Type.housekeeper, keeper.type);
            Assert.Equal(born + 1, sim.simData.unitsBorn);
            // Without a workplace it takes on the next house within 5.
            ActionLiberate next = liberator.actions.OfType<ActionLiberate>().FirstOrDefault();
            Assert.NotNull(next);
            Assert.NotEqual(house, next.destination);
            Assert.True(Point.Distance(house, next.destination) <= 5);
        }

        [Fact]
        public void ALiberatedHouseGetsAHousekeeperWhoTakesAJobAndEquipsAndTwoRecruits()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            StorageBuilding market = (StorageBuilding)Play.Ready(new Point(64, 60), Building.Type.marketplace);
            StorageBuilding station = (StorageBuilding)Play.Ready(new Point(63, 63), Building.Type.fittingStation);
            // More jobs than the camp's refugees, who take them as they are found.
            Play.Ready(new Point(65, 57), Building.Type.lumberyard);
            Play.Ready(new Point(62, 65), Building.Type.garage);
            int born = sim.simData.unitsBorn;
            int need = House.ResourceNeed();
            Play.Rally(market, station.point);
            Between(() => station.storage.AddMats(Mats.Type.backpack, 1));
            House record = Liberated(sim, new[] { house }, need, need)[0];

            // The houses cleanup gives each empty slot its chance.
            Assert.True(Play.RunUntil(() => record.inhabitants.All(i => i != -1) && sim.unitsToAdd.Count == 0, 400));
            Unit[] people = record.inhabitants.Select(i => sim.simData.units[i]).ToArray();
            Assert.Equal(new[] { Unit.Type.housekeeper, Unit.Type.recruit, Unit.Type.recruit }, people.Select(u => u.type));
            Assert.Equal(born + 3, sim.simData.unitsBorn);
            Assert.Equal(0, record.water);
            Assert.Equal(0, record.food);
            // The housekeeper takes a vacant job and equips at the marketplace's rally building.
            Assert.NotNull(people[0].GetWorkplace());
            Assert.True(Play.RunUntil(() => people[0].HasEquipment(Mats.Type.backpack)));
        }

        [Fact]
        public void MarketplaceWorkersSupplyHousesAndFetchFromSuppliers()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            StorageBuilding market = (StorageBuilding)Play.Ready(new Point(64, 60), Building.Type.marketplace);
            Unit worker = New(sim, Unit.Type.housekeeper, new Point(64, 59));
            List<House> houses = Liberated(sim, Town());
            StorageMenu panel = Play.Panel(market);
            Between(() =>
            {
                worker.SetWorkplace(market);
                // Stock at its limits: nothing to fetch; no rags wanted.
                market.storage.AddMats(Mats.Type.water, 10);
                market.storage.AddMats(Mats.Type.food, 10);
                panel.mats[(int)Mats.Type.rags].ToggleAllowed();
            });

            // Water makes a recruit, food then a second one.
            Assert.True(Play.RunUntil(() => houses.Any(h => h.inhabitants[2] != -1), 3000));
            Assert.True(Stored(market, Mats.Type.water) < 10 && Stored(market, Mats.Type.food) < 10);

            // With the stock run down below its limit, the worker fetches from a store.
            StorageBuilding store = (StorageBuilding)Play.Ready(new Point(62, 62), Building.Type.mediumStorage);
            Between(() =>
            {
                panel.mats[(int)Mats.Type.food].ToggleAllowed();
                market.storage.RemoveMats(Mats.Type.water, 10);
                store.storage.AddMats(Mats.Type.water, 10);
            });
            Assert.True(Play.RunUntil(() => Stored(store, Mats.Type.water) < 10 && Stored(market, Mats.Type.water) > 0, 2000));
        }

        [Fact]
        public void ACollectorCarriesAHousesRagsToItsWorkplace()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            StorageBuilding market = (StorageBuilding)Play.Ready(new Point(64, 60), Building.Type.marketplace);
            Unit collector = New(sim, Unit.Type.housekeeper, new Point(64, 59));
            Unit second = New(sim, Unit.Type.housekeeper, new Point(64, 61));
            Liberated(sim, Town());
            StorageMenu panel = Play.Panel(market);
            Between(() =>
            {
                collector.SetWorkplace(market);
                panel.mats[(int)Mats.Type.water].ToggleAllowed();
                panel.mats[(int)Mats.Type.food].ToggleAllowed();
            });

            Assert.True(Play.RunUntil(() => collector.CurrentActionType() == Action.Type.collectRag && BuildingManager.instance.GetHouse(collector.point) != null, 600));
            House record = BuildingManager.instance.GetHouse(collector.point);
            Assert.True(Play.RunUntil(() => record.ragProduction > 0f));
            // One collector a house: the house is not offered again, and a second order there
            // no longer holds.
            Between(() =>
            {
                Assert.NotEqual(record, sim.areas.FindHouseWithRag(market, market.GetBlueprint().serviceReach, second));
                Assert.False(new ActionCollectRag(second, record).IsStillValid());
            });
            Assert.True(Play.RunUntil(() => Stored(market, Mats.Type.rags) > 0, 2000));
        }

        [Fact]
        public void RefugeesLiveInTentsOfTheCamp()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            Building[] tents = BuildingManager.instance.AllBuildingsOfType(Building.Type.refugeeTent);
            Unit[] refugees = sim.simData.units.Values.Where(u => u.isRefugee).ToArray();
            Assert.Equal(tents.Length, refugees.Length);
            Assert.All(refugees, r => Assert.Contains(tents, t => t.point == r.house));

            // A tent beyond the camp's reach, and one in reach that nobody lives in, come down.
            Building far = Play.Ready(new Point(60, 50), Building.Type.refugeeTent);
            Building empty = Play.Ready(new Point(62, 54), Building.Type.refugeeTent);
            // A refugee whose tent is gone is let go.
            Unit homeless = refugees[0];
            Between(() => BuildingManager.instance.Demolish(homeless.house));
            Assert.True(Play.RunUntil(() => !sim.simData.units.ContainsKey(homeless.ID), 600));
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(far.point) == null && BuildingManager.instance.GetBuilding(empty.point) == null, 400));
            // The others keep their tents.
            Assert.All(refugees.Skip(1), r => Assert.True(sim.simData.units.ContainsKey(r.ID) && BuildingManager.instance.GetBuilding(r.house) != null));
        }

        [Fact]
        public void HiringCostsTheHouseNeedInEnabledStock()
        {
            Sim sim = Play.NewGame();
            StorageBuilding office = (StorageBuilding)Play.Ready(new Point(64, 60), Building.Type.mediumStorage);
            Assert.Equal(House.ResourceNeed() * UnitManager.baseHirePrice, UnitManager.instance.HireCost());
            Between(() =>
            {
                office.storage.AddMats(Mats.Type.water, 30);
                office.storage.AddMats(Mats.Type.food, 20);
            });
            // A need of 5 prices a worker at 50: 30 water and 20 food pay it, water alone does not.
            Assert.True(UnitManager.instance.HireReady(office));
            Play.Panel(office).mats[(int)Mats.Type.food].ToggleAllowed();
            Assert.False(UnitManager.instance.HireReady(office));
        }

        [Fact]
        public void BirthRules()
        {
            Sim sim = Play.NewGame();
            // A small city needs the least: 5.
            Assert.Equal(5, House.ResourceNeed());
            House record = Liberated(sim, new[] { house }, 4, 5)[0];
            Between(() =>
            {
                // Below 100 nobody is born.
                record.liberation = 99f;
                Assert.False(record.Birth(0));
                record.liberation = 100f;
                Assert.True(record.Birth(0));
                // A slot already taken.
                Assert.False(record.Birth(0));
                // Water short for a recruit; food does not stand in while slot 1 is empty.
                Assert.False(record.Birth(1));
                Assert.False(record.Birth(2));
                Assert.Equal(5, record.food);
            });
        }
    }
}
