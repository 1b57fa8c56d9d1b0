using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the building blueprints and the construction menu order, creates buildings and
    /// answers where they stand. Buildings live in sim.simData.buildings; a new one waits in
    /// sim.buildingsToAdd until the next sim step. Lists of buildings are read from
    /// sim.safeListBuildings by index, so the UI thread can ask while the sim steps.
    /// </summary>
    public class BuildingManager : MonoBehaviour
    {
        public static BuildingManager instance;

        /// <summary>
        /// Material property that ConstructionSiteObject sets to the delivered share.
        /// </summary>
        public static int constrMatPropertyID;
        /// <summary>
        /// Hitpoints constructors build per second, unless that would take longer than
        /// maxConstructTime seconds.
        /// </summary>
        public static float hitpointConstructMultipler = 10f;
        public static float maxConstructTime = 20f;
        /// <summary>
        /// How far logistics carries mats between storages.
        /// </summary>
        public static int routeReach = 30;
        /// <summary>
        /// How far from the given point rally lines are shown.
        /// </summary>
        static int rallyShowRange = 64;

        /// <summary>
        /// Indexed by (int)Building.Type; slot 0 is none.
        /// </summary>
        public BuildingBlueprint[] blueprints;

        // Order of the items in the construction menu categories
        public List<Building.Type> orderOfStorages;
        public List<Building.Type> orderOfRoad;
        public List<Building.Type> orderOfWalls;
        public List<Building.Type> orderOfProduction;
        public List<Building.Type> orderOfCivic;

        /// <summary>
        /// Stock of a storage destroyed for an upgrade, given to the storage next built on the
        /// same point (set and cleared by the Sim).
        /// </summary>
        public Point keepInStoragePoint;
        public int[] keepInStorageAmounts;
        public bool[] keepInStorageEnabled;

        void Awake()
        {
            instance = this;
            constrMatPropertyID = Shader.PropertyToID("_Progress");
        }

        /// <summary>
        /// Queues a new construction site of that type, or returns null when the point holds a
        /// building that is not queued for destruction, or already has a building queued.
        /// </summary>
        public Building AddBuilding(Point point, Building.Type type)
        {
            Sim sim = SimManager.instance.sim;
            Building existing = GetBuilding(point);
            if (existing != null && !sim.buildingsToDestroy.Contains(existing))
            {
                return null;
            }
            if (PendingBuilding(point) != null)
            {
                return null;
            }
            Building building = NewBuilding(point, type);
            sim.buildingsToAdd.Add(building);
            return building;
        }

        /// <summary>
        /// The class follows the blueprint functions.
        /// </summary>
        Building NewBuilding(Point point, Building.Type type)
        {
            BuildingBlueprint blueprint = blueprints[(int)type];
            if (type == Building.Type.field)
            {
                return new FieldBuilding(point, type);
            }
            if (type == Building.Type.launchPad || type == Building.Type.spaceShuttleRamp)
            {
                return new LaunchPadBuilding(point, type);
            }
            if (blueprint.functionCityHall)
            {
                return new CityHallBuilding(point, type);
            }
            if (blueprint.functionFarm)
            {
                return new FarmBuilding(point, type);
            }
            if (blueprint.functionFactory || blueprint.functionVehicleFactory)
            {
                return new FactoryBuilding(point, type);
            }
            if (blueprint.functionHospital)
            {
                return new HospitalBuilding(point, type);
            }
            if (blueprint.functionRadar)
            {
                return new RadarBuilding(point, type);
            }
            if (blueprint.storageCapacity > 0 || blueprint.functionStorage || blueprint.functionDepot || blueprint.functionLogistics
                || blueprint.functionResourceCollector || blueprint.functionCannon || blueprint.functionFitting || blueprint.functionMarketplace
                || blueprint.functionFirstAid || blueprint.functionContainer)
            {
                return new StorageBuilding(point, type);
            }
            return new Building(point, type);
        }

        Building PendingBuilding(Point point)
        {
            List<Building> toAdd = SimManager.instance.sim.buildingsToAdd;
            for (int i = toAdd.Count - 1; i >= 0; i--)
            {
                Building building = toAdd[i];
                if (building != null && building.point == point)
                {
                    return building;
                }
            }
            return null;
        }

        /// <summary>
        /// The building standing at point, or null. Both forms give the same answer.
        /// </summary>
        public Building GetBuilding(Point point, bool safe = false)
        {
            if (point == null || SimManager.instance.sim == null)
            {
                return null;
            }
            Building building;
            if (SimManager.instance.sim.simData.buildings.TryGetValue(point, out building))
            {
                return building;
            }
            return null;
        }

        /// <summary>
        /// True when a building stands at point or is queued for it.
        /// </summary>
        public bool BuildingOnLoaction(Point point)
        {
            return GetBuilding(point) != null || PendingBuilding(point) != null;
        }

        /// <summary>
        /// Queues the building at point for destruction, once.
        /// </summary>
        public void Demolish(Point point)
        {
            Building building = GetBuilding(point);
            if (building == null)
            {
                return;
            }
            Sim sim = SimManager.instance.sim;
            if (sim.buildingsToDestroy.Contains(building))
            {
                return;
            }
            sim.buildingsToDestroy.Add(building);
            sim.simData.buildingsDestroyed++;
        }

        /// <summary>
        /// Standing and queued buildings, read by index so that a sim step changing the lists
        /// does not break the walk.
        /// </summary>
        List<Building> AllBuildings()
        {
            List<Building> all = new List<Building>();
            Sim sim = SimManager.instance.sim;
            if (sim == null)
            {
                return all;
            }
            List<Building> safeList = sim.safeListBuildings;
            for (int i = 0; i < safeList.Count; i++)
            {
                Building building = safeList[i];
                if (building != null && building.status != Building.Status.destroyed)
                {
                    all.Add(building);
                }
            }
            return all;
        }

        /// <summary>
        /// Buildings of that type within range, queued ones included, any status.
        /// </summary>
        public Building[] FindBuildingsInRange(Point point, int range, Building.Type type)
        {
            List<Building> found = new List<Building>();
            List<Building> candidates = AllBuildings();
            List<Building> toAdd = SimManager.instance.sim.buildingsToAdd;
            for (int i = 0; i < toAdd.Count; i++)
            {
                candidates.Add(toAdd[i]);
            }
            foreach (Building building in candidates)
            {
                if (building != null && building.type == type && Point.Distance(point, building.point) <= range && !found.Contains(building))
                {
                    found.Add(building);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Same search, nearest first.
        /// </summary>
        public List<Building> FindClosestBuildingsInRange(Point point, int range, Building.Type type)
        {
            List<Building> found = new List<Building>(FindBuildingsInRange(point, range, type));
            found.Sort((a, b) => Point.SquareDist(point, a.point).CompareTo(Point.SquareDist(point, b.point)));
            return found;
        }

        /// <summary>
        /// The nearest one, or null.
        /// </summary>
        public Building FindBuildingInRange(Point point, int range, Building.Type type)
        {
            List<Building> found = FindClosestBuildingsInRange(point, range, type);
            if (found.Count == 0)
            {
                return null;
            }
            return found[0];
        }

        public Building[] AllBuildingsOfType(Building.Type type)
        {
            return AllBuildings().FindAll(b => b.type == type).ToArray();
        }

        public Building[] AllBuildingsDepotFunc()
        {
            return AllBuildings().FindAll(b => b.GetBlueprint().functionDepot).ToArray();
        }

        /// <summary>
        /// Buildings that rally somewhere other than themselves.
        /// </summary>
        public Building[] AllRallyBuildings()
        {
            return AllBuildings().FindAll(b => b.rallyPoint != null && b.rallyPoint != b.point && b.GetBlueprint().rallyPointAllowed).ToArray();
        }

        /// <summary>
        /// Those whose building or rally point lies near the given point.
        /// </summary>
        public Building[] AllRallyBuildings(Point around)
        {
            List<Building> found = new List<Building>();
            foreach (Building building in AllRallyBuildings())
            {
                if (Point.Distance(around, building.point) <= rallyShowRange || Point.Distance(around, building.rallyPoint) <= rallyShowRange)
                {
                    found.Add(building);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// The house record at point, or null (also for a null point).
        /// </summary>
        public House GetHouse(Point point)
        {
            if (point == null || SimManager.instance.sim == null)
            {
                return null;
            }
            House house;
            if (SimManager.instance.sim.simData.houses.TryGetValue(point, out house))
            {
                return house;
            }
            return null;
        }

        /// <summary>
        /// Liberation of the house at point; 0 for a house with no record yet.
        /// </summary>
        public float Liberation(Point point)
        {
            House house = GetHouse(point);
            if (house == null)
            {
                return 0f;
            }
            return house.liberation;
        }

        /// <summary>
        /// The nearest city tile within range, other than point, whose house is not yet liberated
        /// and that holds no building; null when there is none.
        /// </summary>
        public Point FindHouseToLiberate(Point point, int range)
        {
            Point best = null;
            int bestDist = int.MaxValue;
            for (int x = point.x - range; x <= point.x + range; x++)
            {
                for (int y = point.y - range; y <= point.y + range; y++)
                {
                    Point p = new Point(x, y);
                    if (p == point || Point.Distance(point, p) > range)
                    {
                        continue;
                    }
                    Biome biome = Grid.instance.GetBiome(p);
                    if (biome == null || biome.type != Biome.BiomeType.city)
                    {
                        continue;
                    }
                    if (Liberation(p) >= 100f || GetBuilding(p) != null)
                    {
                        continue;
                    }
                    int dist = Point.SquareDist(point, p);
                    if (dist < bestDist)
                    {
                        best = p;
                        bestDist = dist;
                    }
                }
            }
            return best;
        }
    }
}
