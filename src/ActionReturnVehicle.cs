/*
 * A vehicle drives next to an open storage building, lets its whole crew step out onto the
 * building tile, stores one unit of its own material there if space is free, and then destroys
 * itself with 100000 damage. The action completes as soon as the building is not open.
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
	public class ActionReturnVehicle : ActionBuilding
	{
		public ActionReturnVehicle(Unit unit, Building building)
		{
			this.type = Action.Type.returnVehicle;
			this.unit = unit;
			this.building = building;
			this.buildingPoint = building.point;
		}
		
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(building.status != Building.Status.open)
			{
				Complete();
				return;
			}
			
			if(!Point.NextTo(unit.point, building.point))
			{
				// Inserts a move to a tile next to the building with this as the dependent action;
				// Advance runs again after arrival.
				unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this, true);
				return;
			}
			// The crew is copied before RemoveAllCrew so each member can still be placed and
			// stepped out.
			List<Unit> crewStepOut = new List<Unit>(unit.crew);
			unit.RemoveAllCrew();
			foreach(Unit u in crewStepOut)
			{
				u.point = building.point;
				u.StepOut(true);
			}
			StorageBuilding storageBuilding = (StorageBuilding)building;
			Mats.Type type = Mats.VehicleToMat(unit.type);
			// When storage has no free room for this material, the vehicle is still destroyed
			// without being stored.
			if(storageBuilding.storage.NumOfMats(type, MatContainer.MatAmountParam.freeStorage) > 0)
			{
				storageBuilding.storage.AddMats(type, 1);
			}
			unit.Hurt(100000);
			Complete();
			return;
		}
		
		public override string InfoText()
		{
			return Localize.Translate("Return vehicle");
		}
		
		
		public override void AfterLoad()
		{
			base.AfterLoad();
		}
		
		public override void BeforeSave()
		{
			base.BeforeSave();
		}
		
		/// <summary>
		/// Invalid once the building is gone or no longer open, before the base checks.
		/// </summary>
		public override bool IsStillValid()
		{
			if(building == null || building.status != Building.Status.open)
			{
				return false;
			}
			return base.IsStillValid();
		}
	}
}
