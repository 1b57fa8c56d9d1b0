/*
 * Drives a unit to build or repair a building. While materials are missing, LookForMats picks a
 * source, either a storage building or a gather tile, and fills pickupList. Advance walks the unit
 * there, collects the materials, walks to the approach tile and adds what it carries to the
 * construction site's delivered counts. Once every material is delivered, or when the building is
 * already built and only damaged, the unit stands on the approach tile and adds hitpoints each
 * step. At full health it finishes construction and completes the matching construct action of
 * every registered constructor. Completing can chain the unit to a nearby site for constructInLine
 * blueprints.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class ActionConstruct : ActionBuilding
    {
        /// <summary>
        /// Search radius for both material searches in LookForMats: the one around the unit and the
        /// one around the building.
        /// </summary>
        [System.NonSerialized]
        public static int lookForMatRange = 50;

        /// <summary>
        /// Holds one entry per unit of material. For example, three stone become three entries.
        /// LookForMats fills it, and it is cleared after pickup, gather or delivery.
        /// </summary>
        public List<Mats.Type> pickupList;    //waht materials do we hava to bring to site
        [System.NonSerialized]
        public Areas.MatFound matSource;
        /// <summary>
        /// The tile the unit works from. It is cached so it is not re-picked every step, and it is
        /// reset to null after each delivery.
        /// </summary>
        public Point approach;
        /// <summary>
        /// Counts disposal attempts made while the unit has a workplace. On the fifth attempt
        /// everything carried is destroyed and the count restarts.
        /// </summary>
        [System.NonSerialized]
        int timesDisposed;
        /// <summary>
        /// Cycles from 0 to 5. The search around the unit runs only at 0, which is every sixth time
        /// that code is reached. The search around the building runs whenever nothing has been
        /// found.
        /// </summary>
        [System.NonSerialized]
        int searchInVain;


        public ActionConstruct(Unit unit, Building building)
        {
            this.type = Action.Type.construct;
            this.unit = unit;
            this.building = building;
            this.pickupList = new List<Mats.Type>();
            this.buildingPoint = building.point;

            // Registers the unit as a constructor. The finishing code uses this list to end every
            // builder's action together.
            if (building.constructors == null)
                building.constructors = new List<Unit>();

            if (!building.constructors.Contains(unit))
                building.constructors.Add(unit);

            approach = null;
            matSource.findResult = Areas.FindResult.notFound;
            matSource.building = null;
            matSource.gather = null;

            if (building.constructionSite != null)
            {
                building.constructionSite.passed = true;
            }
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // Cleared every step, so sound only plays on steps that actually repair or deliver.
            playingSound = false;


            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)building.type];
            
            bool allMatsDelivered = true;

            // For a site under construction, each material type's delivered count is compared with
            // the blueprint, and the first shortfall stops the scan. For a built but damaged
            // building, allMatsDelivered stays true, so repairs need no materials. A building
            // already at full hitpoints ends the action.
            if (building.status == Building.Status.underConstruction)
            {
                for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                {
                    if (building.constructionSite.delivered[i] < blueprint.ConstructionMaterials(building.point)[i])
                    {
                        allMatsDelivered = false;
                        break;
                    }
                }
            }
            else
            {
                if (building.Health() >= blueprint.hitpoints)
                {
                    Complete();
                    return;
                }
            }

            if (allMatsDelivered)
            {
                if (approach == null)
                {
                    Point p = null;

                    // Walls are worked from a neighbouring tile picked around the building
                    // relative to the unit. Other buildings are worked on their own tile. If no
                    // tile is found, the building's point is used.
                    if (building.GetBlueprint().functionWall)
                    {
                        p = Grid.Around8PointPreferNoBugs(building.point, unit.point, unit.GetBlueprint().movementType);
                    }
                    else
                    {
                        p = building.point;
                    }

                    if (p == null)
                    {
                        approach = building.point;
                    }
                    else
                    {
                        approach = p;
                    }

                }

                if (unit.point != approach)
                {
                    unit.InsertMoveTo(approach, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                    return;
                }
                else
                {
                    float hitpointsToRepair;

                    // Without a cap, the rate is hitpointConstructMultipler per second. With a
                    // cap, if reaching full hitpoints would take longer than maxConstructTime, the
                    // rate is raised to fit. For example, 1000 hitpoints at a multiplier of 10
                    // would take 100 s. If maxConstructTime is 50, the rate becomes 20 hitpoints
                    // per second instead.
                    if (blueprint.dontLimitConstructTime)
                    {
                        hitpointsToRepair = BuildingManager.hitpointConstructMultipler * stepTime;
                    }
                    else
                    {
                        hitpointsToRepair = BuildingManager.hitpointConstructMultipler * stepTime;
                        if (blueprint.hitpoints / BuildingManager.hitpointConstructMultipler > BuildingManager.maxConstructTime)
                        {
                            hitpointsToRepair = (blueprint.hitpoints / BuildingManager.maxConstructTime) * stepTime;
                        }
                    }

                    building.Repair(hitpointsToRepair);
                    playingSound = true;
                    

                    // At full health, construction is finished once.
                    if (building.Health() >= blueprint.hitpoints)
                    {
                        if (building.status == Building.Status.underConstruction)
                            building.FinishConstruction();

                        // Constructors are walked from the end because completing an
                        // ActionConstruct removes its unit from this list. Each unit's actions are
                        // also scanned from the end, and only the first construct action for this
                        // building point is completed before breaking. The list is cleared
                        // afterwards.
                        if (building.constructors != null && building.constructors.Count > 0)
                        {
                            for (int i = building.constructors.Count - 1; i >= 0; i--)
                            {
                                if (building.constructors[i].actions.Count > 0)
                                {
                                    for (int ii = building.constructors[i].actions.Count - 1; ii >= 0; ii--)//seek flipp flapp bug fix!
                                    {
                                        if (building.constructors[i].actions[ii].type == Action.Type.construct)
                                        {
                                            if ((building.constructors[i].actions[ii] as ActionConstruct).buildingPoint == this.buildingPoint)
                                            {
                                                building.constructors[i].actions[ii].Complete();
                                                break;
                                            }
                                        }
                                    }
                                }
                                
                            }
                            building.constructors.Clear();
                        }

                        Complete();
                        return;
                    }
                }

                // While materials are complete, the step always ends here, whether the unit is
                // moving or repairing. The delivery code below only runs for missing materials.
                return;
            }
            else
            {
                // Runs when the unit carries nothing the site needs, so its hands must be emptied
                // before a pickup.
                if (!unit.mats.ContainsMatForConstruction(building))
                {
                    
                    if (unit.GetWorkplace() == null)
                    {
                        // A unit with no workplace and no free room drops one junk item. If
                        // nothing can be dropped, it destroys everything it carries. It then
                        // retries on the next step.
                        if (unit.mats.TotalFreeCapacity() == 0)
                        {                            
                            if (!unit.GetRidOfOneJunkItem())
                            {
                                unit.mats.DestroyAllMats();
                            }
                            return;                            
                        }
                    }
                    else
                    {
                        // A unit with a workplace disposes of anything it carries first. The
                        // timesDisposed counter keeps this from looping forever if disposal keeps
                        // failing.
                        if (unit.mats.TotalNumOfMats() > 0)
                        {
                            unit.DisposeOfMats();
                            timesDisposed++;//fix for unit not deleting mats and just walking back and forth
                            if (timesDisposed > 4)
                            {
                                unit.mats.DestroyAllMats(); 
                                timesDisposed = 0;
                            }
                            return;
                        }
                    }

                    // A new search runs only after the previous result has been used or reset.
                    if (matSource.findResult == Areas.FindResult.notFound)
                        LookForMats();

                    // With no source or nothing to fetch, the unit still goes to the site if its
                    // materials are all delivered or on the way. Otherwise the action ends.
                    if (matSource.findResult == Areas.FindResult.notFound || pickupList.Count == 0)
                    {
                        if (building.constructionSite.AllMatsDeliveredOrComing())
                        {
                            unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this, true);
                            return;
                        }
                        else
                        {
                            Complete();
                            return;
                        }
                    }
                    else
                    {
                        // At the storage building, one unit is transferred per pickupList entry.
                        // The result is then reset, so the next step sees the carried materials
                        // and heads for the site.
                        if (matSource.findResult == Areas.FindResult.foundInBuilding)
                        {
                            if (unit.point != matSource.building.point)
                            {
                                unit.InsertMoveTo(matSource.building.point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                                return;
                            }
                            else
                            {
                                for (int i = 0; i < pickupList.Count; i++)
                                {
                                    MatContainer.TransferMats(matSource.building.storage, unit.mats, pickupList[i], 1);
                                }
                                pickupList.Clear();
                                matSource.findResult = Areas.FindResult.notFound;
                                return;
                            }
                        }
                        else if (matSource.findResult == Areas.FindResult.foundGather)
                        {
                            // Counts the entries that match the tile's biome resource and are
                            // gather resources. For example, wood, wood on a wood biome gives 2.
                            // The gather action is inserted at index 0, so it runs before this
                            // action resumes.
                            Mats.Type resource = Grid.instance.GetBiome(matSource.gather).resource;
                            int gatherAmount = 0;
                            for (int i = 0; i < pickupList.Count; i++)
                            {
                                if (resource == pickupList[i] && MatManager.instance.blueprints[(int)pickupList[i]].isGatherResource)
                                {
                                    gatherAmount++;
                                }   
                            }
                            unit.actions.Insert(0, new ActionGatherResourceFree(unit, resource, matSource.gather, gatherAmount));
                            matSource.findResult = Areas.FindResult.notFound;
                            pickupList.Clear();
                            return;
                        }
                    }
                }
            }

            // Reached only while the unit carries needed materials. It first walks to the approach
            // tile.
            if (approach == null || unit.point != approach)
            {
                Point p = null;

                if (building.GetBlueprint().functionWall)
                {
                    p = Grid.Around8PointPreferNoBugs(building.point, unit.point, unit.GetBlueprint().movementType);
                }
                else
                {
                    p = building.point;
                }

                if (p == null)
                {
                    approach = building.point;
                    unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                    return;
                }
                else
                {
                    approach = p;
                    unit.InsertMoveTo(p, ActionMoveTo.MovePriority.low, 0.4f, this, true);
                    return;
                }
            }
            
            // For each required type, the shortfall is requested from the unit, and only the count
            // actually removed is credited. For example, if 5 are required and 3 delivered, 2 are
            // requested. If only 1 comes back, delivered becomes 4.
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (blueprint.ConstructionMaterials(building.point)[i] != 0)
                {
                    int deliverMat = blueprint.ConstructionMaterials(building.point)[i] - building.constructionSite.delivered[i];
                    if (deliverMat >= 1)
                    {
                        int removed = unit.mats.RemoveMats((Mats.Type)i, deliverMat);
                        building.constructionSite.delivered[i] += removed;
                        playingSound = true;
                    }
                }
            }
            // Resetting here makes the next step recheck the delivered totals and search again for
            // whatever is still short.
            pickupList.Clear();
            matSource.findResult = Areas.FindResult.notFound;
            approach = null;
        }
        
        public override bool IsStillValid()
        {
            // Uses an exact equality with the blueprint's hitpoints.
            if (building.Health() == building.GetBlueprint().hitpoints)
                return false;

            return base.IsStillValid();
        }

        /// <summary>
        /// Fills pickupList and matSource for the first material type that still needs delivery and
        /// has a source. Once a storage building is found, later types are added from that same
        /// building, each limited by its stock and by the unit's free capacity. A gather source
        /// returns after its first type.
        /// </summary>
        void LookForMats()
        {
            pickupList.Clear();
            matSource.findResult = Areas.FindResult.notFound;
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)building.type];
            int constructInLineAmount = 0;
            if (blueprint.constructInLine)
            {
                // For buildings built in a line, nearby sites of the same type are counted, so one
                // trip can carry material for several of them.
                constructInLineAmount = SimManager.instance.sim.areas.ConstructionSites(building.point, unit.mats.capacity + 5, building.type);
            }

            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                int amount = 0;
                if (blueprint.ConstructionMaterials(building.point)[i] > 0)
                {

                    if (blueprint.constructInLine)
                    {
                        if (constructInLineAmount == 0)
                        {
                            // The amount is the requirement minus what is delivered or already
                            // coming.
                            amount = blueprint.ConstructionMaterials(building.point)[i] - building.constructionSite.DeliveredOrComingMat(i);
                        }  
                        else
                        {
                            // With nearby line sites, the amount is scaled by their count. For
                            // example, 3 sites needing 2 each gives 6.
                            amount = constructInLineAmount * blueprint.ConstructionMaterials(building.point)[i];
                        }
                    }
                    else
                    {
     
                        amount = blueprint.ConstructionMaterials(building.point)[i] - building.constructionSite.DeliveredOrComingMat(i);
                    }
                }
                
                

                if (amount >= 1)
                {
                    if (matSource.findResult == Areas.FindResult.notFound)
                    {
                        if (searchInVain == 0)
                        {
                            // The search around the unit runs first. The search around the
                            // building follows as a fallback.
                            matSource = SimManager.instance.sim.areas.LookForMaterial(unit.point, ActionConstruct.lookForMatRange, (Mats.Type)i, unit);
                        }
                        searchInVain++;
                        if (searchInVain > 5)
                            searchInVain = 0;
                    }

                    if (matSource.findResult == Areas.FindResult.notFound)
                    {
                        matSource = SimManager.instance.sim.areas.LookForMaterial(building, ActionConstruct.lookForMatRange, (Mats.Type)i, unit);
                    }

                    if (matSource.findResult != Areas.FindResult.notFound)
                    {
                        if (matSource.findResult == Areas.FindResult.foundInBuilding)
                        {
                            // The amount is clamped to what the building has available and then to
                            // the unit's free capacity. Any positive remainder registers the unit
                            // as a constructor.
                            int storedMaterial = matSource.building.storage.NumOfMats(i, MatContainer.MatAmountParam.available);
                            if (amount > storedMaterial)
                            {
                                amount = storedMaterial;
                            }
                            if (amount > unit.mats.TotalFreeCapacity())
                            {
                                amount = unit.mats.TotalFreeCapacity();
                            }
                            if (amount > 0)
                            {
                                if (building.constructors == null)
                                    building.constructors = new List<Unit>();

                                if (!building.constructors.Contains(unit))
                                    building.constructors.Add(unit);

                                for (int ii = 0; ii < amount; ii++)
                                {
                                    pickupList.Add((Mats.Type)i);
                                }
                            }
                        }

                        if (matSource.findResult == Areas.FindResult.foundGather)
                        {
                            if (amount > unit.mats.TotalFreeCapacity())
                            {
                                amount = unit.mats.TotalFreeCapacity();
                            }
                            if (amount > 0)
                            {
                                if (building.constructors == null)
                                    building.constructors = new List<Unit>();

                                if (!building.constructors.Contains(unit))
                                    building.constructors.Add(unit);
                                for (int ii = 0; ii < amount; ii++)
                                {
                                    pickupList.Add((Mats.Type)i);
                                }
                                return;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Clears the pickup list and removes the unit from the building's constructors. A null
        /// building skips straight to the base.
        /// </summary>
        public override void Complete()
        {
            pickupList.Clear();

            if (building == null)
            {
                base.Complete();
                return;
            }

            if (building.constructors != null)
                building.constructors.Remove(unit);

            // For line-built blueprints, a living unit with no other construct action queued looks
            // for another site nearby. It appends a construct action for that site if it differs
            // from this one.
            if (building.GetBlueprint().constructInLine && unit.Health() > 0)
            {
                //find new construction site
                if (!unit.ActionTypeScheduled(Action.Type.construct))
                {   
                    Building nextConstructionSite = SimManager.instance.sim.areas.FindConstructionSite(unit.point, 5, unit, building.GetBlueprint().continueConstruction);
                    
                    if (nextConstructionSite != null && nextConstructionSite.point != building.point)
                    {
                        unit.actions.Add(new ActionConstruct(unit, nextConstructionSite));
                    }
                }
            }

            // A person with no workplace and no other construct queued drops every non-supply
            // material, up to 1000 of each.
            if(!unit.ActionTypeScheduled(Action.Type.construct) && unit.GetBlueprint().isPerson && unit.GetWorkplace() == null)
            {
                for (int i = 0; i < MatManager.instance.blueprints.Length; i++)
                {
                    if (!MatManager.instance.blueprints[i].isSupply)
                    {
                        unit.mats.RemoveMats((Mats.Type)i, 1000);
                    }
                }
            }            
            base.Complete();
        }

        public override string InfoText()
        {
            // The label reads construct while the site is under construction and repair otherwise.
            if (building.status == Building.Status.underConstruction)
            {
                return Localize.Translate("construct") + " " + Localize.Translate(BuildingManager.instance.blueprints[(int)building.type].nameSingular);
            }
            else
            {
                return Localize.Translate("repair") + " " + Localize.Translate(BuildingManager.instance.blueprints[(int)building.type].nameSingular);
            }
        }

        public override void AfterLoad()
        {
            // The base reloads the building. A missing building ends the action, and a found one
            // gets a constructors list if it has none. The unit itself is not re-added to that
            // list here.
            base.AfterLoad();
            if (building != null && building.constructors == null)
            {
                building.constructors = new List<Unit>();
            }
            if (building == null)
            {
                Complete();
            }
        }
        public override void BeforeSave()
        {
            base.BeforeSave();
        }
    }
}
