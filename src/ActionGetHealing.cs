/*
 * A wounded unit follows its healer and draws health from the healer's bandageHeal pool. Healing
 * runs at ActionHeal.healingRate per second of stepTime. When the pool is spent, the healer opens
 * another bandage from its mats. The action ends when the unit reaches its blueprint hitpoints or
 * the healer has no bandages left. On completion the unit is sent back to its recorded origin.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGetHealing : ActionUnit
	{
		/// <summary>
		/// The position to return to after healing. An originX of 0 means no return move is queued.
		/// </summary>
		public float originX, originZ;

		public ActionGetHealing(Unit unit, Unit healer, float originX, float originZ)
		{
			type = Type.getHealing;
			this.unit = unit;

			actionUnit = healer;
			actionUnitID = healer.ID;
			this.originX = originX;
			this.originZ = originZ;
		}

		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			//follow the healer
			if (unit.point != actionUnit.point) { unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.high, this, true); return; }

			if (actionUnit.bandageHeal > 0f)
			{
				//take from healer
				float add = stepTime * ActionHeal.healingRate;
				// For example, a 0.1 step heals 10 points. A full pool of 1000 therefore lasts 10
				// seconds of continuous healing.
				unit.Heal(add);
				actionUnit.bandageHeal -= add;
				// When the pool empties during healing, a new bandage is opened straight away if
				// the healer has one.
				if (actionUnit.bandageHeal <= 0f)
				{
					if (actionUnit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0)
					{
						actionUnit.mats.RemoveMats(Mats.Type.bandage, 1);
						actionUnit.bandageHeal = ActionHeal.bandageHealPoints;
					}
				}
			}
			else
			{
				//healer needs another bandage
				if (actionUnit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0)
				{
					actionUnit.mats.RemoveMats(Mats.Type.bandage, 1);
					actionUnit.bandageHeal = ActionHeal.bandageHealPoints;
				}
				else
				{
					Complete(); return;
				}
			}


			// Checked after healing, so the step that reaches full health ends the action.
			if (unit.Health() >= unit.GetBlueprint().hitpoints)
			{
				Complete(); return;
			}
		}

		public override bool IsStillValid() 
		{
			//too late
			if (unit.Health() >= unit.GetBlueprint().hitpoints) return false;

			//healer out of bandages
			if (actionUnit.bandageHeal <= 0 && actionUnit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) return false;

			//healer dead
			if (actionUnit.Health() == 0) return false;

			//moved on
			if (actionUnit.CurrentActionType() != Type.none)
			{
				// A healer still counts as attending only while idle or while on an attack-move.
				// Any other current action ends this one.
				if (actionUnit.CurrentActionType() != Type.moveTo || (actionUnit.CurrentAction() as ActionMoveTo).attackMove == false) return false;
			}

			return base.IsStillValid(); 
		}

		public override string InfoText() { return Localize.Translate("get healing from") + " " + actionUnit.GetBlueprint().TranslatedNameSingular(); }

		public override void Complete()
		{
			base.Complete();
			// Returning to the origin is skipped if a moveTo is already scheduled. The move is
			// inserted at the front of the queue.
			if (!unit.ActionTypeScheduled(Type.moveTo) && originX != 0) unit.actions.Insert(0, new ActionMoveTo(unit, originX, originZ, ActionMoveTo.MovePriority.low, dependsOnIt: null, true));
		}
	}
}
