/*
 * Three tests, each starting a fresh game with Play.NewGame() and advancing it with Play.RunUntil
 * or Play.Frames before checking the sim. They cover the clock moving, areas getting meeting
 * points and houses, unit views being spawned, area coordinates wrapping at the seam, and the
 * speed buttons.
 */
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
            // The start date and step count are read first, so the checks compare against this
            // game's own values rather than fixed numbers.
            System.DateTime start = sim.simData.dateTime;
            int steps = sim.stepCount;
            // Five more steps must pass, and the date must then be later than at the start.
            Assert.True(Play.RunUntil(() => sim.stepCount >= steps + 5));
            Assert.True(sim.simData.dateTime > start);

            // The areas have their meeting points and the houses of the city tiles.
            Assert.Contains(sim.areas.areas, area => area.groundMeeting != null);
            Assert.Contains(sim.areas.areas, area => area.houses != null && area.houses.Count > 0);

            // The starting group lives in the sim, each unit with its view.
            Assert.True(Play.RunUntil(() => Ground.instance.unitSpawner.spawned.Count == sim.simData.units.Count));
            // Each view found by unit ID must hold that very unit object, not an equal copy.
            Assert.All(sim.simData.units.Values, unit => Assert.Same(unit, Ground.instance.unitSpawner.spawned[unit.ID].unit));
            Assert.Contains(sim.simData.buildings.Values, building => building.type == Building.Type.refugeeCamp);
        }

        [Fact]
        public void AreasWrapAtTheSeamAndEachCountsOnceInASearch()
        {
            // Example: adding (1,1) to the last area wraps x to 0 while y stays at areasInColumn -
            // 1, and subtracting (-1,-1) must land on the same point.
            AreaPoint last = new AreaPoint(AreaPoint.areasInRow - 1, AreaPoint.areasInColumn - 1);
            Assert.Equal(new AreaPoint(0, AreaPoint.areasInColumn - 1), last + new AreaPoint(1, 1));
            Assert.Equal(new AreaPoint(0, AreaPoint.areasInColumn - 1), last - new AreaPoint(-1, -1));

            Sim sim = Play.NewGame();
            Building west = Play.Ready(new Point(2, 56), Building.Type.smallCamp);
            Building north = Play.Ready(new Point(60, 2), Building.Type.smallCamp);
            // The camps sit 2 tiles from the left edge and the top edge; the radius-10 search must
            // return each one exactly once.
            Assert.Equal(new[] { west }, sim.areas.GetBuildings(new Point(4, 56), Building.Type.smallCamp, 10));
            Assert.Equal(new[] { north }, sim.areas.GetBuildings(new Point(60, 4), Building.Type.smallCamp, 10));
        }

        [Fact]
        public void TheSpeedButtonsPauseAndSpeedUpTheGame()
        {
            Sim sim = Play.NewGame();
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.pause);
            // The first 25 frames let the pause take effect; after that the date must not move for
            // another 25.
            Play.Frames(25);
            System.DateTime paused = sim.simData.dateTime;
            Play.Frames(25);
            Assert.Equal(paused, sim.simData.dateTime);

            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.normal);
            Play.Frames(60);
            // The normal span is measured from the paused date across 60 frames, and the fast run
            // uses the same frame count.
            System.TimeSpan normal = sim.simData.dateTime - paused;
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            System.DateTime start = sim.simData.dateTime;
            Play.Frames(60);
            // Fast must cover more than 1.5 times the normal span; on failure the message shows
            // both spans.
            Assert.True(sim.simData.dateTime - start > normal * 1.5, normal + " then fast " + (sim.simData.dateTime - start));
        }
    }
}
