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

        public override void BeforeSave()
        {
            base.BeforeSave();
            passengerIDs = new List<int>();
            foreach (Unit passenger in passengers)
            {
                passengerIDs.Add(passenger.ID);
            }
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
        }
    }
}
