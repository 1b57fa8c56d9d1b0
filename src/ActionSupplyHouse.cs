/*
 * A worker of a storage building keeps a liberated house supplied with water or food: it loads up
 * to its capacity at the workplace, walks to the house and adds its whole load to the house's
 * stock. Water deliveries repeat while the house stays below House.ResourceNeed() until Birth(1)
 * returns true, while a food delivery calls Birth(2) and always ends the action. The house
 * reference is rebuilt from housePoint after loading.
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
	public class ActionSupplyHouse : Action
	{
		/// <summary>
		/// Kept so the house can be looked up again in AfterLoad.
		/// </summary>
		private Point housePoint;
		private House house;
		private Mats.Type resource;
		
		public ActionSupplyHouse(Unit unit, House house, Mats.Type resource)
		{
			this.type = Action.Type.supplyHouse;
			this.unit = unit;
			housePoint = house.point;
			this.house = house;
			this.resource = resource;
		}
		
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);

			// A house with liberation at or below zero is no longer served.
			if(house.liberation <= 0)
			{
				Complete();
				return;
			}
			
			if(unit.GetWorkplace() == null)
			{
				Complete();
				return;
			}
			// Cast assumes the workplace is a StorageBuilding.
			StorageBuilding workplace = (StorageBuilding)unit.GetWorkplace();

			//-> go to houseyard to fetch resource
			if(resource == Mats.Type.water && house.water < House.ResourceNeed()) /* more can be stored if house is happy, depends on slots */
			{
				if(unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored) == 0)
				{
					if(workplace.storage.NumOfMats(resource, MatContainer.MatAmountParam.available) == 0)
					{
						Complete();
						return;
					}
					if(unit.point != (workplace).point)
					{
						unit.InsertMoveTo((workplace).point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
						return;
					}
					
					// Loads up to the worker's capacity and returns; the next Advance sees the
					// load and heads to the house.
					MatContainer.TransferMats(workplace.storage, unit.mats, resource, unit.mats.capacity);
					
					return;
				}
				if(unit.point != house.point)
				{
					unit.InsertMoveTo(house.point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
					return;
				}
				
				house.water = house.water + unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored);
				// Removes up to the full capacity, clearing whatever the worker carried.
				unit.mats.RemoveMats(resource, unit.mats.capacity);
				// After a water drop the action continues, returning for more, until Birth(1)
				// succeeds or the house's water reaches the need.
				if(house.Birth(1))
				{
					Complete();
					return;
				}
			}
			else if(resource == Mats.Type.food && house.food < House.ResourceNeed()) /* more can be stored if house is happy, depends on slots */
			{
				if(unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored) == 0)
				{
					if(workplace.storage.NumOfMats(resource, MatContainer.MatAmountParam.available) == 0)
					{
						Complete();
						return;
					}
					if(unit.point != (workplace).point)
					{
						unit.InsertMoveTo((workplace).point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
						return;
					}
					
					MatContainer.TransferMats(workplace.storage, unit.mats, resource, unit.mats.capacity);
					
					return;
				}
				if(unit.point != house.point)
				{
					unit.InsertMoveTo(house.point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
					return;
				}
				
				house.food = house.food + unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored);
				unit.mats.RemoveMats(resource, unit.mats.capacity);
				house.Birth(2);
				Complete();
				return;
			}
			// Reached when the resource is neither water nor food, or the house already has enough
			// of it.
			Complete();
			return;
		}
		
		public override string InfoText()
		{
			return Localize.Translate("supply house with {0}", MatManager.instance.blueprints[(int)resource].TranslatedNameSingular());
		}
		

		public override void AfterLoad()
		{
			base.AfterLoad();
			// The house is looked up again by its tile.
			house = BuildingManager.instance.GetHouse(housePoint);
		}
		
		public override void BeforeSave()
		{
			base.BeforeSave();
		}
		
		public override bool IsStillValid()
		{
			if(house == null || house.liberation <= 0)
			{
				return false;
			}
			return base.IsStillValid();
		}
		
	}
}
