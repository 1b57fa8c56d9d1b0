/*
 * Two xUnit tests start a new game through the Play helpers and check how techs unlock against the
 * shared SimData. Each test reads or writes data.tech, data.techProgress and
 * data.currentObjective, then steps frames with Play.Frames or Play.RunUntil. The first test
 * follows the objective sequence through an ObjectiveWait. The second locks earlier techs to watch
 * menu items, unit orders and XP respond, then sets allTechUnlocked.
 */
using System.Linq;
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TechTests
    {
        /// <summary>
        /// Gives the position of the first tech of this type in Tech.instance.techs, or -1 if none
        /// matches; currentObjective is compared against it.
        /// </summary>
        static int Index(Tech.TechType type)
        {
            return System.Array.FindIndex(Tech.instance.techs, tech => tech.type == type);
        }

        [Fact]
        public void TechsUnlockInTurnAndTheWaitObjectiveCountsItsTimer()
        {
            Sim sim = Play.NewGame();
            SimData data = sim.simData;

            // The techs with no objective unlocked when their turn came; the wait runs now.
            Assert.True(Tech.TechUnlocked(Tech.TechType.digging));
            Assert.True(Tech.TechUnlocked(Tech.TechType.liberateHouse));
            Assert.True(Tech.TechUnlocked(Tech.TechType.rags));
            Assert.Equal(1f, data.techProgress[(int)Tech.TechType.rags]);
            Tech.TechType waitType = Tech.TechType.introWaitForSecondAttack;
            ObjectiveWait wait = (ObjectiveWait)Tech.instance.GetTech(waitType).objective;
            Assert.Equal(Index(waitType), data.currentObjective);
            Assert.False(Tech.TechUnlocked(waitType));

            // It counts sim time: none while paused.
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.pause);
            // The timer is read after pausing, so five paused frames must leave it unchanged.
            float timer = wait.timer;
            Play.Frames(5);
            Assert.Equal(timer, wait.timer);
            SimManager.instance.SetGameSpeed((int)SimManager.GameSpeed.fast);
            // Progress reaches 0.5 while the tech is still locked. RunUntil's result is asserted,
            // so a condition that never comes true fails the test.
            Assert.True(Play.RunUntil(() => data.techProgress[(int)waitType] >= 0.5f));
            Assert.False(Tech.TechUnlocked(waitType));
            Assert.True(Play.RunUntil(() => Tech.TechUnlocked(waitType)));
            // Once the wait unlocks, currentObjective has moved past every index to techs.Length.
            Assert.Equal(Tech.instance.techs.Length, data.currentObjective);
            Assert.False(wait.enabled);
        }

        [Fact]
        public void WhatATechGatesOpensWhenItUnlocks()
        {
            Sim sim = Play.NewGame();
            SimData data = sim.simData;
            ConstructionMenu menu = ConstructionMenu.instance;
            ConstrFilterMatItem ragsFilter = menu.productionFilter.First(item => item != null && item.type == Mats.Type.rags);
            ConstructItem fittingStation = menu.productionBuildings.First(item => item.buildingType == Building.Type.fittingStation);

            // A game whose objectives have come to liberating houses: it and rags are locked.
            data.tech[(int)Tech.TechType.liberateHouse] = false;
            data.tech[(int)Tech.TechType.rags] = false;
            data.currentObjective = Index(Tech.TechType.liberateHouse);
            // Rags is selected as the filter, yet its item must stay inactive while rags is
            // locked.
            menu.SetFilterMat(Mats.Type.rags);
            Assert.False(ragsFilter.gameObject.activeSelf);
            Assert.False(fittingStation.gameObject.activeSelf);

            // Their turn unlocks them: the rags material and what makes things of it show.
            Play.Frames(2);
            Assert.True(Tech.TechUnlocked(Tech.TechType.rags));
            Assert.True(ragsFilter.gameObject.activeSelf);
            Assert.True(fittingStation.gameObject.activeSelf);

            // A unit sent onto a ruined city tile repairs the house.
            Unit unit = sim.simData.units.Values.First();
            Select.instance.AddUnitToSelection(unit, false);
            // The test relies on tile (66, 60) being a ruined city tile. Button 1 is pressed and
            // released in separate frames to issue the order.
            Play.MouseOver(new Point(66, 60));
            Input.SetMouseButton(1, true);
            Play.Frames(1);
            Input.SetMouseButton(1, false);
            Play.Frames(1);
            Assert.True(unit.ActionTypeScheduled(Action.Type.liberate));

            // Soldiers gain experience with the pre-tech.
            Unit recruit = UnitManager.instance.AddUnit(Unit.Type.recruit, unit.point, unit.point);
            recruit.GainXP();
            Assert.Equal(1, recruit.GetXP());

            // The all-unlocked setting opens every gate and stops the objectives.
            Tech.TechType waitType = Tech.TechType.introWaitForSecondAttack;
            Assert.False(Tech.TechUnlocked(waitType));
            // TechUnlocked turns true for the wait even though its data.tech entry is unchanged.
            data.allTechUnlocked = true;
            Assert.True(Tech.TechUnlocked(waitType));
            ObjectiveWait wait = (ObjectiveWait)Tech.instance.GetTech(waitType).objective;
            // A frame is stepped first so the setting takes effect before the timer is read.
            Play.Frames(1);
            float timer = wait.timer;
            Play.Frames(5);
            Assert.Equal(timer, wait.timer);
        }
    }
}
