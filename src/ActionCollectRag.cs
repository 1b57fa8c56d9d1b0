/*
 * Sends a unit to a house whose liberation is above zero and builds up the house's rag timer while
 * the unit stands there. Each time the timer passes House.ragProductionTime, the unit gains one
 * rag. When the unit is full, it queues a delivery to its workplace and ends. The action also ends
 * if the house is missing or not liberated, the workplace is not a storage building, or that
 * storage has no free room for rags.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionCollectRag : Action
    {
        public Point housePoint;
        /// <summary>
        /// Not restored by the constructor after loading. AfterLoad finds the house again from
        /// housePoint.
        /// </summary>
        House house;

        public ActionCollectRag(Unit unit, House house)
        {
            this.type = Action.Type.collectRag;
            this.unit = unit;
            this.housePoint = house.point;
            this.house = house;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
                        
            if (house == null)
            {
                Complete();
                return;
            }

            if (house.liberation <= 0f)
            {
                Complete();
                return;
            }

            StorageBuilding workBuilding = unit.GetWorkplace() as StorageBuilding;
            if (workBuilding == null)
            {
                Complete();
                return;
            }

            // Collecting stops once the workplace has no free room for rags, so the unit never
            // carries rags it cannot deliver.
            if (workBuilding.storage.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.freeStorage) == 0)
            {
                Complete();
                return;
            }

            if (unit.point != house.point)
            {
                unit.InsertMoveTo(house.point, ActionMoveTo.MovePriority.low, this, true);
                return;
            }
            else
            {
                // The timer grows while the unit stands on the house. For example, if
                // ragProductionTime were 2 with steps of 0.5, the fourth step reaches exactly 2,
                // which is not greater. The fifth step reaches 2.5, yields one rag and resets the
                // timer to 0.
                house.ragProduction += stepTime;
                if (house.ragProduction > House.ragProductionTime)
                {
                    house.ragProduction = 0f;
                    unit.mats.AddMats(Mats.Type.rags, 1);
                    if (unit.mats.TotalFreeCapacity() == 0)
                    {
                        // The delivery is appended after the current actions and carries every rag
                        // stored. Complete then removes this action, so the delivery runs next.
                        unit.actions.Add(new ActionDeliverMats(unit, workBuilding, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.rags, unit.mats.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.stored)));
                        Complete();
                    }
                }
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("collect rag");
        }
        
        public override void AfterLoad()
        {
            base.AfterLoad();
            house = BuildingManager.instance.GetHouse(housePoint);
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }   
        
        public override bool IsStillValid()
        {
            if (house == null)
                return false;

            if (house.liberation <= 0f)
                return false;

            // A running timer on the house makes the action invalid. The check only passes while
            // the timer is at zero.
            if (house.ragProduction != 0f)
                return false;

            return base.IsStillValid();
        }

        /// <summary>
        /// Resets the house timer so partial progress is dropped and the house passes the timer
        /// check again.
        /// </summary>
        public override void Complete()
        {
            if (house != null)
            {
                house.ragProduction = 0f;
            }
            base.Complete();
        }
    }
}
