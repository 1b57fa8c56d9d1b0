/*
 * Tracks material deliveries to a building under construction. delivered is indexed by material
 * type, like the arrays ConstructionMaterials returns for the building's point, and the query
 * methods compare those counts, optionally plus what constructors are bringing, against the
 * required amounts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ConstructionSite
    {
        /// <summary>
        /// Not serialized, so after loading it holds null until set again.
        /// </summary>
        [System.NonSerialized]
        public Building building;
        public bool passed;
        public int[] delivered;
        public ConstructionSite(Building building)
        {
            this.building = building;
            delivered = new int[MatManager.NumOfMatTypes()];
        }
        /// <summary>
        /// Ratio of delivered to needed, each summed over all material types. Example: 3 of 4 wood
        /// and 1 of 4 stone give 4/8 = 0.5, so a surplus of one type can offset another's
        /// shortfall.
        /// </summary>
        public float DeliveredPercentage()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();
            float neededSum = 0;
            float deliveredSum = 0;
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                neededSum += blueprint.ConstructionMaterials(building.point)[i];
                deliveredSum += this.delivered[i];
            }
            return deliveredSum / neededSum;
        }
        /// <summary>
        /// Only types with a positive requirement are checked, against delivered plus in-transit
        /// amounts from DeliveredOrComingMat.
        /// </summary>
        public bool AllMatsDeliveredOrComing()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (blueprint.ConstructionMaterials (building.point) [i] > 0 && DeliveredOrComingMat(i) < blueprint.ConstructionMaterials(building.point)[i])
                {
                    return false;
                }
            }
            return true;
        }
        public bool AllMatsDelivered()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (this.delivered[i] < blueprint.ConstructionMaterials(building.point)[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Once delivery alone covers the need, it returns delivered as is. Otherwise it adds, for
        /// each constructor with a construct action aimed at this building, the stored amount
        /// carried plus one per matching pickupList entry. It also adds the amount of any
        /// gatherResourceFree action of that type. Example: need 10, delivered 6, one constructor
        /// carrying 2 with one matching pickup gives 9. A null constructors list is replaced with
        /// an empty one.
        /// </summary>
        public int DeliveredOrComingMat(int i)
        {
            int deliveredC = this.delivered[i];
            if (delivered[i] >= building.GetBlueprint().ConstructionMaterials(building.point)[i])
            {
                return delivered[i];
            }
            if (building.constructors == null)
            {
                building.constructors = new List<Unit>();
                return deliveredC;
            }
            foreach (Unit u in building.constructors)
            {
                foreach (Action action in u.actions)
                {
                    if (action.type == Action.Type.construct)
                    {
                        ActionConstruct constr = action as ActionConstruct;
                        if (constr.building == building)
                        {
                            deliveredC += u.mats.NumOfMats(i, MatContainer.MatAmountParam.stored);
                            foreach (Mats.Type t in constr.pickupList)
                            {
                                if ((int) t == i)
                                {
                                    deliveredC += 1;
                                }
                            }
                        }
                    }
                    if (action.type == Action.Type.gatherResourceFree)
                    {
                        ActionGatherResourceFree gath = action as ActionGatherResourceFree;
                        if ((int) gath.matType == i)
                        {
                            deliveredC += gath.amount;
                        }
                    }
                }
            }
            return deliveredC;
        }
    }
}
