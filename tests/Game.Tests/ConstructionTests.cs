/*
 * Drives the construction tool end to end in a fresh game. Each test starts a game with
 * Play.NewGame, or with GameScene.Build for the demo, and chooses a type by clicking its menu
 * item. It then moves the simulated mouse and presses buttons frame by frame, and waits with
 * Play.RunUntil for the sim to apply its queued adds and demolitions. The helpers all work on the
 * one shared Construction.instance, so a type or cheat set by one step is still in force for the
 * later steps of the same test. Map checks usually follow a RunUntil rather than the click itself,
 * because the sim takes in buildings through queues.
 */
using System.Linq;
using Brinetor;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The construction menu, placing and building, lines, the eyedropper and demolition, driven
    /// through the menu's methods, the mouse over the map and frames. The new game's refugee camp
    /// stands at (60,58), its tents around it; water runs along x 52-53, houses stand at x 66-72,
    /// y 60-66, clay at (69,70).
    /// </summary>
    public class ConstructionTests
    {
        /// <summary>
        /// Every helper and test reads and writes the tool's state through this single instance.
        /// </summary>
        static Construction Tool { get { return Construction.instance; } }

        static ConstructItem Item(Building.Type type)
        {
            // Finds the menu panel to search from the blueprint's construction category, so an
            // item is looked up where the menu actually files it.
            Construction.ConstructionCategory category = BuildingManager.instance.blueprints[(int)type].constructionCategory;
            // The true argument includes inactive children, so an item that a filter has hidden is
            // still found. First throws if the category has no item of that type.
            return Tool.subCategories[(int)category].GetComponentsInChildren<ConstructItem>(true).First(item => item.buildingType == type);
        }

        static void Press(int button, bool pressed)
        {
            // The one-frame wait lets the tool's update see the new button state, so a full click
            // costs two frames: one down, one up.
            Input.SetMouseButton(button, pressed);
            Play.Frames(1);
        }

        /// <summary>Moves the mouse over the tile and clicks it.</summary>
        static void ClickAt(Point tile)
        {
            Play.MouseOver(tile);
            // This frame lets the tool move its ghost to the hovered tile before the button goes
            // down.
            Play.Frames(1);
            Press(0, true);
            Press(0, false);
        }

        /// <summary>Whether the ghost of the chosen type stands green on the tile.</summary>
        static bool Green(Building.Type type, Point tile)
        {
            // Sets the type directly instead of clicking a menu item, so any type can be tested
            // without first showing its category.
            Tool.constructType = type;
            Play.MouseOver(tile);
            Play.Frames(1);
            // A hidden ghost counts as not green, and so does any material other than the green
            // one, such as the red one.
            return Tool.ghost.gameObject.activeSelf && Tool.ghost.meshRenderer.material == Tool.greenMat;
        }

        /// <summary>A building placed through the manager, standing open (the instaBuild cheat).</summary>
        static Building AddOpen(Point point, Building.Type type)
        {
            // The cheat stays on until RunUntil sees the building in place, so the sim takes it in
            // already open. It is then switched off, so later placements in the test are built
            // normally.
            GameManager.instance.cheats.instaBuild.isOn = true;
            Building building = BuildingManager.instance.AddBuilding(point, type);
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(point) == building));
            GameManager.instance.cheats.instaBuild.isOn = false;
            return building;
        }

        [Fact]
        public void MenuShowsCategoriesFiltersItemsByMaterialAndTechAndTellsAboutABuilding()
        {
            Sim sim = Play.NewGame();
            Play.Frames(1);
            ConstructionCategories categories = Tool.categories.GetComponent<ConstructionCategories>();
            // In a new game every category icon is shown.
            Assert.All(categories.categoryIcons, icon => Assert.True(icon.activeSelf));

            // Clicking a category shows its sub-panel and hides the one shown before it, as the
            // storage panel shows two lines further down.
            categories.Click((int)Construction.ConstructionCategory.storage);
            Assert.True(Tool.subCategories[(int)Construction.ConstructionCategory.storage].activeSelf);
            Assert.True(Item(Building.Type.smallCamp).gameObject.activeSelf);
            categories.Click((int)Construction.ConstructionCategory.production);
            Assert.False(Tool.subCategories[(int)Construction.ConstructionCategory.storage].activeSelf);
            Assert.True(Tool.subCategories[(int)Construction.ConstructionCategory.production].activeSelf);

            // Stone shows its producer, the mine; wood the lumber camp, and the fitting station,
            // which uses wood, once the rags tech is unlocked.
            ConstructionMenu menu = ConstructionMenu.instance;
            menu.SetFilterMat(Mats.Type.stone);
            Assert.True(Item(Building.Type.mine).gameObject.activeSelf);
            Assert.False(Item(Building.Type.lumberCamp).gameObject.activeSelf);
            menu.SetFilterMat(Mats.Type.wood);
            Assert.True(Item(Building.Type.lumberCamp).gameObject.activeSelf);
            // Compares against the current tech state instead of a fixed value, so this holds
            // whether or not rags is unlocked at game start.
            Assert.Equal(Tech.TechUnlocked(Tech.TechType.rags), Item(Building.Type.fittingStation).gameObject.activeSelf);
            Assert.True(menu.productionFilter.First(f => f != null && f.type == Mats.Type.wood).star.activeSelf);
            // Unlocking every tech takes effect on the menu after one frame.
            sim.simData.allTechUnlocked = true;
            Play.Frames(1);
            Assert.True(Item(Building.Type.fittingStation).gameObject.activeSelf);

            // The vector is the position passed for the panel. The "5 wood" in the description is
            // the cost that leaves 15 of 20 wood in SiteWorkersFetchTheirMatsFromAStorage.
            menu.Show(Building.Type.lumberCamp, new Vector3(10, 20, 0));
            Assert.True(menu.infoPanel.gameObject.activeSelf);
            Assert.Equal("lumber camp", menu.infoPanel.title.text);
            Assert.Contains("5 wood", menu.infoPanel.description.text);
            menu.Hide();
            Assert.False(menu.infoPanel.gameObject.activeSelf);
        }

        [Fact]
        public void DemoBuildOffersOnlyItsBuildingsAndMaterials()
        {
            // Builds the scene directly instead of through Play.NewGame, so isDemo can be set
            // before any frame runs.
            GameScene.Build();
            GameManager.instance.isDemo = true;
            Play.Frames(1);
            // Waits until the sim has stepped and areas are no longer populating, then gives the
            // menu one more frame to match.
            Assert.True(Play.RunUntil(() => SimManager.instance.sim.stepCount > 0 && !Areas.populatingAreas));
            Play.Frames(1);

            // Counting inactive items too, the storage category holds exactly one item in the
            // demo.
            Assert.Equal(new[] { Building.Type.smallCamp }, Tool.subCategories[(int)Construction.ConstructionCategory.storage].GetComponentsInChildren<ConstructItem>(true).Select(i => i.buildingType));
            ConstructionMenu menu = ConstructionMenu.instance;
            // Null slots in productionBuildings are skipped before comparing.
            Assert.Equal(new[] { Building.Type.lumberCamp }, menu.productionBuildings.Where(i => i != null).Select(i => i.buildingType));
            Assert.True(menu.productionFilter.First(f => f != null && f.type == Mats.Type.wood).gameObject.activeSelf);
            Assert.False(menu.productionFilter.First(f => f != null && f.type == Mats.Type.stone).gameObject.activeSelf);
        }

        [Fact]
        public void PlacedBuildingHiresHousekeepersWhoBuildItUntilItOpens()
        {
            Sim sim = Play.NewGame();
            // (56,60) is open land west of the camp. (52,60) below lies on the water, so the ghost
            // turns red there.
            Point point = new Point(56, 60);
            Item(Building.Type.smallCamp).Click();
            Play.MouseOver(new Point(52, 60));
            Play.Frames(1);
            Assert.Same(Tool.redMat, Tool.ghost.meshRenderer.material);
            ClickAt(point);

            // The building appears only once the sim has processed the queued add.
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(point) != null));
            Building camp = BuildingManager.instance.GetBuilding(point);
            Assert.Equal(Building.Type.smallCamp, camp.type);
            // Two workers are hired as soon as the site is placed.
            Assert.Equal(2, camp.workers.Count);
            // The spawned map object points back to the same Building instance the manager holds.
            Assert.Same(camp, Ground.instance.buildingSpawner.GetBuildingObject(point).building);

            // The site's view grows with the delivered wood, until the camp opens at full health.
            BuildingSpawner spawner = Ground.instance.buildingSpawner;
            // A site view exists only while the building is under construction, and its progress
            // rises above 0 once wood arrives.
            Assert.True(Play.RunUntil(() => spawner.sites.ContainsKey(point) && Progress(spawner.sites[point]) > 0f));
            // 4000 widens RunUntil's limit for the whole build.
            Assert.True(Play.RunUntil(() => camp.status == Building.Status.open, 4000));
            Assert.Equal(camp.GetBlueprint().hitpoints, camp.Health());
            Play.Frames(1);
            // A frame after opening, the site view is gone and the finished building's mesh is
            // shown.
            Assert.False(spawner.sites.ContainsKey(point));
            Assert.True(spawner.GetBuildingObject(point).meshRenderer.enabled);
        }

        static float Progress(ConstructionSiteObject site)
        {
            // Reads the construction progress float from the renderer's property block, using the
            // ID cached on BuildingManager.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            site.meshRenderer.GetPropertyBlock(block);
            return block.GetFloat(BuildingManager.constrMatPropertyID);
        }

        [Fact]
        public void TentsArePaintedWhileTheButtonIsHeldAndTheRightButtonOrEscCancels()
        {
            Play.NewGame();
            Item(Building.Type.refugeeTent).Click();
            Play.MouseOver(new Point(60, 62));
            Play.Frames(1);
            // The ghost sits at the tile's grid position plus half a tile, that is, centred on the
            // tile.
            Assert.Equal(Grid.PointToVec3(new Point(60, 62)) + Utils.halfVec, Tool.ghost.transform.position);
            // With the button held, every tile the mouse passes over gets a tent: here 60, 61 and
            // 62 on row 62.
            Press(0, true);
            Play.MouseOver(new Point(61, 62));
            Play.Frames(1);
            Play.MouseOver(new Point(62, 62));
            Play.Frames(1);
            Press(0, false);
            for (int x = 60; x <= 62; x++)
                Assert.True(BuildingManager.instance.BuildingOnLoaction(new Point(x, 62)));

            // A right click drops the chosen type and hides the ghost.
            Press(1, true);
            Press(1, false);
            Assert.Equal(Building.Type.none, Tool.constructType);
            Assert.False(Tool.ghost.gameObject.activeSelf);
            Item(Building.Type.field).Click();
            // Escape is held for one frame and released in the next, and it cancels just as the
            // right button does.
            Input.SetKey(KeyCode.Escape, true);
            Play.Frames(1);
            Input.SetKey(KeyCode.Escape, false);
            Play.Frames(1);
            Assert.Equal(Building.Type.none, Tool.constructType);
        }

        [Fact]
        public void RoadsAndWallsAreDraggedAlongAPathAndAWallOverARoadBecomesItsGate()
        {
            Sim sim = Play.NewGame();
            Item(Building.Type.road).Click();
            Play.MouseOver(new Point(56, 50));
            Play.Frames(1);
            Press(0, true);
            Play.MouseOver(new Point(62, 50));
            Play.Frames(1);
            // Dragging from x 56 to x 62 previews one line child per tile, ends included: 62 - 56
            // + 1 = 7.
            Assert.Equal(7, Tool.line.childCount);
            Press(0, false);
            // Releasing the button places the road and clears the preview.
            Assert.Equal(0, Tool.line.childCount);
            for (int x = 56; x <= 62; x++)
                Assert.True(BuildingManager.instance.BuildingOnLoaction(new Point(x, 50)));

            // A wall dragged across the road.
            Play.RunUntil(() => sim.buildingsToAdd.Count == 0);
            Item(Building.Type.palisade).Click();
            // The wall runs from y 48 to y 52, so it crosses the road at (59,50).
            Play.MouseOver(new Point(59, 48));
            Play.Frames(1);
            Press(0, true);
            Play.MouseOver(new Point(59, 52));
            Play.Frames(1);
            Press(0, false);
            // Waits for both queues, because turning the road tile into a gate involves destroying
            // as well as adding.
            Assert.True(Play.RunUntil(() => sim.buildingsToAdd.Count == 0 && sim.buildingsToDestroy.Count == 0));
            // Only the crossing tile becomes a gate. The wall's other tiles stay palisade, and the
            // road beside the crossing stays road.
            Assert.Equal(Building.Type.palisadeGate, BuildingManager.instance.GetBuilding(new Point(59, 50)).type);
            Assert.Equal(Building.Type.palisade, BuildingManager.instance.GetBuilding(new Point(59, 49)).type);
            Assert.Equal(Building.Type.road, BuildingManager.instance.GetBuilding(new Point(58, 50)).type);
        }

        [Fact]
        public void EyedropperPicksABuildingsTypeAndCopiesItsStorageSettings()
        {
            Sim sim = Play.NewGame();
            StorageBuilding camp = (StorageBuilding)AddOpen(new Point(56, 60), Building.Type.smallCamp);
            // Its panel's rows: stone forbidden, wood limited to 20; then a click on bare ground.
            StorageMenu panel = Play.Panel(camp);
            panel.mats[(int)Mats.Type.stone].ToggleAllowed();
            panel.mats[(int)Mats.Type.wood].ChangeLimit(-40);
            Play.Click(new Point(56, 64), 0);

            // A different type is chosen first, so the pick has to replace it.
            Item(Building.Type.road).Click();
            // With Left Control held, the click picks the clicked building's type instead of
            // placing a road.
            Input.SetKey(KeyCode.LeftControl, true);
            ClickAt(camp.point);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal(Building.Type.smallCamp, Tool.constructType);

            // A building placed with the picked type takes the source's storage settings: stone
            // forbidden, wood limit 20.
            ClickAt(new Point(56, 64));
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(new Point(56, 64)) != null));
            StorageBuilding copy = (StorageBuilding)BuildingManager.instance.GetBuilding(new Point(56, 64));
            Assert.False(copy.storage.enabled[(int)Mats.Type.stone]);
            Assert.Equal(20, copy.storage.GetLimit(Mats.Type.wood));
        }

        [Fact]
        public void InstaBuildOpensAtOnceAndTheOfficesWorkersRepairADamagedBuilding()
        {
            Sim sim = Play.NewGame();
            // The cheat stays on for the rest of this test, so the camp opens with no construction
            // phase.
            GameManager.instance.cheats.instaBuild.isOn = true;
            Item(Building.Type.smallCamp).Click();
            ClickAt(new Point(56, 60));
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(new Point(56, 60)) != null));
            Building office = BuildingManager.instance.GetBuilding(new Point(56, 60));
            Assert.Equal(Building.Status.open, office.status);
            Assert.Equal(2, office.workers.Count);

            // The new game's refugee camp stands at the start point.
            Building refugeeCamp = BuildingManager.instance.GetBuilding(GameManager.instance.startPoint);
            refugeeCamp.Damage(60);
            // The camp is brought back to full hitpoints by the workers, and it stays open while
            // damaged.
            Assert.True(Play.RunUntil(() => refugeeCamp.Health() == refugeeCamp.GetBlueprint().hitpoints, 4000));
            Assert.Equal(Building.Status.open, refugeeCamp.status);
        }

        [Fact]
        public void DemolishingTearsDownBuildingsClearsTreesAndPlaysTheCrumbling()
        {
            Sim sim = Play.NewGame();
            Building tent = sim.simData.buildings.Values.First(b => b.type == Building.Type.refugeeTent);
            // Switches the tool into demolish mode. A left press then demolishes whatever is under
            // the mouse.
            Tool.StartDemolishing();
            Play.MouseOver(tent.point);
            Press(0, true);
            // The button is held over two frames before the wait for the sim to remove the tent.
            Play.Frames(2);
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(tent.point) == null));
            Assert.Equal(Building.Status.destroyed, tent.status);
            Play.Frames(1);
            BuildingSpawner spawner = Ground.instance.buildingSpawner;
            // Single asserts that exactly one crumbling object was spawned under the spawner's
            // master.
            DemolishObject crumbling = spawner.master.GetComponentsInChildren<DemolishObject>().Single();
            Assert.Null(spawner.GetBuildingObject(tent.point));

            // Still held, the mouse moves over a tree and clears it.
            Point tree = new Point(60, 72);
            Assert.Equal(Biome.BiomeType.tree, Grid.instance.GetBiome(tree).type);
            Play.MouseOver(tree);
            Play.Frames(1);
            Press(0, false);
            // Dragging with the button still held turns the tree tile into arid ground at once.
            Assert.Equal(Biome.BiomeType.arid, Grid.instance.GetBiome(tree).type);
            // A right click leaves demolish mode.
            Press(1, true);
            Press(1, false);
            Assert.False(Tool.demolishing);

            // The crumbling object deactivates itself after playing.
            Assert.True(Play.RunUntil(() => !crumbling.gameObject.activeSelf));
        }

        // The rules and branches the jobs rest on.

        [Fact]
        public void SiteWorkersFetchTheirMatsFromAStorage()
        {
            Sim sim = Play.NewGame();
            StorageBuilding camp = (StorageBuilding)AddOpen(new Point(56, 60), Building.Type.smallCamp);
            // The camp holds 20 wood. The lumber camp costs 5, so a site supplied from this
            // storage leaves 15.
            camp.storage.AddMats(Mats.Type.wood, 20);
            Item(Building.Type.lumberCamp).Click();
            ClickAt(new Point(56, 64));
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(new Point(56, 64)) != null));
            Building site = BuildingManager.instance.GetBuilding(new Point(56, 64));
            Assert.True(Play.RunUntil(() => site.status == Building.Status.open, 4000));
            Assert.Equal(15, camp.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
        }

        [Fact]
        public void ASiteWorkerGathersJustWhatTheSiteLacks()
        {
            Sim sim = Play.NewGame();
            // A gravel road by the hill at (64-68,75-77) needs one stone, which no storage holds.
            Point at = new Point(66, 73);
            // Added without the cheat, so the road stays under construction until it is built.
            Building road = BuildingManager.instance.AddBuilding(at, Building.Type.gravelRoad);
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(at) == road));
            Unit keeper = UnitManager.instance.AddUnit(Unit.Type.housekeeper, new Point(64, 72), null);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(keeper.ID)));
            // Gives the keeper the "Construct" order on the road's tile.
            Play.Choose(at, new[] { keeper }, "Construct");

            // The keeper gathers one stone, not two.
            int most = 0;
            Assert.True(Play.RunUntil(() =>
            {
                // Keeps the largest stone load the keeper carried at any step. The road needs one
                // stone, so a peak of 1 shows the keeper gathered no more than it lacked.
                most = System.Math.Max(most, keeper.mats.NumOfMats(Mats.Type.stone, MatContainer.MatAmountParam.stored));
                return road.status == Building.Status.open;
            }, 4000));
            Assert.Equal(1, most);
        }

        [Fact]
        public void PlacementRules()
        {
            Sim sim = Play.NewGame();
            // Biome: not on water.
            Assert.True(Green(Building.Type.smallCamp, new Point(56, 60)));
            Assert.False(Green(Building.Type.smallCamp, new Point(52, 60)));
            // Edge: a well beside the water only.
            Assert.True(Green(Building.Type.well, new Point(54, 60)));
            Assert.False(Green(Building.Type.well, new Point(56, 60)));
            // In range of another building: tents within the camp's reach.
            Assert.True(Green(Building.Type.refugeeTent, new Point(60, 62)));
            Assert.False(Green(Building.Type.refugeeTent, new Point(60, 66)));
            // Occupied tiles: only what the type may replace.
            Point tent = sim.simData.buildings.Values.First(b => b.type == Building.Type.refugeeTent).point;
            // A tile with a tent cannot take a camp. After the camp at (56,60) opens, a medium
            // storage may replace it.
            Assert.False(Green(Building.Type.smallCamp, tent));
            AddOpen(new Point(56, 60), Building.Type.smallCamp);
            Assert.True(Green(Building.Type.mediumStorage, new Point(56, 60)));
            // City hall: houses, clay and trees around, no other hall near.
            Assert.True(Green(Building.Type.cityHall, new Point(66, 68)));
            Assert.False(Green(Building.Type.cityHall, new Point(66, 55)));
            Assert.False(Green(Building.Type.cityHall, new Point(56, 52)));
            // Once a hall stands at (70,68), (66,68) is too close for another.
            AddOpen(new Point(70, 68), Building.Type.cityHall);
            Assert.False(Green(Building.Type.cityHall, new Point(66, 68)));
            // Refugee camps keep apart.
            Assert.False(Green(Building.Type.refugeeCamp, new Point(60, 66)));
            // (60,44) is far enough from the start camp to take a second one.
            Assert.True(Green(Building.Type.refugeeCamp, new Point(60, 44)));
        }

        [Fact]
        public void StatusLifecycleFromSiteToDestroyed()
        {
            Sim sim = Play.NewGame();
            Point point = new Point(56, 60);
            // Added without the cheat, so the building starts as a construction site.
            Building building = BuildingManager.instance.AddBuilding(point, Building.Type.lumberCamp);
            Assert.Equal(Building.Status.underConstruction, building.status);
            // A new site starts at 1 health, not 0, with nothing delivered yet.
            Assert.Equal(1f, building.Health());
            Assert.Equal(0f, building.constructionSite.DeliveredPercentage());

            // 1000 is more than the blueprint's hitpoints, and health stops at the blueprint
            // value.
            building.Repair(1000);
            Assert.Equal(building.GetBlueprint().hitpoints, building.Health());
            // Opening drops the construction site object.
            building.FinishConstruction();
            Assert.Equal(Building.Status.open, building.status);
            Assert.Null(building.constructionSite);

            // Damage stops at a ruin, which stays standing for repairs.
            building.Damage(1000);
            // Health floors at 0, but the building keeps its place on the map.
            Assert.Equal(0f, building.Health());
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(point) == building));

            BuildingManager.instance.Demolish(point);
            // The second Demolish on the same point is not counted again, so exactly one building
            // is recorded as destroyed.
            BuildingManager.instance.Demolish(point);
            Assert.Equal(1, sim.simData.buildingsDestroyed);
            Assert.True(Play.RunUntil(() => BuildingManager.instance.GetBuilding(point) == null));
            Assert.Equal(Building.Status.destroyed, building.status);
        }

        [Fact]
        public void SimAddsARebuildOnlyAfterTheOldBuildingIsDestroyedAndAStorageKeepsItsStock()
        {
            Sim sim = Play.NewGame();
            Point point = new Point(56, 60);
            BuildingManager manager = BuildingManager.instance;
            StorageBuilding first = (StorageBuilding)manager.AddBuilding(point, Building.Type.smallCamp);
            // While the first camp is still queued, a second add on its point returns null.
            Assert.Null(manager.AddBuilding(point, Building.Type.smallCamp));
            Assert.True(Play.RunUntil(() => manager.GetBuilding(point) == first));
            // A standing building also blocks an add of another type on its point.
            Assert.Null(manager.AddBuilding(point, Building.Type.mediumStorage));
            first.storage.AddMats(Mats.Type.wood, 7);

            // Queued for destruction, the point takes a rebuild; the Sim holds the add back until
            // the old building is gone, its object is not handed to the demolitions, and a storage
            // keeps the stock.
            manager.Demolish(point);
            // Once the old building is queued for destruction, the add on its point is accepted.
            StorageBuilding rebuild = (StorageBuilding)manager.AddBuilding(point, Building.Type.mediumStorage);
            Assert.NotNull(rebuild);
            Assert.True(Play.RunUntil(() => manager.GetBuilding(point) == rebuild));
            Assert.Equal(Building.Status.destroyed, first.status);
            // The 7 wood stocked in the old camp move into the rebuild.
            Assert.Equal(7, rebuild.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
            Play.Frames(1);
            Assert.Same(rebuild, Ground.instance.buildingSpawner.GetBuildingObject(point).building);
            // No crumbling object is spawned for the replaced building.
            Assert.Empty(Ground.instance.buildingSpawner.master.GetComponentsInChildren<DemolishObject>());
        }
    }
}
