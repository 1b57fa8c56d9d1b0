/*
 * A medic heals an adjacent patient from a per-unit bandageHeal pool. The constructor sets the
 * patient's medic to this unit, and Complete clears it. When the pool is empty, the medic opens a
 * bandage from its mats. With none carried, it first fetches bandages from its workplace storage
 * or from a building within lookForMatRange, inserting that delivery ahead of this action. Healing
 * ends when the patient reaches full hitpoints, dies, or no bandages can be found.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionHeal : ActionUnit
	{
		/// <summary>
		/// Radius passed to LookForResourceInBuildings when searching for bandages.
		/// </summary>
		public static int lookForMatRange = 20;
		[NonSerialized] public static float healingRate = 100f;
		/// <summary>
		/// With healingRate 100, one bandage gives 10 seconds of healing.
		/// </summary>
		[NonSerialized] public static float bandageHealPoints = 1000f;
		[NonSerialized] public static int vehicleSearchWoundedRadius = 8;

		public ActionHeal(Unit unit, Unit patient)
		{
			type = Type.heal;
			this.unit = unit;

			actionUnit = patient;
			actionUnitID = patient.ID;
			actionUnit.medic = unit;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			//have enough bandages
			if (unit.bandageHeal <= 0)
			{
				if (unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
				{
					if (unit.mats.TotalFreeCapacity() == 0) { unit.DisposeOfMats(); return; } //may be carrying other type of resource

					StorageBuilding storage = null;
					// The workplace is preferred when it is a storage building with bandages
					// available; otherwise the area search runs.
					if (unit.GetWorkplace() != null && unit.GetWorkplace() is StorageBuilding && (unit.GetWorkplace() as StorageBuilding).storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.available) > 0)
					{
						storage = unit.GetWorkplace() as StorageBuilding;
					}

					if (storage == null)
					{
						SimManager.instance.sim.areas.LookForResourceInBuildings(unit.point, lookForMatRange, Mats.Type.bandage, out storage);
					}

					if (storage == null) { Complete(); return; }

					// The fetch asks for as many bandages as the unit has free capacity for.
					unit.actions.Insert(0, new ActionDeliverMats(unit, storage, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.bandage, unit.mats.TotalFreeCapacity()));
					return;
				}

				// A carried bandage is used up to refill the pool before the medic moves to the
				// patient.
				unit.mats.RemoveMats(Mats.Type.bandage, 1);
				unit.bandageHeal = bandageHealPoints;
			}

			//away from patient
			if (!Point.NextTo(unit.point, actionUnit.point)) { unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.low, 0.5f, this, true); return; }

			float add = stepTime * healingRate;
			actionUnit.Heal(add);
			unit.bandageHeal -= add;
			// The pool is clamped at zero; the next Advance then opens a new bandage.
			if (unit.bandageHeal < 0) unit.bandageHeal = 0;

			if (actionUnit.Health() >= actionUnit.GetBlueprint().hitpoints)
			{
				Complete(); return;
			}
		}

		public override bool IsStillValid()
		{
			if (actionUnit.Health() >= actionUnit.GetBlueprint().hitpoints) return false;
			// A patient at or below zero health ends the action.
			if (actionUnit.Health() <= 0) return false;
			return base.IsStillValid();
		}

		/// <summary>
		/// The remaining pool is floored to a whole number for display.
		/// </summary>
		public override string InfoText() { return Localize.Translate("heal {0} (bandage left {1})", actionUnit.GetBlueprint().TranslatedNameSingular(), ((int)MathF.Floor(unit.bandageHeal)).ToString()); }

		public override void Complete()
		{
			actionUnit.medic = null;
			base.Complete();
		}
	}
}
