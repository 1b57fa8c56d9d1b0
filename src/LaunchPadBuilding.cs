using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// A launch pad for a nuke, or a ramp that space shuttle passengers board.
    /// </summary>
    [Serializable]
    public class LaunchPadBuilding : Building
    {
        public enum LaunchStatus
        {
            none,
            nukeOnTheWay,
            nukeLoaded,
        }

        /// <summary>
        /// Room on the shuttle, counted as SpaceOfUnit.
        /// </summary>
        public static int passangerCapacity = 10;

        [NonSerialized]
        public List<Unit> passengers;
        List<int> passengerIDs;
        /// <summary>
        /// The nuke a carrier is bringing here.
        /// </summary>
        [NonSerialized]
        public Unit nukeOnThaWay;
        int nukeOnThaWayID;
        public bool nukeLoaded;

        public LaunchPadBuilding(Point point, Building.Type type) : base(point, type)
        {
            passengers = new List<Unit>();
        }

        public LaunchStatus NukeStatus()
        {
            if (nukeLoaded)
            {
                return LaunchStatus.nukeLoaded;
            }
            if (nukeOnThaWay != null)
            {
                return LaunchStatus.nukeOnTheWay;
            }
            return LaunchStatus.none;
        }

        /// <summary>
        /// A unit takes one place, and its crew one place each.
        /// </summary>
        public int SpaceOfUnit(Unit unit)
        {
            int space = 1;
            if (unit.crew != null)
            {
                space += unit.crew.Count;
            }
            return space;
        }

        public int OcupiedSpace()
        {
            int space = 0;
            foreach (Unit passenger in passengers)
            {
                space += SpaceOfUnit(passenger);
            }
            return space;
        }

        public override void Advance(float stepTime)
        {
            if (status != Status.open)
            {
                return;
            }
            if (type == Building.Type.launchPad)
            {
                AdvanceLaunchPad();
            }
            else
            {
                AdvanceShuttleRamp();
            }
        }

        /// <summary>
        /// The carrier that stands on the pad hands its nuke over: the nuke unit is gone and the
        /// pad is loaded. A loaded pad launches a rocket once it has a target, its rally point
        /// away from the pad.
        /// </summary>
        void AdvanceLaunchPad()
        {
            if (nukeOnThaWay != null)
            {
                Unit carrier = nukeOnThaWay.inVehicle;
                if (carrier == null || nukeOnThaWay.Health() == 0f)
                {
                    // The nuke left its carrier or went off on the way: the pad is free again.
                    nukeOnThaWay = null;
                }
                else if (carrier.point == point)
                {
                    carrier.RemoveCrew(nukeOnThaWay);
                    SimManager.instance.sim.unitsToKill.Add(nukeOnThaWay);
                    nukeOnThaWay = null;
                    nukeLoaded = true;
                }
                else if (!carrier.ActionTypeScheduled(Action.Type.moveTo))
                {
                    // The carrier was stopped or sent elsewhere.
                    nukeOnThaWay = null;
                }
            }

            if (nukeLoaded && rallyPoint != point)
            {
                // The rocket flies without a driver (ActionMoveTo lets rockets), so its move is
                // queued directly; it detonates where the move completes.
                Unit rocket = UnitManager.instance.AddUnit(Unit.Type.rocket, point, null);
                if (rocket != null)
                {
                    rocket.actions.Add(new ActionMoveTo(rocket, rallyPoint, ActionMoveTo.MovePriority.high, null, false));
                    nukeLoaded = false;
                }
            }
        }

        /// <summary>
        /// Passengers wait on the ramp. Once the ramp has a rally point away from it and the
        /// shuttle is full, or nobody else is still on the way to board, a shuttle takes them all
        /// aboard and flies to the rally point, where they step out.
        /// </summary>
        void AdvanceShuttleRamp()
        {
            // Passengers who died or were given other orders hold no place.
            passengers.RemoveAll(p => p.Health() == 0f || Boarding(p) == null || !Boarding(p).waitingOnRamp);
            if (passengers.Count == 0 || rallyPoint == point)
            {
                return;
            }
            if (OcupiedSpace() < passangerCapacity)
            {
                foreach (Unit unit in SimManager.instance.sim.simData.units.Values)
                {
                    ActionBoardSpaceShuttle boarding = Boarding(unit);
                    if (boarding != null && !boarding.waitingOnRamp)
                    {
                        return;
                    }
                }
            }

            Unit shuttle = UnitManager.instance.AddUnit(Unit.Type.spaceShuttle, point, null);
            if (shuttle == null)
            {
                return;
            }
            foreach (Unit passenger in passengers)
            {
                passenger.ClearActions();
                passenger.BoardVehicle(shuttle);
                passenger.actions.Add(new ActionDrive(passenger, shuttle));
                (passenger.CurrentAction() as ActionDrive).isSeated = true;
            }
            passengers.Clear();
            shuttle.MoveTo(rallyPoint, ActionMoveTo.MovePriority.high, null, true, false);
        }

        ActionBoardSpaceShuttle Boarding(Unit unit)
        {
            foreach (Action action in unit.actions)
            {
                if (action.type == Action.Type.boardSpaceShuttle && (action as ActionBoardSpaceShuttle).building == this)
                {
                    return action as ActionBoardSpaceShuttle;
                }
            }
            return null;
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
            passengerIDs = new List<int>();
            foreach (Unit passenger in passengers)
            {
                passengerIDs.Add(passenger.ID);
            }
            nukeOnThaWayID = nukeOnThaWay == null ? -1 : nukeOnThaWay.ID;
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
            passengers = new List<Unit>();
            if (passengerIDs != null)
            {
                foreach (int id in passengerIDs)
                {
                    Unit passenger = UnitManager.instance.GetUnit(id);
                    if (passenger != null)
                    {
                        passengers.Add(passenger);
                    }
                }
            }
            nukeOnThaWay = UnitManager.instance.GetUnit(nukeOnThaWayID);
        }
    }
}
