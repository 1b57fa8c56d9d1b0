/*
 * Runs a city hall that steers its first worker, the mayor, through a chosen city plan. Every few
 * seconds Advance equips a worker with a backpack and sends storage workers to fetch vehicles. It
 * then walks the plan's building order to find the first entry still missing, unmanned or
 * unfinished, and queues a construct, liberate or found-building action for the mayor. Placement
 * goes through FindLocation, which scans rings of offsets around a point and accepts a cell only
 * when ValidLocation finds it within the hall's reach and in floodPF. The integer decision field
 * records the outcome so Decision can turn it into status text, and Completion reports per-entry
 * progress for the plan checkboxes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class CityHallBuilding : Building
    {
        /// <summary>
        /// Index into CityPlans.instance.plans. It is the only field declared here that is
        /// serialized, so the chosen plan survives a save while the decision state below is rebuilt
        /// at run time.
        /// </summary>
        public int planIndex;
        [System.NonSerialized]
        private static float decisionTime = 3f;
        [System.NonSerialized]
        private FloodUnitWalkPathfinder workerSearch;
        [System.NonSerialized]
        public int decision = -1;
        [System.NonSerialized]
        private float timeToDecide;

        [System.NonSerialized]
        public Building.Type decisionBuilding;

        public CityHallBuilding(Point point, Building.Type type) : base(point, type)
        {
        }

        /// <summary>
        /// All planning runs at most once per decisionTime, and only while the hall is open and has
        /// at least one worker. The early return at zero workers is what keeps the later workers[0]
        /// accesses in range.
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (status != Building.Status.open)
            {
                return;
            }

            if (workers.Count == 0)
            {
                decision = 0;
                return;
            }
            // Example: with stepTime 0.5 the counter reaches 3 on the sixth call. It is then reset
            // to 0, so any overshoot past decisionTime is dropped rather than carried over.
            timeToDecide += stepTime;
            if (timeToDecide < decisionTime)
            {
                return;
            }

            timeToDecide = 0;
            BuildingBlueprint blueprint = GetBlueprint();

            // floodPF is built lazily with serviceReach and twice serviceReach. Every later
            // reachability check here, in ValidLocation and in Completion, is a ContainsKey lookup
            // on it.
            if (floodPF == null)
            {
                floodPF = new FloodUnitWalkPathfinder(this, blueprint.serviceReach, blueprint.serviceReach * 2, UnitBlueprint.MovementType.ground);
            }

            // All buildings within the hall's reach, used both for the backpack pass and for
            // finding the highest storage tier.
            Building[] buildings = SimManager.instance.sim.areas.GetBuildings(point, GetBlueprint().serviceReach);
            //giving every worker backpacks
            StorageBuilding fittingStation = (StorageBuilding) BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.fittingStation);
            // A fitting station with no stored backpack is treated like a missing one, and the
            // firing range is tried instead; the next check decides whether either has stock.
            if (fittingStation == null || fittingStation.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.stored) == 0)
            {
                fittingStation = (StorageBuilding) BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.firingRange);
            }
            

            if (fittingStation != null && fittingStation.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.stored) > 0)
            {
                // At most one worker per pass gets a backpack: the first person in a building
                // present in floodPF who has none and has no equip action queued. Inserting at
                // index 0 puts the equip ahead of that worker's queue, and goal ends both loops.
                for (int i = 0; i < buildings.Length; i++)
                {
                    bool goal = false;
                    if (buildings[i].workers != null && floodPF.ContainsKey(buildings[i].point))
                    {
                        for (int w = 0; w < buildings[i].workers.Count; w++)
                        {
                            if (buildings[i].workers[w].GetBlueprint().isPerson && !buildings[i].workers[w].HasEquipment(Mats.Type.backpack) && !buildings[i].workers[w].ActionTypeScheduled(Action.Type.equip))
                            {
                                buildings[i].workers[w].actions.Insert(0, new ActionEquip(buildings[i].workers[w], fittingStation));
                                goal = true;
                                break;
                            }
                        }
                    }
                    if (goal)
                    {
                        break;
                    }
                }
            }

            // The mayor is planned for only when idle. Otherwise the code looks up what it is
            // doing, in the order construct, found, liberate, anything else, and stores that as
            // decision 1 to 4 without queueing more work.
            if (workers[0].CurrentActionType() != Action.Type.none)
            {
                if (workers[0].ActionTypeScheduled(Action.Type.construct))
                {
                    foreach (Action action in workers[0].actions)
                    {
                        if (action.type == Action.Type.construct)
                        {
                            ActionConstruct constr = (ActionConstruct)action;
                            decision = 1;
                            // decisionBuilding takes the type of the first queued construct
                            // action's target.
                            decisionBuilding = constr.building.type;
                            break;
                        }
                    }
                }
                else if (workers[0].ActionTypeScheduled(Action.Type.foundBuilding))
                {
                    foreach (Action action in workers[0].actions)
                    {
                        if (action.type == Action.Type.foundBuilding)
                        {
                            ActionFoundBuilding constr = (ActionFoundBuilding)action;
                            decision = 2;
                            decisionBuilding = constr.buildingType;
                            break;
                        }
                    }
                }
                else if (workers[0].ActionTypeScheduled(Action.Type.liberate))
                {
                    decision = 3;
                }
                else
                {
                    decision = 4;
                }
                return;

            }







            // At most one of typeNeedsConstruction, typeNeedsFounding and buildingLacksWorkers is
            // set, because each assignment is followed by a break. typeBuilding holds the last
            // non-open building in floodPF met during the walk.
            Building.Type typeNeedsConstruction = Building.Type.none;
            Building typeBuilding = null;
            Building.Type typeNeedsFounding = Building.Type.none;
            Building.Type buildingLacksWorkers = Building.Type.none;
            Building.Type highestStorage = Building.Type.none;

            // Storage tier is the highest of smallCamp, mediumStorage and largeStorage found in
            // reach, compared by enum value. The declared order of those members in Building.Type
            // therefore defines the ranking.
            foreach (Building b in buildings)
            {
                if (b.type == Building.Type.smallCamp || b.type == Building.Type.mediumStorage || b.type == Building.Type.largeStorage)
                {
                    if (b.type >= highestStorage)
                    {
                        highestStorage = b.type;
                    }
                }
            }
            // Entries are checked strictly in plan order. The first one whose dependentTech is
            // still locked ends the walk, so later entries wait even if their own tech is
            // unlocked.
            for (int b = 0; b < CityPlans.instance.plans[planIndex].planOrder.Length; b++)
            {
                //check tech
                Tech.TechType neededTech = BuildingManager.instance.blueprints[(int) CityPlans.instance.plans[planIndex].planOrder[b]].dependentTech;
                if (neededTech != Tech.TechType.none && !Tech.TechUnlocked(neededTech))
                {
                    break;
                }
                //check other requirements
                Building[] buildingsInPlace = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[planIndex].planOrder[b], blueprint.serviceReach);
                Building[] buildingsOpen = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[planIndex].planOrder[b], blueprint.serviceReach, Building.Status.open);
                bool hasWorkers = false;
                bool constructed = false;
                bool hasBuilding = false;
                foreach (Building building in buildingsInPlace)
                {
                    if (floodPF.ContainsKey(building.point))
                    {
                        //getting vehicles
                        if (building.type == Building.Type.mediumStorage)
                        {
                            // Each medium storage gets at most one worker per pass sent to fetch a
                            // cart, and only when a cart maker in reach has one available. Large
                            // storages do the same with trucks from a garage. A worker with a
                            // pickup already queued is skipped.
                            for (int j = 0; j < building.workers.Count; j++)
                            {
                                if (building.workers[j].type != Unit.Type.cart && !building.workers[j].ActionTypeScheduled(Action.Type.pickupVehicle))
                                {
                                    StorageBuilding cartMaker = (StorageBuilding) BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.cartMaker);
                                    if (cartMaker != null && cartMaker.storage.NumOfMats(Mats.Type.cart, MatContainer.MatAmountParam.available) > 0)
                                    {
                                        building.workers[j].actions.Insert(0, new ActionPickupVehicle(building.workers[j], cartMaker));
                                        break;
                                    }
                                }
                            }
                        }
                        if (building.type == Building.Type.largeStorage)
                        {
                            for (int j = 0; j < building.workers.Count; j++)
                            {
                                if (building.workers[j].type != Unit.Type.truck && !building.workers[j].ActionTypeScheduled(Action.Type.pickupVehicle))
                                {
                                    StorageBuilding garage = (StorageBuilding) BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.garage);
                                    if (garage != null && garage.storage.NumOfMats(Mats.Type.truck, MatContainer.MatAmountParam.available) > 0)
                                    {
                                        building.workers[j].actions.Insert(0, new ActionPickupVehicle(building.workers[j], garage));
                                        break;
                                    }
                                }
                            }
                        }

                        // A type can appear several times in a plan, and the entry at index b is
                        // met only when more buildings of that type exist than earlier
                        // occurrences. Example: for the order house, well, house, the entry at b =
                        // 2 has one earlier house, so two houses in place are needed.
                        int amountOfBuildingsInPlan = 0;
                        for (int j = 0; j < b; j++)
                        {
                            if (CityPlans.instance.plans[planIndex].planOrder[j] == building.type)
                            {
                                amountOfBuildingsInPlan++;
                            }
                        }

                        hasBuilding = buildingsInPlace.Length > amountOfBuildingsInPlan;


                        // An open building marks the entry constructed; a non-open one becomes the
                        // construction target in typeBuilding.
                        if (building.status == Building.Status.open)
                        {
                            constructed = true;
                        }
                        else
                        {
                            typeBuilding = building;
                        }
                        if (buildingsOpen.Length < amountOfBuildingsInPlan)
                        {
                            constructed = true;
                        }
                        // A building with zero workerCapacity never needs staff, so it counts as
                        // manned.
                        if (building.GetBlueprint().workerCapacity == 0 || building.workers.Count > 0)
                        {
                            hasWorkers = true;
                        }


                    }
                    // This runs for every building in place, whether or not it is in floodPF. A
                    // lumber camp or lumberyard with no wood left within its own serviceReach is
                    // demolished during the walk.
                    if ((building.type == Building.Type.lumberCamp || building.type == Building.Type.lumberyard) && SimManager.instance.sim.areas.FindNearestResource(building, Mats.Type.wood, building.GetBlueprint().serviceReach) == null)
                    {
                        BuildingManager.instance.Demolish(building.point);
                    }
                    // Buildings that can hold workers but ask for none are set to request one.
                    if (building.desiredWorkers == 0 && building.GetBlueprint().workerCapacity > 0)
                    {
                        building.desiredWorkers = 1;
                    }
                }

                // Storage entries are skipped when a building of the same or higher tier exists,
                // so a large storage also satisfies earlier smallCamp and mediumStorage entries.
                switch (CityPlans.instance.plans[planIndex].planOrder[b])
                {
                    case Building.Type.smallCamp:
                    case Building.Type.mediumStorage:
                    case Building.Type.largeStorage:
                        if (highestStorage >= CityPlans.instance.plans[planIndex].planOrder[b])
                        {
                            continue;
                        }
                        break;
                }


                // && binds tighter than ||, so there are two separate cases. One is a missing mine
                // when HasMaterialSupplySource reports stone in reach; the other is a missing
                // junkyard when it reports waste. Either case skips the entry instead of founding
                // it.
                if (!hasBuilding && CityPlans.instance.plans[planIndex].planOrder[b] == Building.Type.mine && SimManager.instance.sim.areas.HasMaterialSupplySource(point, Mats.Type.stone, blueprint.serviceReach)
                    || !hasBuilding && CityPlans.instance.plans[planIndex].planOrder[b] == Building.Type.junkyard && SimManager.instance.sim.areas.HasMaterialSupplySource(point, Mats.Type.waste, blueprint.serviceReach))
                {
                    continue;
                }

                // The walk stops at the first entry lacking, in this order of checks, a building,
                // then workers, then completion.
                if (!hasBuilding)
                {
                    typeNeedsFounding = CityPlans.instance.plans[planIndex].planOrder[b];
                    break;
                }
                if (!hasWorkers)
                {
                    buildingLacksWorkers = CityPlans.instance.plans[planIndex].planOrder[b];
                    break;
                }
                if (!constructed)
                {
                    typeNeedsConstruction = CityPlans.instance.plans[planIndex].planOrder[b];
                    break;
                }
            }



            // Construction comes first: an ActionConstruct for typeBuilding is appended to the end
            // of the mayor's queue.
            if (typeNeedsConstruction != Building.Type.none)
            {
                workers[0].actions.Add(new ActionConstruct(workers[0], typeBuilding));
                decision = 5;
                return;
            }
            // Staffing is pursued only for types with workerCapacity above zero. If
            // HasWorkerInRange finds nobody, the mayor is sent to liberate a ruined house when
            // FindRuinedHouse returns one, and decision becomes 6 either way.
            if (buildingLacksWorkers != Building.Type.none && BuildingManager.instance.blueprints[(int) buildingLacksWorkers].workerCapacity > 0)
            {
                if (workerSearch == null)
                {
                    workerSearch = new FloodUnitWalkPathfinder(point, Construction.searchForWorkersDistance, Construction.searchForWorkersDistance, UnitBlueprint.MovementType.ground);
                }
                if (!SimManager.instance.sim.areas.HasWorkerInRange(point, workerSearch, Construction.searchForWorkersDistance, blueprint))
                {
                    House house = SimManager.instance.sim.areas.FindRuinedHouse(this, workers[0]);
                    if (house != null)
                    {
                        workers[0].actions.Add(new ActionLiberate(workers[0], house.point));
                    }
                    decision = 6;
                    return;
                }
            }

            // Reached whenever the walk set no founding type, which includes the walk ending at a
            // locked tech or running past the last entry.
            if (typeNeedsFounding == Building.Type.none)
            {
                decision = 7;
                return;
            }

            // Founding a building that will need staff first requires a worker within
            // Construction.searchForWorkersDistance. It uses the same ruined-house fallback and
            // decision 6.
            if (BuildingManager.instance.blueprints[(int) typeNeedsFounding].workerCapacity > 0)
            {
                if (workerSearch == null)
                {
                    workerSearch = new FloodUnitWalkPathfinder(point, Construction.searchForWorkersDistance, Construction.searchForWorkersDistance, UnitBlueprint.MovementType.ground);
                }
                if (!SimManager.instance.sim.areas.HasWorkerInRange(point, workerSearch, Construction.searchForWorkersDistance, blueprint))
                {
                    House house = SimManager.instance.sim.areas.FindRuinedHouse(this, workers[0]);
                    if (house != null)
                    {
                        workers[0].actions.Add(new ActionLiberate(workers[0], house.point));
                    }
                    decision = 6;
                    return;
                }
            }


            // Placement depends on the type. Lumber sites search around the hall, the marketplace
            // around the centroid of houses, a well around the first marketplace, a farm around
            // the first well, and a waste plant around the first junkyard if any. Medium and large
            // storage take the exact point of an existing smaller storage without FindLocation. A
            // well or farm with no marketplace or well in reach gets no point.
            Point pointOfBuilding = null;

            if (typeNeedsFounding == Building.Type.lumberCamp)
            {
                pointOfBuilding = FindLocation(point, typeNeedsFounding);
            }
            else if (typeNeedsFounding == Building.Type.lumberyard)
            {
                pointOfBuilding = FindLocation(point, typeNeedsFounding);
            }
            else if (typeNeedsFounding == Building.Type.marketplace)
            {
                Point centerOfHouses = CenterOfHouses();
                pointOfBuilding = FindLocation(centerOfHouses, typeNeedsFounding);
            }
            else if (typeNeedsFounding == Building.Type.well)
            {
                Building[] marketplaces = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.marketplace);
                if (marketplaces.Length != 0)
                {
                    pointOfBuilding = FindLocation(marketplaces[0].point, typeNeedsFounding);
                }
            }
            else if (typeNeedsFounding == Building.Type.wastePlant)
            {
                Building[] junkyards = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.junkyard);
                if (junkyards.Length != 0)
                {
                    pointOfBuilding = FindLocation(junkyards[0].point, typeNeedsFounding);
                }
                else
                {
                    pointOfBuilding = FindLocation(point, typeNeedsFounding);
                }
            }
            else if (typeNeedsFounding == Building.Type.farm)
            {
                Building[] wells = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.well);
                if (wells.Length != 0)
                {
                    pointOfBuilding = FindLocation(wells[0].point, typeNeedsFounding);
                }
            }
            else if (typeNeedsFounding == Building.Type.mediumStorage)
            {
                Building[] smallCampNearby = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.smallCamp);
                if (smallCampNearby.Length != 0)
                {
                    pointOfBuilding = smallCampNearby[0].point;
                }
                else
                {
                    pointOfBuilding = FindLocation(point, typeNeedsFounding);
                }
            }
            else if (typeNeedsFounding == Building.Type.largeStorage)
            {
                Building[] mediumStorageNearby = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.mediumStorage);
                if (mediumStorageNearby.Length != 0)
                {
                    pointOfBuilding = mediumStorageNearby[0].point;
                }
                else
                {
                    pointOfBuilding = FindLocation(point, typeNeedsFounding);
                }
            }
            else
            {
                pointOfBuilding = FindLocation(point, typeNeedsFounding);
            }
            // If no location was found, no action is queued. decision returns to -1 in both cases,
            // so Decision then reports stone or waste shortages instead.
            if (pointOfBuilding != null)
            {
                workers[0].actions.Add(new ActionFoundBuilding(workers[0], pointOfBuilding, typeNeedsFounding));
            }
            decision = -1;
        }

        /// <summary>
        /// Static, so it can be asked about any point before a hall stands there. It scans rings 0
        /// to serviceReach - 1 of the city hall blueprint. The result order is clay, wood, stone,
        /// waste; tree and forest both count as wood, and hill sets the stone flag.
        /// </summary>
        public static bool[] AvailableResources(Point point)
        {
            //clay, wood, stone, waste
            bool[] available = new bool[4] { false, false, false, false };
            for (int k = 0; k < BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach; k++)
            {
                for (int i = 0; i < Onions.onions[k].Length; i++)
                {
                    Point checkPoint = point + Onions.onions[k][i];
                    Biome biome = Grid.instance.GetBiome(checkPoint);
                    if (biome != null)
                    {
                        if (biome.type == Biome.BiomeType.clay)
                        {
                            available[0] = true;
                        }
                        if (biome.type == Biome.BiomeType.tree || biome.type == Biome.BiomeType.forest)
                        {
                            available[1] = true;
                        }
                        if (biome.type == Biome.BiomeType.hill)
                        {
                            available[2] = true;
                        }
                        if (biome.type == Biome.BiomeType.waste)
                        {
                            available[3] = true;
                        }
                    }
                }
            }
            return available;

        }

        /// <summary>
        /// Searches ring by ring outward, with k from 0 to the hall's serviceReach minus one, and
        /// returns the first acceptable cell or null. Within a ring, cells are drawn in random
        /// order from SimRandom and each tried offset is removed, so every cell is tried once. The
        /// list is a copy, so removals leave Onions.onions untouched, and passes caps a ring at
        /// 1000 draws.
        /// </summary>
        private Point FindLocation(Point aroundPoint, Building.Type forBuilding)
        {
            int maxDist = BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach;
            for (int k = 0; k < maxDist; k++)
            {
                int passes = 0;
                List<Point> offsets = new List<Point>(Onions.onions[k]);
                while (offsets.Count > 0)
                {
                    passes++;
                    if (passes > 1000)
                    {
                        break;
                    }
                    int j = SimRandom.Range(0, offsets.Count);
                    Point checkPoint = aroundPoint + offsets[j];
                    if (BuildingManager.instance.BuildingOnLoaction(checkPoint))
                    {
                        offsets.RemoveAt(j);
                        continue;
                    }
                    Biome biome = Grid.instance.GetBiome(checkPoint);
                    // A cell must be free and its biome listed in the blueprint's allowedTerrain.
                    // The type checks below add neighbourhood rules, and each also needs
                    // ValidLocation, which bounds the result to the hall's reach even when
                    // searching around another point.
                    if (biome != null && BuildingManager.instance.blueprints[(int) forBuilding].allowedTerrain.Contains(biome.type) && !BuildingManager.instance.BuildingOnLoaction(checkPoint))
                    {
                        // Lumber sites accept a cell when Surrounded4ByRasourceAny reports tree
                        // around it, or else forest.
                        if (forBuilding == Building.Type.lumberyard || forBuilding == Building.Type.lumberCamp)
                        {
                            if (Grid.instance.Surrounded4ByRasourceAny(checkPoint, (byte)Biome.BiomeType.tree) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                            if (Grid.instance.Surrounded4ByRasourceAny(checkPoint, (byte)Biome.BiomeType.forest) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.well ||
                                 forBuilding == Building.Type.shipyard ||
                                 forBuilding == Building.Type.port)
                        {
                            // The water, hill, waste and city checks pass the cell shifted by
                            // Grid.instance.offSet to Surrounded4ByAny, while the lumber checks
                            // pass it unshifted.
                            if (Grid.instance.Surrounded4ByAny(checkPoint + Grid.instance.offSet, (byte)Biome.BiomeType.water) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.mine)
                        {
                            if (Grid.instance.Surrounded4ByAny(checkPoint + Grid.instance.offSet, (byte)Biome.BiomeType.hill) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.junkyard)
                        {
                            if (Grid.instance.Surrounded4ByAny(checkPoint + Grid.instance.offSet, (byte)Biome.BiomeType.waste) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.marketplace)
                        {
                            if (Grid.instance.Surrounded4ByAny(checkPoint + Grid.instance.offSet, (byte)Biome.BiomeType.city) && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.farm)
                        {
                            // A farm needs more than 3 of the cells from Around8Points to be grass
                            // with no building on them. Example: 4 free grass neighbours pass, 3
                            // do not.
                            Point[] around = Grid.Around8Points(checkPoint, UnitBlueprint.MovementType.ground);
                            int farmable = 0;
                            for (int l = 0; l < around.Length; l++)
                            {
                                if (BuildingManager.instance.GetBuilding(around[l]) == null && Grid.instance.GetBiome(around[l]).type == Biome.BiomeType.grass)
                                {
                                    farmable++;
                                }
                            }
                            if (farmable > 3 && ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                        else if (forBuilding == Building.Type.fieldHospital)
                        {
                            // A field hospital needs a marketplace within 3 of the candidate.
                            if (BuildingManager.instance.FindBuildingsInRange(checkPoint, 3, Building.Type.marketplace).Length != 0)
                            {
                                if (ValidLocation(checkPoint))
                                {
                                    return checkPoint;
                                }
                            }
                        }
                        else
                        {
                            if (ValidLocation(checkPoint))
                            {
                                return checkPoint;
                            }
                        }
                    }
                    // A rejected cell is dropped so the random draw cannot pick it again.
                    offsets.RemoveAt(j);
                }
            }


            return null;
        }

        /// <summary>
        /// Accepts a point only within serviceReach of this hall by Point.Distance and present in
        /// floodPF. floodPF is built here too, because FindLocation can be reached through Decision
        /// before Advance has created it.
        /// </summary>
        private bool ValidLocation(Point point)
        {
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int) Building.Type.cityHall];

            if (Point.Distance(this.point, point) > blueprint.serviceReach)
            {
                return false;
            }
            if (floodPF == null)
            {
                floodPF = new FloodUnitWalkPathfinder(this, blueprint.serviceReach, blueprint.serviceReach * 2, UnitBlueprint.MovementType.ground);
            }

            if (!floodPF.ContainsKey(point))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Averages the coordinates of city-biome cells within the hall's reach, leaving out cells
        /// closer than a marketplace's serviceReach to any existing marketplace, so a new market is
        /// aimed at houses not yet near one. Integer division truncates: cells (2,3), (4,3) and
        /// (5,6) sum to (11,12) and give (3,4). With no counted cell it returns the hall's own
        /// point.
        /// </summary>
        private Point CenterOfHouses()
        {
            int number = 0;
            Point average = new Point(0, 0);
            int maxDist = BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach;
            int adjecent = BuildingManager.instance.blueprints[(int) Building.Type.marketplace].serviceReach;
            Building[] markets = BuildingManager.instance.FindBuildingsInRange(point, maxDist, Building.Type.marketplace);
            for (int k = 0; k < maxDist; k++)
            {
                for (int i = 0; i < Onions.onions[k].Length; i++)
                {
                    Point checkPoint = point + Onions.onions[k][i];
                    Biome biome = Grid.instance.GetBiome(checkPoint);
                    if (biome != null && biome.type == Biome.BiomeType.city)
                    {
                        if (markets.Length != 0)
                        {
                            bool adjecentM = false;
                            foreach (Building m in markets)
                            {
                                if (Point.Distance(checkPoint, m.point) < adjecent)
                                {
                                    adjecentM = true;
                                    break;
                                }
                            }
                            if (!adjecentM)
                            {
                                number++;
                                average.x += checkPoint.x;
                                average.y += checkPoint.y;
                            }
                        }
                        else
                        {
                            number++;
                            average.x += checkPoint.x;
                            average.y += checkPoint.y;
                        }
                    }
                }
            }
            if (number == 0)
            {
                return this.point;
            }
            return new Point(average.x / number, average.y / number);
        }

        /// <summary>
        /// Same averaging as CenterOfHouses, over tree and forest cells in the first maxDist rings
        /// around the hall, with the hall's point as fallback.
        /// </summary>
        private Point CenterOfTrees(int maxDist)
        {
            int number = 0;
            Point average = new Point(0, 0);
            for (int k = 0; k < maxDist; k++)
            {
                for (int i = 0; i < Onions.onions[k].Length; i++)
                {
                    Point checkPoint = point + Onions.onions[k][i];
                    Biome biome = Grid.instance.GetBiome(checkPoint);
                    if (biome != null)
                    {
                        if (biome.type == Biome.BiomeType.forest || biome.type == Biome.BiomeType.tree)
                        {
                            number++;
                            average.x += checkPoint.x;
                            average.y += checkPoint.y;
                        }
                    }
                }
            }
            if (number == 0)
            {
                return this.point;
            }
            return new Point(average.x / number, average.y / number);
        }
        /// <summary>
        /// Same as CenterOfTrees but counts forest cells only.
        /// </summary>
        private Point CenterOfForest(int maxDist)
        {
            int number = 0;
            Point average = new Point(0, 0);
            for (int k = 0; k < maxDist; k++)
            {
                for (int i = 0; i < Onions.onions[k].Length; i++)
                {
                    Point checkPoint = point + Onions.onions[k][i];
                    Biome biome = Grid.instance.GetBiome(checkPoint);
                    if (biome != null && biome.type == Biome.BiomeType.forest)
                    {
                        number++;
                        average.x += checkPoint.x;
                        average.y += checkPoint.y;
                    }
                }
            }
            if (number == 0)
            {
                return this.point;
            }
            return new Point(average.x / number, average.y / number);
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
        }
        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        public override string Warning()
        {
            return base.Warning();
        }
        /// <summary>
        /// Turns the decision code into localized status text. For -1 it checks whether a mine or
        /// junkyard could be placed or its material is already supplied. FindLocation draws from
        /// SimRandom, so each such call also advances that generator. Codes with no message, and -1
        /// with both checks passing, give an empty string.
        /// </summary>
        public string Decision()
        {
            if (decision == -1)
            {
                if (FindLocation(point, Building.Type.mine) == null && !SimManager.instance.sim.areas.HasMaterialSupplySource(point, Mats.Type.stone, BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach))
                {
                    return Localize.Translate("Can not enter Stone Age! No stone deposits in the area!");
                }
                if (FindLocation(point, Building.Type.junkyard) == null && !SimManager.instance.sim.areas.HasMaterialSupplySource(point, Mats.Type.waste, BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach))
                {
                    return Localize.Translate("Can not enter Iron Age! No waste in the area!");
                }
                return "";
            }
            if (decision == 0)
            {
                return Localize.Translate("No mayor!");
            }
            if (decision == 1)
            {
                return Localize.Translate("Mayor is helping with construction of {0}", BuildingManager.instance.blueprints[(int) decisionBuilding].TranslatedNameSingular());
            }
            if (decision == 2)
            {
                return Localize.Translate("Mayor is going to found {0}", BuildingManager.instance.blueprints[(int) decisionBuilding].TranslatedNameSingular());
            }
            if (decision == 3)
            {
                return Localize.Translate("Mayor is repairing a house.");
            }
            if (decision == 4)
            {
                return Localize.Translate("Mayor is busy.");
            }
            if (decision == 5)
            {
                return Localize.Translate("Waiting to finish construction");
            }
            if (decision == 6)
            {
                return Localize.Translate("Not enough workers!");
            }
            if (decision == 7)
            {
                return Localize.Translate("Finished!");
            }

            return "";

        }

        /// <summary>
        /// Gives one flag per plan entry. A flag is true when there are more open buildings of that
        /// type in reach than earlier occurrences of the type in the plan, and at least one of them
        /// is in floodPF. Unlike Advance it ignores tech, order and workers, so a later entry can
        /// be true while an earlier one is false.
        /// </summary>
        public bool[] Completion(int inPlanIndex)
        {
            if (floodPF == null)
            {
                floodPF = new FloodUnitWalkPathfinder(this, GetBlueprint().serviceReach, GetBlueprint().serviceReach * 2, UnitBlueprint.MovementType.ground);
            }

            bool[] completed = new bool[CityPlans.instance.plans[inPlanIndex].planOrder.Length];
            for (int b = 0; b < CityPlans.instance.plans[inPlanIndex].planOrder.Length; b++)
            {
                Building[] buildings = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[inPlanIndex].planOrder[b], GetBlueprint().serviceReach, Building.Status.open);
                if (buildings.Length != 0)
                {
                    int amountOfBuildingsInPlan = 0;
                    for (int j = 0; j < b; j++)
                    {
                        if (CityPlans.instance.plans[inPlanIndex].planOrder[j] == CityPlans.instance.plans[inPlanIndex].planOrder[b])
                        {
                            amountOfBuildingsInPlan++;
                        }
                    }
                    if (buildings.Length > amountOfBuildingsInPlan)
                    {
                        for (int i = 0; i < buildings.Length; i++)
                        {
                            if (floodPF.ContainsKey(buildings[i].point))
                            {
                                completed[b] = true;
                            }
                        }
                    }
                }
            }
            return completed;
        }
        /// <summary>
        /// Returns the index of the last entry met in an unbroken run from the start, or -1 if the
        /// first fails. The walk stops at the first entry with too few open buildings. An entry
        /// whose open buildings all lie outside floodPF leaves the result unchanged but does not
        /// stop the walk.
        /// </summary>
        public int CompletionOld(int inPlanIndex)
        {
            if (floodPF == null)
            {
                floodPF = new FloodUnitWalkPathfinder(this, GetBlueprint().serviceReach, GetBlueprint().serviceReach * 2, UnitBlueprint.MovementType.ground);
            }

            int completed = -1;
            for (int b = 0; b < CityPlans.instance.plans[inPlanIndex].planOrder.Length; b++)
            {
                Building[] buildings = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[inPlanIndex].planOrder[b], GetBlueprint().serviceReach, Building.Status.open);
                if (buildings.Length == 0)
                {
                    break;
                }
                int amountOfBuildingsInPlan = 0;
                for (int j = 0; j < b; j++)
                {
                    if (CityPlans.instance.plans[inPlanIndex].planOrder[j] == CityPlans.instance.plans[inPlanIndex].planOrder[b])
                    {
                        amountOfBuildingsInPlan++;
                    }
                }
                if (buildings.Length <= amountOfBuildingsInPlan)
                {
                    break;
                }
                for (int i = 0; i < buildings.Length; i++)
                {
                    if (floodPF.ContainsKey(buildings[i].point))
                    {
                        completed = b;
                        break;
                    }
                }
            }
            return completed;

        }
    }
}
