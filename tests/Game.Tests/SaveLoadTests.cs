/*
 * These tests save the game through SimManager.SaveGame and load it back with LoadGame, then
 * compare the loaded Sim with the one saved: units, actions, crews, workplaces, stock,
 * construction sites, enemies and the camera. Two tests alter the data just before saving, so the
 * save looks older or no longer fits, and they check how the load fills it up or drops entries.
 * The rest cover the autosave timer and the Links.bytes cache of area links: a second start reads
 * it, a relink rewrites it, and an emptied file still lets a game start. The cache file on disk is
 * shared between starts, so one test puts its bytes back when it is done.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveLoadTests
    {
        /// <summary>
        /// AddUnit's result is waited for until the sim's unit table holds it, so that later
        /// asserts and SetWorkplace work on a registered unit.
        /// </summary>
        static Unit Added(Unit unit)
        {
            Assert.True(Play.RunUntil(() => SimManager.instance.sim.simData.units.ContainsValue(unit)));
            return unit;
        }

        static string LinksFile()
        {
            // The cache tests compare this file's last write time to tell a read from a rewrite.
            return PathsAndDirs.DataPath() + "Links.bytes";
        }

        static Point[][] Links(Sim sim)
        {
            // Each area's ground links, water links and ground meeting point are flattened into
            // one array, so two sims compare equal only when every area has the same points in the
            // same order.
            return sim.areas.areas.Select(area => area.groundLinks.Concat(area.waterLinks).Append(area.groundMeeting).ToArray()).ToArray();
        }

        /// <summary>
        /// Between two steps the game is written through the save menu's handler and read back in
        /// its place through the load menu's; before changes the data first, as an older save.
        /// </summary>
        static Sim SaveAndLoad(Sim sim, System.Action<SimData> before = null)
        {
            // The hook runs on the live data before saving, so the save writes the altered data.
            // Changes to shared state, such as blueprints, are also still in place when the load
            // runs.
            before?.Invoke(sim.simData);
            SimManager.instance.SaveGame("test");
            SimManager.instance.LoadGame("test");
            // The load puts a new Sim in SimManager, and this waits until the instance differs
            // from the old one. The old Sim stays readable for the comparisons that follow.
            Assert.True(Play.RunUntil(() => SimManager.instance.sim != sim));
            return SimManager.instance.sim;
        }

        [Fact]
        public void ASavedGameLoadsAndGoesOn()
        {
            Sim sim = Play.NewGame();
            StorageBuilding depot = (StorageBuilding)Play.Ready(new Point(66, 52), Building.Type.mediumStorage);
            depot.storage.AddMats(Mats.Type.wood, 30);
            Unit hauler = Added(UnitManager.instance.AddUnit(Unit.Type.housekeeper, depot.point, null));
            hauler.SetWorkplace(depot);
            Building site = BuildingManager.instance.AddBuilding(new Point(70, 52), Building.Type.smallCamp);
            Unit truck = Added(UnitManager.instance.AddUnit(Unit.Type.truck, new Point(62, 50), null));
            Unit driver = UnitManager.instance.AddUnitInVehicle(Unit.Type.housekeeper, truck.point, null, truck);
            // The driver must be seated before the save, so the crew link exists when it is
            // written.
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            Point swarm = new Point(100, 40);
            sim.horde.AddBugs(swarm, 0, 5f);
            // Twenty steps give units actions and the swarm its enemies. The return value is
            // ignored, and the next two asserts check the result instead.
            Play.RunUntil(() => sim.stepCount > 20);
            Assert.NotEmpty(sim.simData.enemies);
            Assert.Contains(sim.simData.units.Values, unit => unit.actions.Count > 0);
            // The camera target and zoom are set to values that are checked after the load.
            GameManager.instance.groundCamera.camTarget.position = new Vector3(64.5f, 0f, 55.5f);
            GameManager.instance.groundCamera.zoomLevel = 2;

            Sim loaded = SaveAndLoad(sim);
            SimData data = loaded.simData;

            // The same units in the same places, doing the same, with their workplaces and crews.
            Assert.Equal(sim.simData.units.Keys.OrderBy(id => id), data.units.Keys.OrderBy(id => id));
            foreach (Unit unit in sim.simData.units.Values)
            {
                // Units are matched by ID, because the loaded objects are new instances.
                Unit copy = data.units[unit.ID];
                Assert.Equal(unit.point, copy.point);
                Assert.Equal(unit.actions.Select(a => a.type), copy.actions.Select(a => a.type));
                // Every loaded action points back to its own loaded unit, not to the saved one.
                Assert.All(copy.actions, a => Assert.Same(copy, a.unit));
                Assert.Contains(copy, loaded.safeListUnits);
            }
            Unit loadedTruck = data.units[truck.ID];
            // The truck and driver links are rebuilt in both directions: the driver's vehicle and
            // the truck's crew.
            Assert.Same(loadedTruck, data.units[driver.ID].inVehicle);
            Assert.Equal(new[] { data.units[driver.ID] }, loadedTruck.crew);
            Building loadedDepot = data.buildings[depot.point];
            // The workplace link is checked from both sides: the hauler's workplace and the
            // depot's worker list.
            Assert.Same(loadedDepot, data.units[hauler.ID].GetWorkplace());
            Assert.Contains(data.units[hauler.ID], loadedDepot.workers);

            // The same buildings with their stock, the site still under construction.
            Assert.Equal(30, ((StorageBuilding)loadedDepot).storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
            Assert.Equal(Building.Status.underConstruction, data.buildings[site.point].status);
            // The site's construction record refers back to the loaded building itself.
            Assert.Same(data.buildings[site.point], data.buildings[site.point].constructionSite.building);

            // The enemies are registered in their areas; view and camera as saved.
            Assert.Equal(sim.simData.enemies.Keys.OrderBy(p => p.x * 1000 + p.y), data.enemies.Keys.OrderBy(p => p.x * 1000 + p.y));
            // The sort key x * 1000 + y gives a single order for enemy points only while y stays
            // below 1000. Each enemy point must also be listed in the area looked up from it.
            Assert.All(data.enemies.Keys, p => Assert.Contains(p, loaded.areas.GetAreaFromWorldPoint(p).enemies));
            Assert.Equal(GameManager.GameView.ground, GameManager.instance.gameView);
            Assert.Equal(new Vector3(64.5f, 0f, 55.5f), GameManager.instance.groundCamera.camTarget.position);
            Assert.Equal(2, GameManager.instance.groundCamera.zoomLevel);

            // The game goes on from there, each view following its loaded unit.
            System.DateTime saved = data.dateTime;
            // A date later than the saved one shows that the loaded sim really steps on.
            Assert.True(Play.RunUntil(() => loaded.stepCount > 5 && data.dateTime > saved));
            Assert.Equal(sim.simData.units.Count, data.units.Count);
            // Each loaded unit has a spawned view that holds that exact instance.
            Assert.All(data.units.Values, unit => Assert.Same(unit, Ground.instance.unitSpawner.spawned[unit.ID].unit));
        }

        [Fact]
        public void ALoadLeavesOutAVehicleThatIsGoneAndWorkersPastCapacity()
        {
            Sim sim = Play.NewGame();
            Unit truck = Added(UnitManager.instance.AddUnit(Unit.Type.truck, new Point(62, 50), null));
            Unit driver = UnitManager.instance.AddUnitInVehicle(Unit.Type.housekeeper, truck.point, null, truck);
            Assert.True(Play.RunUntil(() => driver.IsSeatedCrew()));
            Building depot = Play.Ready(new Point(66, 52), Building.Type.mediumStorage);
            Unit[] haulers = Enumerable.Range(0, 3).Select(i => Added(UnitManager.instance.AddUnit(Unit.Type.housekeeper, depot.point, null))).ToArray();
            foreach (Unit hauler in haulers)
                hauler.SetWorkplace(depot);
            // All three join even though the blueprint's capacity is later cut to one.
            Assert.Equal(3, depot.workers.Count);

            // Saved without the truck, and loaded where the depot now takes one worker: the
            // driver stays on foot where the truck was, and the workers who no longer fit are let go
            // (as SetWorkplace lets one join a full workplace, two stay).
            Sim loaded = SaveAndLoad(sim, data =>
            {
                // The truck is removed from the data written, so its driver's vehicle refers to a
                // unit that no longer exists in the save.
                data.units.Remove(truck.ID);
                // The blueprint table is shared, not part of the save, so the load sees a capacity
                // of 1.
                BuildingManager.instance.blueprints[(int)Building.Type.mediumStorage].workerCapacity = 1;
            });
            Unit walker = loaded.simData.units[driver.ID];
            Assert.Null(walker.inVehicle);
            // The driver is left on foot on the truck's last tile.
            Assert.Equal(truck.point, walker.point);
            Building loadedDepot = loaded.simData.buildings[depot.point];
            // With a capacity of 1, the load keeps two of the three haulers, as the test's own
            // comment explains; the third is let go.
            Assert.Equal(2, loadedDepot.workers.Count);
            Unit letGo = loaded.simData.units[haulers[2].ID];
            Assert.Null(letGo.GetWorkplace());
            Assert.DoesNotContain(letGo, loadedDepot.workers);
            Assert.True(Play.RunUntil(() => loaded.stepCount > 3));
            Assert.Contains(walker, loaded.safeListUnits);
            // No view is spawned for the dropped truck's ID.
            Assert.False(Ground.instance.unitSpawner.spawned.ContainsKey(truck.ID));
        }

        [Fact]
        public void DataSavedBeforeATypeWasAddedIsFilledUp()
        {
            Sim sim = Play.NewGame();
            StorageBuilding depot = (StorageBuilding)Play.Ready(new Point(66, 52), Building.Type.mediumStorage);
            depot.storage.AddMats(Mats.Type.wood, 30);
            Point swarm = new Point(100, 40);
            sim.horde.AddBugs(swarm, 0, 5f);
            Assert.True(Play.RunUntil(() => sim.horde.NumOfEnemies(swarm) > 0f));
            // The counts are taken before the save, so one fewer than each stands for the older
            // layout.
            int mats = MatManager.NumOfMatTypes(), enemies = EnemyManager.numOfEnemyTypes;

            // The save knew one material kind, enemy type and giant type less.
            Sim loaded = SaveAndLoad(sim, data =>
            {
                MatContainer stock = depot.storage;
                foreach (string field in new[] { "mats", "limits", "enabled" })
                {
                    // Through reflection, the depot's three per-material arrays (mats, limits and
                    // enabled) are each cut to their first mats − 1 entries. The save then looks
                    // as if the last material kind did not exist.
                    FieldInfo info = typeof(MatContainer).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    System.Array array = (System.Array)info.GetValue(stock);
                    System.Array shorter = System.Array.CreateInstance(array.GetType().GetElementType(), mats - 1);
                    System.Array.Copy(array, shorter, mats - 1);
                    info.SetValue(stock, shorter);
                }
                // The swarm's per-enemy-type array loses its last entry, bugsKilled is shortened
                // to match, and giantsKilled is removed altogether.
                data.enemies[swarm] = data.enemies[swarm].Take(enemies - 1).ToArray();
                data.bugsKilled = new float[enemies - 1];
                data.giantsKilled = null;
            });

            // The new kinds come in empty, the stock as it was.
            MatContainer stock = ((StorageBuilding)loaded.simData.buildings[depot.point]).storage;
            // The kind dropped from the save is the last index, mats − 1.
            Mats.Type added = (Mats.Type)(mats - 1);
            Assert.Equal(30, stock.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored));
            Assert.Equal(0, stock.NumOfMats(added, MatContainer.MatAmountParam.stored));
            // The new kind comes back with no stock, a limit equal to full capacity, and enabled.
            Assert.Equal(stock.capacity, stock.NumOfMats(added, MatContainer.MatAmountParam.limit));
            Assert.True(stock.enabled[mats - 1]);
            Assert.Equal(enemies, loaded.simData.enemies[swarm].Length);
            Assert.Equal(enemies, loaded.simData.bugsKilled.Length);
            // The giantsKilled array is rebuilt from nothing, with one entry for each Giant.Type
            // value.
            Assert.Equal(System.Enum.GetValues(typeof(Giant.Type)).Length, loaded.simData.giantsKilled.Length);
            Assert.True(Play.RunUntil(() => loaded.stepCount > 3));
        }

        [Fact]
        public void TheGameIsAutosavedAndTheTimerStartsAgain()
        {
            Sim sim = Play.NewGame();
            string autosave = PathsAndDirs.DataPath() + "Autosave1.sav";
            // The autosave file is deleted first, so its existence afterward proves a new write.
            // The fast speed lets the autosave interval pass within RunUntil's frame limit.
            File.Delete(autosave);
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            Assert.True(Play.RunUntil(() => File.Exists(autosave)));
            Assert.Equal(1, sim.simData.lastAutosaveIndex);
            // Less than half the interval has passed since the save, which shows the timer was
            // reset when it was written.
            Assert.True(sim.simData.timeSinceAutoSaved < SimManager.instance.autosaveInterval / 2);
        }

        [Fact]
        public void TheLinksCacheIsReadOnTheNextStartAndRebuiltOnARelink()
        {
            Sim first = Play.NewGame();
            // The cache's write time after the first start is the baseline the later checks
            // compare against.
            System.DateTime written = File.GetLastWriteTimeUtc(LinksFile());

            // A second start reads the cache the first one left: the same links, the file untouched.
            Sim second = Play.NewGame();
            // An unchanged write time shows that the second start read the cache instead of
            // writing it.
            Assert.Equal(written, File.GetLastWriteTimeUtc(LinksFile()));
            Assert.Equal(Links(first), Links(second));

            // A relink over the whole map builds them again and writes the cache anew.
            Host.GameScene.Build();
            Grid.instance.relinkType = Grid.RelinkType.partial;
            Grid.instance.x2 = Grid.mapWidth;
            Grid.instance.y1 = Grid.mapHeight;
            // One frame starts the relink; then the test waits for the new sim to step with its
            // areas populated.
            Play.Frames(1);
            Sim relinked = SimManager.instance.sim;
            Assert.True(Play.RunUntil(() => relinked.stepCount > 0 && !Areas.populatingAreas));
            // A later write time shows the cache was written anew.
            Assert.True(File.GetLastWriteTimeUtc(LinksFile()) > written);
            Assert.Equal(Links(first), Links(relinked));
        }

        [Fact]
        public void APartialRelinkKeepsTheCachedLinksOutsideItsRectangle()
        {
            Sim first = Play.NewGame();
            Host.GameScene.Build();
            Grid.instance.relinkType = Grid.RelinkType.partial;
            // The rectangle spans x from 64 to 128 and y from 32 to 96.
            Grid.instance.x1 = 64;
            Grid.instance.x2 = 128;
            Grid.instance.y2 = 32;
            Grid.instance.y1 = 96;
            Play.Frames(1);
            Sim relinked = SimManager.instance.sim;
            Assert.True(Play.RunUntil(() => relinked.stepCount > 0 && !Areas.populatingAreas));
            // The result matches the first game's links, both those kept from the cache outside
            // the rectangle and those rebuilt inside it.
            Assert.Equal(Links(first), Links(relinked));
        }

        [Fact]
        public void AGameStartsOnALinksCacheCutShort()
        {
            Play.NewGame();
            string cache = LinksFile();
            // The cache bytes are kept so the finally block can restore them for later tests.
            byte[] links = File.ReadAllBytes(cache);
            try
            {
                // As a save stopped half way leaves it: the areas are still there to look up.
                File.WriteAllBytes(cache, new byte[0]);
                // The new game starts on an empty cache file.
                Sim sim = Play.NewGame();
                // Every unit must be found in the units of its own area, which shows the areas
                // were built anyway.
                Assert.All(sim.simData.units.Values, unit => Assert.Contains(unit, sim.areas.GetAreaFromWorldPoint(unit.point).units));
            }
            finally
            {
                // The original cache is restored even if the test fails.
                File.WriteAllBytes(cache, links);
            }
        }
    }
}
