/*
 * Base for actions aimed at another unit: it holds the target both as a live reference and as its
 * ID, since only the ID is serialized. BeforeSave stores the ID, AfterLoad looks the reference up
 * again, and Advance completes the action once the ID is missing from the sim's unit table.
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
	public class ActionUnit : Action
	{
		[System.NonSerialized]
		public Unit actionUnit;
		public int actionUnitID; // convert unit for serialization (as unit isnt serializeable)
		
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			if(!SimManager.instance.sim.simData.units.ContainsKey(actionUnitID))
			{
				Complete();
				return;
			}
		}
		
		public override void BeforeSave()
		{
			actionUnitID = actionUnit.ID;
		}
		
		public override void AfterLoad()
		{
			// A lookup that finds nothing only logs; the reference stays null.
			actionUnit = UnitManager.instance.GetUnit(actionUnitID);
			if(actionUnit == null)
			{
				Debug.Log("no unit");
			}
		}
		
		public override bool IsStillValid()
		{
			// Validity depends only on the target's ID still being in the sim's unit table.
			return SimManager.instance.sim.simData.units.ContainsKey(actionUnitID);
		}
	}
}
