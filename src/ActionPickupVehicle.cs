/*
 * A worker walks to a storage building, takes one stored vehicle usable by its unit type, spawns
 * it and boards it as driver. The worker's workplace moves to the vehicle when the building allows
 * that vehicle type, the worker's queue is replaced by a single seated ActionDrive, and a vehicle
 * without workplace is sent out to the rally point or to a random neighbouring ground tile. A
 * selected worker is swapped for the vehicle in the selection.
 */
using System;
using System.Collections.Generic;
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
	public class ActionPickupVehicle : ActionBuilding
	{
		public ActionPickupVehicle(Unit unit, Building building)
		{
			this.type = Action.Type.pickupVehicle;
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


			StorageBuilding storageBuilding = (StorageBuilding)building;
			Unit.Type vehicleType = storageBuilding.VehicleStored(unit.type);
			// No matching vehicle in stock ends the action without spawning.
			if(vehicleType == Unit.Type.none)
			{
				Complete();
				return;
			}
			Point spawnPoint;
			// Buildings on a water edge spawn the vehicle at their water move point, and the
			// worker is placed there too so it can board.
			if(storageBuilding.GetBlueprint().buildOnEdge == Biome.BiomeType.water)
			{
				spawnPoint = storageBuilding.MovePoint(UnitBlueprint.MovementType.water);
				unit.point = spawnPoint; //send worker to land first
			}
			else
			{
				spawnPoint = storageBuilding.point;
			}
			Unit vehicleUnit = UnitManager.instance.AddUnit(vehicleType, spawnPoint, null);
			SimManager.instance.sim.simData.vehiclesBorn++;
			// One unit of the vehicle's material is taken from storage for the spawned vehicle.
			storageBuilding.storage.RemoveMats(Mats.VehicleToMat(vehicleType), 1);
			unit.BoardVehicle(vehicleUnit);
			if(unit.GetWorkplace() != null)
			{
				Building vehicleWorkspace = unit.GetWorkplace();
				unit.SetWorkplace(null);
				// The workplace is cleared from the worker either way, but only passed on if the
				// vehicle type is an allowed worker.
				if(vehicleWorkspace.GetBlueprint().allowedWorkers.Contains(vehicleUnit.type))
				{
					vehicleUnit.SetWorkplace(vehicleWorkspace);
				}
			}
			// After clearing, ActionDrive is the only action, so CurrentAction returns it and
			// isSeated can be set.
			unit.ClearActions();
			unit.actions.Add(new ActionDrive(unit, vehicleUnit));
			(unit.CurrentAction() as ActionDrive).isSeated = true;
			if(vehicleUnit.GetWorkplace() == null)
			{
				if(storageBuilding.rallyPoint != storageBuilding.point)
				{
					vehicleUnit.RallyTo(storageBuilding.rallyPoint, true);
					vehicleUnit.InsertMoveTo(storageBuilding.point, ActionMoveTo.MovePriority.low, null, true);
				}
				else if(storageBuilding.GetBlueprint().buildOnEdge == Biome.BiomeType.none)
				{
					Point destinationGround = storageBuilding.point;
					// Falls back to the building tile when no random neighbour is returned.
					Point destinationGroundSelect = Grid.Around8PointRandom(storageBuilding.point, UnitBlueprint.MovementType.ground);
					if(destinationGroundSelect != null)
					{
						destinationGround = destinationGroundSelect;
					}
					vehicleUnit.MoveTo(destinationGround, ActionMoveTo.MovePriority.low, 0.5f, null, true, true);
					vehicleUnit.InsertMoveTo(storageBuilding.point, ActionMoveTo.MovePriority.low, null, true);
				}
			}
			// Keeps selection on the same piece: the driver leaves it and the vehicle joins it.
			if(Select.instance.selectedUnits.Contains(unit))
			{
				Select.instance.selectedUnits.Remove(unit);
				Select.instance.selectedUnits.Add(vehicleUnit);
			}
			Complete();
		}
		
		public override string InfoText()
		{
			return Localize.Translate("board vehicle");
		}
	}
}
