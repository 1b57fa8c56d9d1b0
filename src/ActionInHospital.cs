/*
 * A patient walks to an open hospital and waits there for a free bay in the hospital's patients
 * array. It claims the bay by writing its reference and ID into the same index. It stays in the
 * bay until its health equals its blueprint hitpoints, then steps out. Complete frees the bay, and
 * the action also ends if the hospital stops being open.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionInHospital : ActionBuilding
	{
		/// <summary>
		/// Stays true until a bay is claimed; InfoText shows the waiting or treatment text from it.
		/// </summary>
		public bool isWaiting;

		public ActionInHospital(Unit unit, Building building)
		{
			type = Type.inHospital;
			this.unit = unit;

			this.building = building;
			buildingPoint = building.point;

			isWaiting = true;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			//building check
			if (building.status != Building.Status.open) { Complete(); return; }

			//next to
			if (unit.point != building.point) { unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.5f, this, true); return; }

			//enter bay
			if (isWaiting)
			{
				HospitalBuilding hospitalBuilding = building as HospitalBuilding;

				// The first empty slot is taken. If all slots are full, the unit keeps waiting and
				// tries again on the next Advance.
				for (int i = 0; i < hospitalBuilding.patients.Length; i++)
				{
					if (hospitalBuilding.patients[i] == null)
					{
						hospitalBuilding.patients[i] = unit;
						hospitalBuilding.patientIDs[i] = unit.ID;
						isWaiting = false;
						unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this, true);
						return;
					}
				}
			}

			// Equality with full hitpoints is what ends treatment.
			if (unit.Health() == unit.GetBlueprint().hitpoints)
			{
				unit.StepOut(true);
				Complete(); return;
			}
		}

		public override string InfoText() { if (isWaiting) return Localize.Translate("waiting for hospital treatment"); return Localize.Translate("receive hospital treatment"); }

		public override void AfterLoad()
		{
			base.AfterLoad();
		}
		public override void BeforeSave() { base.BeforeSave(); }

		public override bool IsStillValid()
		{
			if (building == null || building.status != Building.Status.open) return false;

			if (unit.Health() == unit.GetBlueprint().hitpoints) return false;
			return base.IsStillValid();
		}

		public override void Complete()
		{
			HospitalBuilding hospitalBuilding = building as HospitalBuilding;

			// Slots are matched by ID, and only the first matching slot is cleared. A unit that
			// never claimed a bay normally finds no match.
			for (int i = 0; i < hospitalBuilding.patients.Length; i++)
			{
				if (hospitalBuilding.patientIDs[i] == unit.ID)
				{
					hospitalBuilding.patients[i] = null;
					hospitalBuilding.patientIDs[i] = -1;
					break;
				}
			}

			base.Complete();
		}
	}
}
