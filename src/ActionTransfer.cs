/*
 * A worker at a port boards a docked ship and sends it to the building at the port's rally point.
 * The first connection to that building whose material actually transfers loads the ship, which
 * then moves to the destination's water point, deploys there and, if anything was loaded, delivers
 * it. Without a port, workers or a rally point set, the action just completes.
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
	public class ActionTransfer : ActionBuilding
	{
		public ActionTransfer(Unit unit, Building building)
		{
			this.type = Action.Type.transfer;
			this.unit = unit;
			this.building = building;
			this.buildingPoint = building.point;
		}
		
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			// The building has left the sim: the base completed this action.
			if (!base.IsStillValid()) { return; }
			
			if(unit.point != building.point)
			{
				unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this, unit.stance == Unit.Stance.defensive);
				return;
			}
			// The rally point must differ from the port tile, since it names the destination
			// building.
			if(building.type != Building.Type.port || building.workers.Count == 0 || building.rallyPoint == building.point)
			{
				Complete();
				return;
			}
			// No ship on site or no free crew seat: the action waits and retries on later steps.
			Unit boat = building.ShipOnSite();
			if(boat == null)
			{
				return;
			}
			if(boat.FreeCrewSlots() == 0)
			{
				return;
			}
			unit.BoardVehicle(boat);
			// ActionDrive goes to the front, so CurrentAction returns it and it can be marked
			// seated.
			unit.actions.Insert(0, new ActionDrive(unit, boat));
			(unit.CurrentAction() as ActionDrive).isSeated = true;
			Building destinationBuilding = BuildingManager.instance.GetBuilding(building.rallyPoint, false);
			if(destinationBuilding == null)
			{
				Complete();
				return;
			}
			StorageBuilding storageBuilding = (StorageBuilding)building;
			Mats.Type transferMatType = Mats.Type.none;
			int transferAmount = 0;
			foreach(Connection c in storageBuilding.connections)
			{
				if(c.toPoint == destinationBuilding.point)
				{
					// Loads as much of the connection's material as the ship has free; a
					// connection transferring zero is skipped.
					transferAmount = MatContainer.TransferMats(storageBuilding.storage, boat.mats, c.matType, boat.mats.TotalFreeCapacity());

					if(transferAmount > 0)
					{
						transferMatType = c.matType;
						break;
					}			
				}
			}
			boat.MoveTo(destinationBuilding.MovePoint(UnitBlueprint.MovementType.water), ActionMoveTo.MovePriority.low, this, true, unit.stance == Unit.Stance.defensive);
			// Deploy and delivery are appended after the move, so they run in order once the ship
			// arrives.
			boat.actions.Add(new ActionDeploy(boat, destinationBuilding.point, destinationBuilding.MovePoint(UnitBlueprint.MovementType.water), destinationBuilding.point));
			if(transferMatType != Mats.Type.none)
			{
				boat.actions.Add(new ActionDeliverMats(boat, destinationBuilding, ActionDeliverMats.DeliverDirection.toBuilding, transferMatType, transferAmount));
			}
			Complete();
		}
		
		public override string InfoText()
		{
			return Localize.Translate("transfer");
		}
	}
}
