/*
 * A unit walks onto a storage building, moves all its stored materials, with each type's enabled
 * flag and limit, into a new containerCargo unit that boards the walker, then demolishes the
 * building.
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
	public class ActionPickupContainer : ActionBuilding
	{
		public ActionPickupContainer(Unit unit, Building building)
		{
			this.type = Action.Type.pickupContainer;
			this.unit = unit;
			this.building = building;
			this.buildingPoint = building.point;
		}
		
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			// The building has left the sim: the base completed this action.
			if (!base.IsStillValid()) { return; }
			
			// The move is inserted ahead of this action with this as dependsOnIt, so an
			// unreachable building completes this action too; Advance runs again once the move
			// finishes.
			if(unit.point != building.point)
			{
				unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this, unit.stance == Unit.Stance.defensive);
				return;
			}


			//take container
			StorageBuilding storageBuilding = (StorageBuilding)building;
			// Cast assumes the building is a StorageBuilding; the cargo unit starts on the
			// worker's tile.
			Unit newUnit = UnitManager.instance.AddUnit(Unit.Type.containerCargo, unit.point, null);
			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				Mats.Type type = (Mats.Type)i;
				int amount = storageBuilding.storage.NumOfMats(type, MatContainer.MatAmountParam.stored);
				// Enabled flag and limit are copied before adding, so the amounts are taken under
				// the source building's settings.
				newUnit.mats.enabled[i] = storageBuilding.storage.enabled[i];
				newUnit.mats.ForceLimit(i, storageBuilding.storage.GetLimit(i));
				newUnit.mats.AddMats(type, amount);
				storageBuilding.storage.RemoveMats(type, amount);
			}
			// The cargo unit boards the walking unit, which acts as its vehicle.
			newUnit.BoardVehicle(unit);
			BuildingManager.instance.Demolish(building.point);
			Complete();
			return;
		}
		
		public override string InfoText()
		{
			return Localize.Translate("load container");
		}
	}
}
