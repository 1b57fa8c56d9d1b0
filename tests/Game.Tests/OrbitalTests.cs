using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The orbital view and its satellite markers, from a new game: M switches views,
    /// the arrow keys aim, the wheel zooms; grass lies east of the camp at (60,58).
    /// </summary>
    public class OrbitalTests
    {
        static readonly Point camp = new Point(60, 58);

        public OrbitalTests()
        {
            foreach (KeyCode key in new[] { KeyCode.M, KeyCode.RightArrow, KeyCode.Mouse0, KeyCode.Mouse1 })
                Input.SetKey(key, false);
        }

        // A new game once the horde has its first (thin) bug tiles.
        static Sim NewGameWithBugs()
        {
            Sim sim = Play.NewGame();
            Assert.True(Play.RunUntil(() => sim.safeListEnemies.Count > 0));
            return sim;
        }

        /// <summary>
        /// The mouse over a tile in orbit: the stand-in camera maps a pixel to a world unit on its
        /// own right/up plane, the screen centre on the camera.
        /// </summary>
        static void MouseOverOrbit(Point tile)
        {
            Transform cam = Orbital.instance.orbitalCamera.orbitCamera.transform;
            Vector3 d = Orbital.instance.orbitalCamera.PointToSurfaceVec(tile, 0) - cam.position;
            Input.mousePosition = new Vector3(Screen.width / 2f + Vector3.Dot(d, cam.right), Screen.height / 2f + Vector3.Dot(d, cam.up), 0);
        }

        internal static void ClickOrbit(Point tile, int button)
        {
            MouseOverOrbit(tile);
            Input.SetMouseButton(button, true);
            Play.Frames(1);
            Input.SetMouseButton(button, false);
            Play.Frames(1);
        }

        // The game paused (its speed) and in orbit: the next pass brings every marker in step
        // within one frame, and the sim does not move on after it.
        static SatView PausedInOrbit()
        {
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.pause);
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            return SatView.instance;
        }

        [Fact]
        public void SwitchingToOrbitAndBackPreparesTheGroundWhereTheViewReturns()
        {
            Play.NewGame();
            Play.Tap(Settings.instance.gameSettings.keyOrbital);

            // The orbit looks at what the ground view showed: the camp is in the middle.
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Assert.Equal(camp, GameManager.instance.PointUnderMouse());

            // The arrow key turns the planet east; back on the ground the patch and the camera are
            // where the orbit looked.
            Input.SetKey(KeyCode.RightArrow, true);
            Play.Frames(5);
            Input.SetKey(KeyCode.RightArrow, false);
            Point aim = GameManager.instance.PointUnderMouse();
            Assert.True(aim.x > camp.x + 5, "aimed at " + aim);
            Play.Tap(Settings.instance.gameSettings.keyOrbital);

            Assert.Equal(GameManager.GameView.ground, GameManager.instance.gameView);
            Assert.Equal(aim, Ground.instance.patch.center);
            Assert.Equal(aim, GameManager.instance.groundCamera.ScreenCenter());
            Assert.Equal(aim, GameManager.instance.PointUnderMouse());
        }

        [Fact]
        public void MarkersFollowTheSimAreSelectedAndZoom()
        {
            Sim sim = NewGameWithBugs();
            // A new game's bug tiles are thin: one grows into a swarm.
            Point swarm = sim.safeListEnemies[0];
            sim.horde.AddBugs(swarm, 0, 40);
            // A nuke by the camp, and a bug attack from the city's area against a well.
            Point nukeTile = new Point(camp.x + 4, camp.y - 2);
            Unit nuke = UnitManager.instance.AddUnit(Unit.Type.nuke, nukeTile, null);
            Building well = BuildingManager.instance.AddBuilding(new Point(68, 46), Building.Type.well);
            well.Repair(well.GetBlueprint().hitpoints);
            well.FinishConstruction();
            sim.horde.AddBugs(sim.areas.GetAreaFromWorldPoint(new Point(72, 56)).groundMeeting, 0, 40f);
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsKey(well.point) && sim.safeListUnits.Contains(nuke)));
            BugAttack attack = sim.horde.LaunchBugAttack();
            SatView sat = PausedInOrbit();

            Assert.True(sat.allDone);
            Assert.Contains(swarm, sat.enemies.Keys);
            Assert.Same(sat.nukeMat, sat.units[nukeTile].meshRenderer.material);
            Assert.Equal(attack.point, Assert.Single(sat.bugAttacks).point);
            Assert.Equal(sim.simData.buildings.Keys.OrderBy(p => p.ToString()), sat.buildings.Keys.OrderBy(p => p.ToString()));
            Assert.Equal(sim.safeListUnits.Where(u => !u.IsSeatedCrew() && u.Health() != 0).Select(u => u.point).Distinct().OrderBy(p => p.ToString()),
                sat.units.Keys.OrderBy(p => p.ToString()));
            Assert.Equal(sim.safeListEnemies.Where(p => sim.horde.NumOfEnemies(p) >= sat.minBugPresence).OrderBy(p => p.ToString()),
                sat.enemies.Keys.OrderBy(p => p.ToString()));
            Point[] hives = sim.hive.AliveHivesPoints();
            Assert.NotEmpty(hives);
            Assert.Equal(hives, sat.nestObjects.Where(n => n.gameObject.activeSelf).Select(n => n.point));

            // A click on the camp in orbit selects it; its marker shows the selected material.
            ClickOrbit(camp, 0);
            Assert.Same(BuildingManager.instance.GetBuilding(camp), Select.instance.selectedBuilding);
            Assert.True(Play.RunUntil(() => sat.buildings[camp].meshRenderer.material == sat.buildingSelectedMat, 10));
            Assert.All(sat.buildings.Values.Where(b => b.point != camp), b => Assert.NotSame(sat.buildingSelectedMat, b.meshRenderer.material));

            // The wheel zooms out a level: the markers grow with it.
            Assert.Equal(sat.iconScale.x, sat.buildings[camp].transform.localScale.x, 3);
            Input.mouseScrollDelta = new Vector2(0, -1);
            Play.Frames(1);
            Assert.Equal(2, Orbital.instance.orbitalCamera.zoomLevel);
            Assert.True(Play.RunUntil(() => !SatView.zoomChanged && sat.allDone, 10));
            Assert.Equal(sat.iconScale.x * 2, sat.buildings[camp].transform.localScale.x, 3);
            Assert.All(sat.units.Values, u => Assert.Equal(u.orbitResize.baseSize * 2, u.transform.localScale.x, 3));
            // Bug markers stay only on every second tile now; they are resized in the next pass.
            Assert.All(sat.enemies.Keys, p => Assert.True(p.x % 2 == 0 && p.y % 2 == 0));
            Assert.True(Play.RunUntil(() => sat.enemies.Values.All(e => !e.orbitResize.resizeScheduled), 10));
            Assert.All(sat.enemies.Values, e => Assert.Equal(e.orbitResize.baseSize * 2, e.transform.localScale.x, 3));
        }

        [Fact]
        public void UnitsCommandedInOrbitGoToTheTileUnderTheMouse()
        {
            Sim sim = Play.NewGame();
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Unit refugee = sim.simData.units.Values.First();
            Point target = new Point(camp.x + 4, camp.y - 2);
            Assert.Equal(Biome.BiomeType.grass, Grid.instance.GetBiome(target).type);

            ClickOrbit(refugee.point, 0);
            Unit selected = Assert.Single(Select.instance.selectedUnits);
            ClickOrbit(target, 1);

            Assert.True(Play.RunUntil(() => selected.point == target));
        }

        // ---- The rules the markers keep ----

        [Fact]
        public void ThinSwarmsHaveNoMarkerAndMarkersOfRemovedThingsGo()
        {
            Sim sim = NewGameWithBugs();
            SatView sat = PausedInOrbit();

            // Below minBugPresence a bug tile has no marker; bugs added there bring one.
            Point tile = sim.safeListEnemies[0];
            Assert.True(sim.horde.NumOfEnemies(tile) < sat.minBugPresence);
            Assert.DoesNotContain(tile, sat.enemies.Keys);
            sim.horde.AddBugs(tile, 0, sat.minBugPresence);
            Play.Frames(1);
            Assert.Contains(tile, sat.enemies.Keys);

            // A demolished tent and its killed refugee lose their markers.
            Unit refugee = sim.simData.units.Values.First(u => BuildingManager.instance.GetBuilding(u.point) != null);
            Point home = refugee.point;
            Assert.Contains(home, sat.buildings.Keys);
            Assert.Contains(home, sat.units.Keys);
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.normal);
            BuildingManager.instance.Demolish(home);
            refugee.Die();
            Assert.True(Play.RunUntil(() => !sat.buildings.ContainsKey(home) && !sat.units.ContainsKey(home)));
            Assert.False(sim.simData.buildings.ContainsKey(home));
            Assert.DoesNotContain(refugee, sim.safeListUnits);
        }

        [Fact]
        public void PassesRunInBatchesUnlessShownImmediatelyAndCanBeInteruptedOrCleared()
        {
            Play.NewGame();
            SatView sat = PausedInOrbit();
            int markers = sat.buildings.Count + sat.units.Count;

            // With a batch of 4 a pass spreads over frames; Interupt ends it.
            sat.maxBatch = 4;
            Play.Frames(1);
            Assert.False(sat.allDone);
            sat.Interupt();
            Assert.True(sat.allDone);

            // An immediate pass runs to its end in one frame, and Interupt does not cut it short.
            sat.Clear();
            Assert.Empty(sat.buildings);
            Assert.Empty(sat.units);
            Assert.Empty(sat.buildingMaster.GetComponentsInChildren<SatBuilding>());
            sat.ShowImmediate();
            sat.Interupt();
            Play.Frames(1);
            Assert.True(sat.allDone);
            Assert.Equal(markers, sat.buildings.Count + sat.units.Count);
        }
    }
}
