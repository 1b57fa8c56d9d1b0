using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Rally points, the overlays and route arrows, the path debugger and the small views and
    /// effects of the ground view.
    /// </summary>
    public class GroundViewTests
    {
        // West of the camp, on open ground; the lake's shore is three tiles further west.
        static readonly Point MarketPoint = new Point(57, 55);
        static readonly Point RallyTarget = new Point(57, 62);
        static readonly Point Lake = new Point(53, 60);

        public GroundViewTests()
        {
            // A test that failed half way must not leave a button held for the next one.
            foreach (KeyCode key in new[] { KeyCode.Escape, KeyCode.H, KeyCode.Mouse0, KeyCode.Mouse1 })
                Input.SetKey(key, false);
        }

        static Transform RallyLineQuad()
        {
            return RallyPoint.instance.line2;
        }

        // The scene object of that name (the scene's objects are children of one root).
        static T InScene<T>(string name) where T : Component
        {
            return SimManager.instance.transform.parent.Find(name).GetComponent<T>();
        }

        // ---- Rally points ----

        [Fact]
        public void RallyPointSetByClickSendsIdleUnitsThereAndShowsItsLine()
        {
            Play.NewGame();
            Building market = Play.Ready(MarketPoint, Building.Type.marketplace);
            Play.Click(MarketPoint, 0);
            Assert.Same(market, Select.instance.selectedBuilding);
            Unit idle = UnitManager.instance.AddUnit(Unit.Type.recruit, MarketPoint + new Point(1, 0), null);

            // The building panel's button, then the mouse over open ground: the marker and line follow.
            RallyPoint.instance.StartRally(market);
            Play.MouseOver(RallyTarget);
            Play.Frames(1);
            Assert.Equal(GameCursor.CursorType.setRally, GameCursor.instance.shown);
            Assert.True(RallyPoint.instance.line.gameObject.activeSelf);
            Assert.Equal(7f, RallyLineQuad().localScale.y, 3);

            Play.Click(RallyTarget, 0);
            Assert.Equal(RallyTarget, market.rallyPoint);
            Assert.Equal(RallyPoint.RallyMode.off, RallyPoint.instance.rallyMode);
            // The click set the rally point and did not select anything else.
            Assert.Same(market, Select.instance.selectedBuilding);
            Assert.True(Play.RunUntil(() => Point.Distance(idle.point, RallyTarget) <= 1.5f));

            // Selected again, the building shows the line to its rally point, and its rally line is
            // kept among the rally buildings' lines.
            Play.Click(new Point(62, 52), 0);
            Play.Click(MarketPoint, 0);
            Play.Frames(2);
            Assert.Equal(RallyPoint.RallyMode.showRally, RallyPoint.instance.rallyMode);
            Assert.Equal(Grid.PointToVec3(RallyTarget) + Utils.halfVec, RallyPoint.instance.marker.position);
            Assert.Single(RallyPoints.instance.lines);
            Assert.Equal(7f, RallyPoints.instance.lines[0].quad.localScale.y, 3);

            // In the orbital view the lines are laid over the planet.
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            Assert.True(RallyPoint.instance.line.gameObject.activeSelf);
            Assert.Equal(1f, RallyLineQuad().localScale.x);
        }

        [Fact]
        public void RallyPointIsNotSetWhereUnitsCannotGoAndEscapeCancels()
        {
            Play.NewGame();
            Building market = Play.Ready(MarketPoint, Building.Type.marketplace);
            Play.Click(MarketPoint, 0);
            RallyPoint.instance.StartRally(market);

            // Over the lake: no line; a click there leaves the rally point where it was and, as it
            // selects on, ends the tool.
            Play.MouseOver(Lake);
            Play.Frames(1);
            Assert.False(RallyPoint.instance.line.gameObject.activeSelf);
            Assert.NotEqual(GameCursor.CursorType.setRally, GameCursor.instance.shown);
            Play.Click(Lake, 0);
            Play.Frames(1);
            Assert.Equal(MarketPoint, market.rallyPoint);
            Assert.Equal(RallyPoint.RallyMode.off, RallyPoint.instance.rallyMode);

            Play.Click(MarketPoint, 0);
            RallyPoint.instance.StartRally(market);
            Play.MouseOver(RallyTarget);
            Play.Frames(1);
            Play.Tap(KeyCode.Escape);
            Assert.Equal(MarketPoint, market.rallyPoint);
            Assert.Equal(RallyPoint.RallyMode.off, RallyPoint.instance.rallyMode);
            Assert.False(RallyPoint.instance.marker.gameObject.activeSelf);
        }

        [Fact]
        public void AClickedUnitsNameAndActivityShowInTheUnitPanel()
        {
            Sim sim = Play.NewGame();
            Unit archer = UnitManager.instance.AddUnit(Unit.Type.recruit, RallyTarget, null);
            archer.AddEquipment(Mats.Type.bow);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(archer.ID)));
            Play.Click(archer.point, 0);
            string text = Select.instance.unitMenu.text.text;
            Assert.StartsWith(archer.GetBlueprint().TranslatedNameSingular() + "\nActivity: ", text);
            Assert.Contains("Arrows: 0", text);
        }

        [Fact]
        public void TheArrowKeysPanTheGroundViewRoundTheSeamAndThePatchFollows()
        {
            Play.NewGame();
            GroundCamera groundCam = GameManager.instance.groundCamera;
            Point start = groundCam.ScreenCenter();
            // Left over the seam the view comes in at the map's right end, and the patch with it.
            Input.SetKey(KeyCode.LeftArrow, true);
            bool round = Play.RunUntil(() => Ground.instance.patch.center.x > start.x);
            Input.SetKey(KeyCode.LeftArrow, false);
            Assert.True(round);
            Assert.InRange(groundCam.camTarget.position.x, 0f, Grid.mapWidth);
            Assert.Equal(start.y, Ground.instance.patch.center.y);
        }

        // ---- Overlays and routes ----

        [Fact]
        public void HealthbarKeyCyclesTheUnderlineStyle()
        {
            Play.NewGame();
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.Count > 0, 20));
            Overlays overlays = Overlays.instance;
            Assert.Equal(Overlays.UnderlineStyle.health, overlays.underline);
            UnitObject view = Ground.instance.unitSpawner.spawned.Values.First();
            Assert.False(view.underline.activeSelf);

            // health -> spec -> off -> on: every unit's underline shows.
            for (int i = 0; i < 3; i++)
                Play.Tap(KeyCode.H);
            Assert.Equal(Overlays.UnderlineStyle.on, overlays.underline);
            Assert.Same(overlays.underlineSprites[1], overlays.underlineImg.sprite);
            Assert.True(view.underline.activeSelf);
        }

        [Fact]
        public void RoutesOverlayShowsDepotConnectionsAndPlottedRoutesAsArrows()
        {
            Play.NewGame();
            StorageBuilding from = (StorageBuilding)Play.Ready(new Point(57, 52), Building.Type.mediumStorage);
            StorageBuilding to = (StorageBuilding)Play.Ready(new Point(57, 48), Building.Type.mediumStorage);
            Play.Route(from, to, Mats.Type.wood);
            Play.Route(from, to, Mats.Type.stone);

            // Both connections share one route arrow, with its box.
            Assert.True(Play.RunUntil(() => LongArrows.instance.arrows.Any(a => a.active), 20));
            Play.Frames(1);
            List<LongArrow> shown = LongArrows.instance.arrows.Where(a => a.active).ToList();
            Assert.Single(shown);
            Assert.True(shown[0].box.activeSelf);
            Assert.Equal(4f, shown[0].quad.localScale.y, 3);

            // The routes button: an arrow on the ground for each connection.
            Overlays.instance.ToggleRoutes();
            Play.Frames(1);
            Assert.True(Overlays.instance.routesImg.activeSelf);
            Transform overlay = GroundMarks.instance.overlayMaster;
            Assert.Equal(2, overlay.childCount);
            Assert.Equal(Mats.Type.stone, overlay.GetChild(1).GetComponent<MatArrow>().matType);

            // A plotted long route adds its arrow after the depots' ones.
            LongArrows.instance.PlotLongRoute(from.point, new Point(70, 52), new List<Mats.Type> { Mats.Type.food }, from);
            Play.Frames(1);
            Assert.Equal(2, LongArrows.instance.arrows.Count(a => a.active));
            LongArrows.instance.HideLongPlot();
            Play.Frames(1);
            Assert.Equal(1, LongArrows.instance.arrows.Count(a => a.active));
        }

        [Fact]
        public void RoutesOverlayOffShowsNoDepotRoutes()
        {
            Play.NewGame();
            StorageBuilding from = (StorageBuilding)Play.Ready(new Point(57, 52), Building.Type.mediumStorage);
            StorageBuilding to = (StorageBuilding)Play.Ready(new Point(57, 48), Building.Type.mediumStorage);
            Play.Route(from, to, Mats.Type.wood);
            Overlays.instance.ToggleRoutes();
            Assert.True(Play.RunUntil(() => GroundMarks.instance.overlayMaster.childCount == 1, 20));

            // Off again: the ground arrows go back to their pool.
            Overlays.instance.ToggleRoutes();
            Assert.False(Overlays.instance.routesImg.activeSelf);
            Play.Frames(1);
            Assert.Equal(0, GroundMarks.instance.overlayMaster.childCount);

            // The route button: without boxes, then off (only plotted routes), then back on.
            RoutesOverlayButton button = InScene<RoutesOverlayButton>("RoutesOverlayButton");
            button.Click();
            Play.Frames(2);
            Assert.False(LongArrows.instance.arrows[0].box.activeSelf);
            button.Click();
            Play.Frames(1);
            Assert.Equal(0, LongArrows.instance.arrows.Count(a => a.active));
            button.Click();
            Play.Frames(1);
            Assert.Equal(1, LongArrows.instance.arrows.Count(a => a.active));
        }

        // ---- The path debugger ----

        [Fact]
        public void PathDebuggerShowsWhatEachModeNames()
        {
            Sim sim = Play.NewGame();
            PathDebugger debugger = InScene<PathDebugger>("PathDebugger");
            Point mouse = new Point(57, 60);
            Play.MouseOver(mouse);

            debugger.debugMode = PathDebugger.DebugMode.groundMeetingPoint;
            Play.Frames(1);
            Area area = sim.areas.GetAreaFromWorldPoint(mouse);
            Assert.True(Helpers.Shown(sim.areas.FindMeetingPoint(area, UnitBlueprint.MovementType.ground), Color.green));

            debugger.debugMode = PathDebugger.DebugMode.groundLinks;
            Play.Frames(1);
            Assert.True(Helpers.Shown(sim.areas.NearestMeetingPoint(mouse, UnitBlueprint.MovementType.ground).groundMeeting, Color.red));

            debugger.debugMode = PathDebugger.DebugMode.tileInfo;
            Play.Frames(1);
            Assert.Equal(Grid.PointToVec3(mouse), debugger.debugSphere.position);

            // A selected unit walking: its path, the step it is on in red.
            Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, new Point(57, 50), null);
            unit.MoveTo(new Point(57, 58), ActionMoveTo.MovePriority.low, 1f, null, true, true);
            Select.instance.AddUnitToSelection(unit, false);
            debugger.debugMode = PathDebugger.DebugMode.unitPath;
            Assert.True(Play.RunUntil(() => unit.CurrentAction() is ActionMoveTo move && move.path != null && move.path.Count > 0, 50));
            ActionMoveTo action = (ActionMoveTo)unit.CurrentAction();
            Play.Frames(1);
            Assert.All(action.path, p => Assert.True(Helpers.Shown(p, Color.white) || Helpers.Shown(p, Color.red)));
            Assert.Contains(action.path, p => Helpers.Shown(p, Color.red));
        }

        // ---- Effects and small views ----

        [Fact]
        public void SelectorScalesWithZoomTorchesLightAtNightEffectsReturnAndLeaksAreSwept()
        {
            Play.NewGame();

            // The wheel pulled back zooms out: the selectors grow with the camera's distance.
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.Count > 0, 20));
            Transform selector = Ground.instance.unitSpawner.spawned.Values.First().selectorObject.transform;
            Transform cam = Ground.instance.groundCam.cam.transform;
            float before = selector.localScale.x;
            Input.mouseScrollDelta = new Vector2(0, -1);
            Play.Frames(2);
            Assert.Equal(1, Ground.instance.groundCam.zoomLevel);
            Assert.True(selector.localScale.x > before);
            Assert.Equal(1f + Vector3.Distance(cam.position, selector.position) * 0.1f, selector.localScale.x, 3);

            // The game clock starts at midnight: at night the camp's torches light, five at most.
            Assert.True(SimManager.instance.sim.simData.dateTime.Hour < 6 && Patch.isNight);
            Assert.Equal(5, Ground.instance.buildingSpawner.spawned.Values.Count(b => b.GetComponentInChildren<Light>().enabled));

            // An explosion, with its scattered debris, goes back to its pool after its time.
            GameObject boom = SFXManager.instance.explosions.Request(Ground.instance.explosionMaster, new Vector3(57, 0, 52));
            Play.Frames(1);
            Assert.Equal(1, boom.GetComponentInChildren<PoolableComposite>().transform.childCount);
            Assert.True(Play.RunUntil(() => !boom.activeSelf, 100));
            Assert.Same(SFXManager.instance.explosions.transform, boom.transform.parent);

            // Unused assets are swept every ten seconds, between steps.
            int swept = Resources.unloadCount;
            Assert.True(Play.RunUntil(() => Resources.unloadCount > swept, 300));
        }
    }
}
