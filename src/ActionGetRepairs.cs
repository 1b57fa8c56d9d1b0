/*
 * A unit standing next to an open building regains health at repairRate per second. If it has a
 * driver, crew[0] is healed too while below its hitpoints. The action ends only when the unit and,
 * if present, its driver are both at full health, or when the building closes.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	//named Repair and not RepairVehicle because may include a visit for other buildings
	[Serializable]
	public class ActionGetRepairs : ActionBuilding
	{
		/// <summary>
		/// Points per second; for example, a 0.1 step restores 2.5.
		/// </summary>
		public static float repairRate = 25f;

		public ActionGetRepairs(Unit unit, Building building)
		{
			type = Type.getRepairs;
			this.unit = unit;

			this.building = building;
			buildingPoint = building.point;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			if (building.status != Building.Status.open) { Complete(); return; }
			// Being adjacent is enough; the unit does not have to enter the building tile.
			if (!Point.NextTo(unit.point, building.point)) { unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this, true); return; }

			unit.Heal(stepTime * repairRate);
			if (unit.HasDriver())
			{
				if (unit.crew[0].Health() < unit.crew[0].GetBlueprint().hitpoints) unit.crew[0].Heal(stepTime * repairRate);
			}

			// If the unit is full but its driver is not, the action keeps running so the driver
			// goes on healing.
			if (unit.Health() >= unit.GetBlueprint().hitpoints)
			{
				if (unit.HasDriver())
				{
					if (unit.crew[0].Health() >= unit.crew[0].GetBlueprint().hitpoints) { Complete(); return; }
				}
				else { Complete(); return; }
			}
		}

		public override string InfoText() { return Localize.Translate("getting repairs"); }

		public override void AfterLoad() { base.AfterLoad(); }
		public override void BeforeSave() { base.BeforeSave(); }

		public override bool IsStillValid()
		{
			if (building == null || building.status != Building.Status.open) return false;
			return base.IsStillValid();
		}

	}
}
