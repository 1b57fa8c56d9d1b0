/*
 * Walks a unit next to an open launch pad and adds it to the pad's passengers if there is room.
 * Boarding moves the unit onto the pad's point. After that the action keeps running in the waiting
 * state instead of completing. A pad that is no longer open, or that has too little space left,
 * ends the action.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionBoardSpaceShuttle : ActionBuilding
    {

        /// <summary>
        /// Serialized, so a unit already seated on the ramp stays seated after loading. Once this
        /// is true, Advance no longer adds passengers or completes.
        /// </summary>
        public bool waitingOnRamp;
        public ActionBoardSpaceShuttle(Unit unit, Building building)
        {
            this.type = Action.Type.boardSpaceShuttle;
            this.unit = unit;
            this.building = building;
            this.buildingPoint = building.point;
            this.waitingOnRamp = false;
        }
        
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // The pad has left the sim (or a save was loaded without it): the base completed
            // this action.
            if (!base.IsStillValid())
            {
                return;
            }
            
            // A pad that is no longer open cancels boarding, even for a unit already waiting on
            // it.
            if (building.status != Building.Status.open)
            {
                base.Complete();
                return;
            }

            if (!Point.NextTo(unit.point, building.point))
            {
                // A move is inserted ahead of this action and this action is passed in. The method
                // returns, so boarding is tried again on a later step.
                unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this, true);
                return;
            }

            if (!waitingOnRamp)
            {
                // Assumes the building is a LaunchPadBuilding.
                LaunchPadBuilding launchPad = building as LaunchPadBuilding;
                // Space is counted per unit. For example, with 3 occupied, a unit needing 2 and a
                // capacity of 5, the total is 5, which is not above 5, so the unit boards.
                if (launchPad.OcupiedSpace() + launchPad.SpaceOfUnit(unit) <= LaunchPadBuilding.passangerCapacity)
                {
                    launchPad.passengers.Add(unit);
                    unit.point = building.point;
                    waitingOnRamp = true;
                }
            }

            // A full pad ends the action instead of leaving the unit waiting for room.
            if (!waitingOnRamp)
                base.Complete();

            
        }

        public override string InfoText()
        {
            return Localize.Translate("entering space shuttle");
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        
        public override bool IsStillValid()
        {
            // Rejects a missing or closed pad before the base check on the sim's building table.
            if (building == null || building.status != Building.Status.open)
                return false;

            return base.IsStillValid();
        }
    }
}
