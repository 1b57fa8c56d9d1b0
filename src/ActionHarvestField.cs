/*
 * A farmer harvests a grown field. The constructor writes the unit's ID into the field's farmerID,
 * and Complete resets it to -1. Advance walks the unit onto the field and adds one food. It then
 * sets growth to minus ActionWaterField.wateringTime, queues delivery of that food to the unit's
 * workplace and completes in the same call.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionHarvestField : ActionBuilding
	{
		public ActionHarvestField(Unit unit, Building building)
		{
			type = Type.harvestField;
			this.unit = unit;

			this.building = building;
			buildingPoint = building.point;
			(building as FieldBuilding).farmerID = unit.ID;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			if (building.status != Building.Status.open) { Complete(); return; }

			//next to
			if (unit.point != building.point) { unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.4f, this, true); return; }

			//harvest
			unit.mats.AddMats(Mats.Type.food, 1);
			(building as FieldBuilding).growth = -ActionWaterField.wateringTime;
			//deliver new food
			unit.actions.Add(new ActionDeliverMats(unit, unit.GetWorkplace(), ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.food, 1));
			// The delivery was appended with Add, not inserted at the front, so it runs after any
			// actions already queued.
			Complete(); 
		}

		public override string InfoText() { return Localize.Translate("harvest field"); }

		public override void AfterLoad() { base.AfterLoad(); }
		public override void BeforeSave() { base.BeforeSave(); }

		/// <summary>
		/// The action is valid only once growth has reached FieldBuilding.growTime and while the
		/// field's farmerID still names this unit; another farmer's claim invalidates it.
		/// </summary>
		public override bool IsStillValid() 
		{
			//not ready
			if ((building as FieldBuilding).growth < FieldBuilding.growTime) return false;

			//this wasn't meant for us
			if (unit.ID != (building as FieldBuilding).farmerID) return false;

			return base.IsStillValid(); 
		}

		public override void Complete()
		{
			(building as FieldBuilding).farmerID = -1;
			// farmerID is cleared before base.Complete, so the field is free to be claimed again
			// once this action ends.
			base.Complete();
		}
	}
}
