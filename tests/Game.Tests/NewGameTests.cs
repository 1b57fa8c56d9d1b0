using Brinetor;
using Xunit;

namespace Game.Tests
{
    public class NewGameTests
    {
        [Fact]
        public void NewGameStartsStepsAndPopulatesTheMap()
        {
            Sim sim = Play.NewGame();
            System.DateTime start = sim.simData.dateTime;
            int steps = sim.stepCount;
            Assert.True(Play.RunUntil(() => sim.stepCount >= steps + 5));
            Assert.True(sim.simData.dateTime > start);

            // The areas have their meeting points and the houses of the city tiles.
            Assert.Contains(sim.areas.areas, area => area.groundMeeting != null);
            Assert.Contains(sim.areas.areas, area => area.houses != null && area.houses.Count > 0);

            // The starting group lives in the sim, each unit with its view.
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.Count == sim.simData.units.Count));
            Assert.All(sim.simData.units.Values, unit => Assert.Same(unit, Ground.instance.unitSpawner.spawned[unit.ID].unit));
            Assert.Contains(sim.simData.buildings.Values, building => building.type == Building.Type.refugeeCamp);
        }
    }
}
