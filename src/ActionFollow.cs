/*
 * Moves a unit towards a giant chosen by ID, reusing ActionMoveTo's movement with a destination
 * fixed at the giant's point when the action is created. The action completes as soon as the giant
 * is gone or dead, has moved away from that destination, or is within the unit's ranged range. A
 * caller such as ActionFightGiant then resumes and can start a fresh follow.
 */
using System;
using UnityEngine;
namespace Brinetor
{
    [Serializable]
    public class ActionFollow : ActionMoveTo
    {
        public int followID;


        /// <summary>
        /// The giant's ID is passed to the base constructor and kept in followID; a missing or dead
        /// giant completes the action before any destination is set.
        /// </summary>
        public ActionFollow(Unit unit, int index) : base(unit, index)
        {
            type = Type.follow;
            followID = index;
            this.unit = unit;
            priority = ActionMoveTo.MovePriority.low;
            Giant giant = SimManager.instance.sim.horde.giants.GetGiant(followID);
            if (giant == null)
            {
                Complete();
                return;
            }
            if (giant.Health() == 0)
            {
                Complete();
                return;
            }
            destination = giant.point;
            // The fine destination adds a SimRandom.Value01 offset to each axis of the giant's
            // tile; destination.y feeds the Z coordinate.
            destinationX = destination.x + SimRandom.Value01();
            destinationZ = destination.y + SimRandom.Value01();
            limitSpeed = 0;
        }

        override public void Advance(float stepTime)
        {
            Giant giant = SimManager.instance.sim.horde.giants.GetGiant(followID);
            if (giant == null)
            {
                Complete();
                return;
            }
            if (giant.Health() == 0)
            {
                Complete();
                return;
            }

            base.Advance(stepTime);
            // The destination is never updated, so once the giant's squared distance from it
            // exceeds 2 the follow ends. A giant one tile away diagonally gives 2 and is still
            // followed; one two tiles away gives 4 and ends it.
            if (Point.SquareDist(giant.point, destination) > 2)
            {
                Complete();
                return;
            }
            // A unit with ranged damage stops as soon as the giant is within its ranged range.
            if (unit.RangedDamage(true) > 0 && Point.Distance(unit.point, giant.point) <= unit.RangedRange())
            {
                Complete();
                return;
            }
        }

        override public string InfoText()
        {
            return Localize.Translate("move to giant");
        }
    }

}
