using System.Collections.Generic;
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The nuke brought to a launch pad, its rocket and blast, and the space shuttle.
    /// </summary>
    public class NukeTests
    {
        public NukeTests()
        {
            foreach (KeyCode key in new[] { KeyCode.Tab, KeyCode.M })
                Input.SetKey(key, false);
        }

        // ---- Situations, made through the game's own calls ----

        static Building Open(Sim sim, Building.Type type, Point at)
        {
            Building building = BuildingManager.instance.AddBuilding(at, type);
            Assert.True(Play.RunUntil(() => sim.simData.buildings.ContainsValue(building)));
            building.FinishConstruction();
            building.Repair(building.GetBlueprint().hitpoints);
            return building;
        }

        static Unit New(Sim sim, Unit.Type type, Point at)
        {
            Unit unit = UnitManager.instance.AddUnit(type, at, null);
            Assert.True(Play.RunUntil(() => sim.simData.units.ContainsKey(unit.ID)));
            return unit;
        }

        // A truck with its driver seated.
        static Unit Truck(Sim sim, Point at)
        {
            Unit truck = UnitManager.instance.AddUnit(Unit.Type.truck, at, null);
            UnitManager.instance.AddUnitInVehicle(Unit.Type.housekeeper, at, null, truck);
            Assert.True(Play.RunUntil(() => truck.HasDriver()));
            return truck;
        }

        // A truck with a driver and a nuke aboard, all seated.
        static Unit NukeTruck(Sim sim, Point at)
        {
            Unit truck = Truck(sim, at);
            Unit nuke = UnitManager.instance.AddUnitInVehicle(Unit.Type.nuke, at, null, truck);
            Assert.True(Play.RunUntil(() => nuke.IsSeatedCrew()));
            return truck;
        }

        static Unit FirstOf(Sim sim, Unit.Type type)
        {
            return sim.simData.units.Values.FirstOrDefault(u => u.type == type);
        }

        // ---- The jobs ----

        [Fact]
        public void ANukeInstalledOnThePadFliesToItsTargetAndDetonates()
        {
            Sim sim = Play.NewGame();
            LaunchPadBuilding pad = (LaunchPadBuilding)Open(sim, Building.Type.launchPad, new Point(66, 48));
            Building aim = Open(sim, Building.Type.well, new Point(68, 20));
            // The garage's workers make a nuke, which comes out into the truck that picks it up.
            FactoryBuilding garage = (FactoryBuilding)Open(sim, Building.Type.garage, new Point(62, 46));
            garage.storage.AddMats(Mats.Type.wood, 10);
            garage.storage.AddMats(Mats.Type.waste, 10);
            New(sim, Unit.Type.housekeeper, new Point(61, 48)).SetWorkplace(garage);
            New(sim, Unit.Type.housekeeper, new Point(63, 48)).SetWorkplace(garage);
            Unit truck = Truck(sim, new Point(62, 52));
            Assert.True(Play.RunUntil(() => garage.storage.NumOfMats(Mats.Type.nuke, MatContainer.MatAmountParam.stored) == 1, 4000));
            Play.Choose(garage.point, new[] { truck }, "Pick up supplies from garage");
            Unit nuke = null;
            Assert.True(Play.RunUntil(() => (nuke = truck.NukeInCargo()) != null && nuke.IsSeatedCrew()));
            Assert.Equal(0, garage.storage.NumOfMats(Mats.Type.nuke, MatContainer.MatAmountParam.stored));

            // The truck drives the nuke onto the pad, which is then loaded; the nuke unit is gone.
            Play.Choose(pad.point, new[] { truck }, "Install nuke");
            Assert.Same(nuke, pad.nukeOnThaWay);
            Assert.Equal(LaunchPadBuilding.LaunchStatus.nukeOnTheWay, pad.NukeStatus());
            Assert.True(Play.RunUntil(() => pad.nukeLoaded && !sim.simData.units.ContainsKey(nuke.ID) && Sim.nukes == 1));
            Assert.Null(truck.NukeInCargo());
            Assert.Equal(LaunchPadBuilding.LaunchStatus.nukeLoaded, pad.NukeStatus());

            // Without a target it waits. The truck sent off, the pad is selected and its target,
            // beyond the ground view, set in orbit with the rally point tool: the rocket takes off.
            Play.Frames(5);
            Assert.Null(FirstOf(sim, Unit.Type.rocket));
            Play.Click(new Point(62, 52), 1);
            Assert.True(Play.RunUntil(() => truck.point != pad.point));
            Play.Click(pad.point, 0);
            RallyPoint.instance.StartRally(pad);
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Point target = new Point(66, 20);
            Assert.True(Ground.instance.patch.OutOfBounds(target));
            OrbitalTests.ClickOrbit(target, 0);
            Assert.Equal(target, pad.rallyPoint);
            Assert.Same(pad, Select.instance.selectedBuilding);
            // The pad's line is among the rally lines, kept on the planet's dark side too.
            Play.Frames(1);
            Assert.True(Assert.Single(RallyPoints.instance.lines).neverHide);
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Unit rocket = null;
            Assert.True(Play.RunUntil(() => (rocket = FirstOf(sim, Unit.Type.rocket)) != null));
            Assert.False(pad.nukeLoaded);

            // Its view climbs and levels off, and follows it north.
            UnitSpawner spawner = Ground.instance.unitSpawner;
            Assert.True(Play.RunUntil(() => spawner.spawned.ContainsKey(rocket.ID)));
            UnitObject view = spawner.spawned[rocket.ID];
            RocketObjectMove flight = view.GetComponent<RocketObjectMove>();
            Assert.True(Play.RunUntil(() => flight.altitude == 10f && flight.inclination == 0f, 60));
            Assert.Equal(10f, flight.mesh.localPosition.y);
            Assert.True(view.transform.position.z < pad.point.y);

            // On arrival it detonates there: the well is flattened, the pad 28 tiles off untouched.
            Assert.True(Play.RunUntil(() => sim.simData.nukeFired && !sim.simData.units.ContainsKey(rocket.ID)));
            Assert.Equal(0f, aim.Health());
            Assert.Equal(pad.GetBlueprint().hitpoints, pad.Health());
        }

        [Fact]
        public void ANukeOnItsWayIsLoadedOnThePadAfterASaveAndLoad()
        {
            Sim sim = Play.NewGame();
            Point at = new Point(66, 48);
            Open(sim, Building.Type.launchPad, at);
            Unit truck = NukeTruck(sim, new Point(62, 52));
            Play.Choose(at, new[] { truck }, "Install nuke");

            // Saved and loaded while the truck drives: the loaded pad still waits for the nuke.
            SimManager.instance.SaveGame("nuke");
            SimManager.instance.LoadGame("nuke");
            Assert.True(Play.RunUntil(() => SimManager.instance.sim != sim));
            sim = SimManager.instance.sim;
            LaunchPadBuilding pad = (LaunchPadBuilding)sim.simData.buildings[at];
            Assert.Same(sim.simData.units[truck.ID].NukeInCargo(), pad.nukeOnThaWay);
            Assert.True(Play.RunUntil(() => pad.nukeLoaded));
        }

        [Fact]
        public void TheBlastHurtsAllInItsRadiusQueuesTheBugsAndFlashes()
        {
            Sim sim = Play.NewGame();
            Point meeting = sim.areas.GetAreaFromWorldPoint(new Point(72, 56)).groundMeeting;
            sim.horde.AddBugs(meeting, 0, 1100f);
            Assert.True(Play.RunUntil(() => sim.simData.giants.Count > 0));
            Giant giant = sim.simData.giants[0];
            Point blast = new Point(66, 50);
            Unit recruit = New(sim, Unit.Type.recruit, blast + new Point(2, 0));
            Building ramp = Open(sim, Building.Type.spaceShuttleRamp, blast + new Point(0, -15));
            float giantHealth = giant.Health();

            sim.DetonateNuke(blast);

            // Units, buildings and giants are hit at once; the bugs' damage is queued for the horde.
            Assert.Equal(0f, recruit.Health());
            Assert.Equal(ramp.GetBlueprint().hitpoints - (1f - 15f / 25f) * 1000f, ramp.Health(), 3);
            Assert.True(giant.Health() < giantHealth);
            Assert.True(sim.horde.killNuke.ContainsKey(meeting));
            Assert.True(sim.hive.nukeOff);
            Assert.True(sim.simData.nukeFired);
            Assert.Contains("ACH_NUKE", SteamIntegration.instance.unlocked);

            // On the ground near the camera the screen flashes; the next step deals the bugs' share.
            Play.Frames(1);
            Assert.True(NukeExplosion.instance.screen.gameObject.activeSelf);
            Assert.Equal("interface 10", Sound.instance.lastPlayed);
            Assert.True(Play.RunUntil(() => sim.horde.killNuke.Count == 0 && !sim.hive.nukeOff, 20));

            // In orbit a boom shows over the blast.
            Play.Tap(Settings.instance.gameSettings.keyOrbital);
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            sim.DetonateNuke(blast);
            Play.Frames(1);
            Assert.True(SatView.instance.nukeBoomMaster.childCount > 0);
        }

        [Fact]
        public void PassengersBoardTheShuttleWhichFliesThemToTheRallyPoint()
        {
            Sim sim = Play.NewGame();
            LaunchPadBuilding ramp = (LaunchPadBuilding)Open(sim, Building.Type.spaceShuttleRamp, new Point(66, 50));
            Point landing = new Point(76, 40);
            List<Unit> keepers = sim.simData.units.Values.Where(u => u.type == Unit.Type.housekeeper).Take(3).ToList();

            // They wait on the ramp, hidden, until the ramp is clicked and given its rally point.
            Play.Choose(ramp.point, keepers, "Board space shuttle");
            Assert.True(Play.RunUntil(() => ramp.OcupiedSpace() == keepers.Count));
            Play.Rally(ramp, landing);
            Unit shuttle = null;
            Assert.True(Play.RunUntil(() => (shuttle = FirstOf(sim, Unit.Type.spaceShuttle)) != null));
            Assert.Equal(keepers.Select(k => k.ID).OrderBy(id => id), shuttle.crew.Select(c => c.ID).OrderBy(id => id));
            Assert.Empty(ramp.passengers);

            // It lands at the rally point, the crew step out there and the shuttle is gone.
            Assert.True(Play.RunUntil(() => !sim.simData.units.ContainsKey(shuttle.ID)));
            Assert.All(keepers, k => Assert.Null(k.inVehicle));
            Assert.True(Play.RunUntil(() => keepers.All(k => k.actions.Count == 0 || k.CurrentActionType() != Action.Type.moveTo)));
            Assert.All(keepers, k => Assert.True(Point.Distance(k.point, landing) < 2f, k.point.ToString()));
        }

        // ---- The rules ----

        [Fact]
        public void DamageFallsOffWithDistanceAndHitsEachTargetOnceEvenAtTheMapsEdge()
        {
            Sim sim = Play.NewGame();
            // Near the top edge several samples of the blast's sweep fall in the same row of areas.
            Point blast = new Point(80, 3);
            Building near = Open(sim, Building.Type.launchPad, new Point(95, 3));
            Building far = Open(sim, Building.Type.launchPad, new Point(100, 3));
            Building outside = Open(sim, Building.Type.launchPad, new Point(106, 3));

            sim.DetonateNuke(blast);

            Assert.Equal(500f - 0.4f * 1000f, near.Health(), 3);
            Assert.Equal(500f - 0.2f * 1000f, far.Health(), 3);
            Assert.Equal(500f, outside.Health());
        }

        [Fact]
        public void ALoadedPadTakesNoSecondNukeAndAShuttleTakesNoMoreThanItsRoom()
        {
            Sim sim = Play.NewGame();
            LaunchPadBuilding pad = (LaunchPadBuilding)Open(sim, Building.Type.launchPad, new Point(66, 48));
            Unit first = NukeTruck(sim, new Point(62, 52));
            Unit second = NukeTruck(sim, new Point(64, 52));
            Play.Choose(pad.point, new[] { first }, "Install nuke");
            Assert.False(Play.Hover(pad.point, new[] { second }, "Install nuke"));
            Assert.True(Play.RunUntil(() => pad.nukeLoaded));
            Assert.False(Play.Hover(pad.point, new[] { second }, "Install nuke"));
            Assert.NotNull(second.NukeInCargo());

            // Eleven for a shuttle of ten: the nearest ten board, the last is not taken.
            LaunchPadBuilding ramp = (LaunchPadBuilding)Open(sim, Building.Type.spaceShuttleRamp, new Point(58, 50));
            List<Unit> keepers = sim.simData.units.Values.Where(u => u.type == Unit.Type.housekeeper && u.inVehicle == null).ToList();
            while (keepers.Count < LaunchPadBuilding.passangerCapacity + 1)
                keepers.Add(New(sim, Unit.Type.housekeeper, new Point(60, 52 + keepers.Count % 4)));
            Play.Choose(ramp.point, keepers, "Board space shuttle");
            Unit left = keepers.Single(k => !k.ActionTypeScheduled(Action.Type.boardSpaceShuttle));
            Assert.True(Play.RunUntil(() => ramp.OcupiedSpace() == LaunchPadBuilding.passangerCapacity));
            Assert.False(Play.Hover(ramp.point, new[] { left }, "Board space shuttle"));

            // With no rally point the full shuttle waits; given one, it leaves with the ten.
            Play.Rally(ramp, new Point(58, 40));
            Unit shuttle = null;
            Assert.True(Play.RunUntil(() => (shuttle = FirstOf(sim, Unit.Type.spaceShuttle)) != null));
            Assert.Equal(LaunchPadBuilding.passangerCapacity, shuttle.crew.Count);
            Assert.DoesNotContain(left, shuttle.crew);
        }
    }
}
