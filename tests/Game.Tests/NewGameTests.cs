using System.Linq;
using Brinetor;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NewGameTests
    {
        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        public static bool RunUntil(System.Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                GameScene.Frame(0.05f);
            }
            return condition();
        }

        [Fact]
        public void NewGameStartsStepsAndPopulatesTheMap()
        {
            GameScene.Build();
            GameScene.Frame(0.05f);

            Sim sim = SimManager.instance.sim;
            Assert.NotNull(sim);
            System.DateTime start = sim.simData.dateTime;
            Assert.True(RunUntil(() => sim.stepCount >= 5 && !Areas.populatingAreas));
            Assert.True(sim.simData.dateTime > start);

            // The areas have their meeting points and the houses of the city tiles.
            Assert.Contains(sim.areas.areas, area => area.groundMeeting != null);
            Assert.Contains(sim.areas.areas, area => area.houses != null && area.houses.Count > 0);

            // The starting group lives in the sim, each unit with its view.
            Assert.True(RunUntil(() => sim.simData.units.Count > 0 && Ground.instance.unitSpawner.spawned.Count == sim.simData.units.Count));
            Assert.All(sim.simData.units.Values, unit => Assert.Same(unit, Ground.instance.unitSpawner.spawned[unit.ID].unit));
            Assert.Contains(sim.simData.buildings.Values, building => building.type == Building.Type.refugeeCamp);
        }
    }
}
