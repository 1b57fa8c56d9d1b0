/*
 * A supplier carries one ammo material to a receiving unit: if empty it inserts a delivery from
 * its storage workplace, then walks to the receiver, transfers ammo and, if the area still has
 * enemies, heads back to its workplace. IsStillValid drops the job when the receiver is dead,
 * full, idle, already holds that ammo or is served by another ammoBoy, and Complete releases the
 * ammoBoy slot if this supplier held it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;


namespace Brinetor
{
	[Serializable]
	public class ActionSupplyAmmo : ActionUnit
	{
		public static int maxSearchDist = 8; // (half) search area for ammorefill building (when on site, they have nothing to fetch there)
		private Mats.Type ammoType;
		/// <summary>
		/// Supplier's workplace tile at creation, or its own tile when it has none.
		/// </summary>
		private Point returnPoint;
		
		public ActionSupplyAmmo(Unit supplier, Unit ammoReciever, Mats.Type ammoType)
		{
			type = Action.Type.supplyAmmo;
			unit = supplier;
			actionUnit = ammoReciever;
			actionUnitID = actionUnit.ID;
			this.ammoType = ammoType;
			if(supplier.GetWorkplace() != null)
			{
				returnPoint = supplier.GetWorkplace().point;
			}
			else
			{
				returnPoint = supplier.point; //no return anyway
			}
		}
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(unit.mats.NumOfMats(ammoType, MatContainer.MatAmountParam.stored) == 0)
			{
				if(unit.GetWorkplace() == null)
				{
					Complete();
					return;
				}
				StorageBuilding workplace = (StorageBuilding)unit.GetWorkplace();
				// Nothing to fetch ends the job; otherwise a fetch sized to the receiver's total
				// free capacity runs first.
				if(workplace.storage.NumOfMats(ammoType, MatContainer.MatAmountParam.available) == 0)
				{
					Complete();
					return;
				}
				unit.actions.Insert(0, new ActionDeliverMats(unit, workplace, ActionDeliverMats.DeliverDirection.fromBuilding, ammoType, actionUnit.mats.TotalFreeCapacity()));
				return;
			}
			if(unit.point != actionUnit.point)
			{
				unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.low, 0.3f, this, true);
				return;
			}
			// Tanks, mechs and gunboats get as much as they have free capacity for; any other
			// receiver gets 1.
			int amount = 1;
			if(actionUnit.type == Unit.Type.tank || actionUnit.type == Unit.Type.mech || actionUnit.type == Unit.Type.gunboat)
			{
				amount = actionUnit.mats.TotalFreeCapacity();
			}
			MatContainer.TransferMats(unit.mats, actionUnit.mats, ammoType, amount);
			Area armedarea = SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point);
			// Returning to returnPoint is only ordered while the area's enemies are not
			// eradicated.
			if(armedarea != null && !armedarea.EnemyEradicated())
			{
				unit.MoveTo(returnPoint, ActionMoveTo.MovePriority.low, null, true, true);
			}
			Complete();
			return;
		}
		
		public override bool IsStillValid()
		{
			if(!base.IsStillValid())
			{
				return false;
			}
			if(actionUnit.Health() == 0)
			{
				return false;
			}
			if(actionUnit.mats.TotalFreeCapacity() == 0)
			{
				return false;
			}
			if(actionUnit.CurrentActionType() == Action.Type.none)
			{
				return false;
			}
			if(actionUnit.mats.NumOfMats(ammoType, MatContainer.MatAmountParam.stored) > 0)
			{
				return false;
			}
			// Only one supplier may serve a receiver: another assigned ammoBoy makes this job
			// invalid.
			if(actionUnit.ammoBoy != null && actionUnit.ammoBoy.ID != unit.ID)
			{
				return false;
			}
			return true;
		}
		
		public override void Complete()
		{
			//unassign ammoBoy if it is self
			if(actionUnit.ammoBoy != null && actionUnit.ammoBoy.ID == unit.ID)
			{
				actionUnit.ammoBoy = null;
			}
			base.Complete();
		}
		
		public override string InfoText()
		{
			return Localize.Translate("supply ammo") + " " + MatManager.instance.blueprints[(int)ammoType].TranslatedNameSingular();
		}
	}
}
