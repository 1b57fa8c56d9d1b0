using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Keeps a BuildingObject, from the pool of its blueprint, for each building in the patch.
    /// Construction spawns and removes at once; the rest (buildings the sim adds or destroys, a
    /// moved patch) is caught up between sim steps. A site also shows a ConstructionSiteObject,
    /// and a demolished building crumbles as a DemolishObject.
    /// </summary>
    public class BuildingSpawner : MonoBehaviour
    {
        public Transform master;

        public Dictionary<Point, BuildingObject> spawned = new Dictionary<Point, BuildingObject>();
        /// <summary>
        /// Filled by the sim with the objects of destroyed buildings.
        /// </summary>
        public List<BuildingObject> demolitions = new List<BuildingObject>();
        /// <summary>
        /// The fence and growing building of each site shown, by point.
        /// </summary>
        public Dictionary<Point, ConstructionSiteObject> sites = new Dictionary<Point, ConstructionSiteObject>();

        public ObjectPool sitePool;
        public ObjectPool demolishPool;

        List<Point> toRemove = new List<Point>();

        void Update()
        {
            if (SimManager.instance.sim == null || SimManager.instance.SimIsRunning())
            {
                return;
            }
            Refresh();
        }

        /// <summary>
        /// Takes back the demolished ones and the objects of buildings that are gone or out of the
        /// patch, spawns the buildings of the patch that have no object, and puts every object at
        /// its tile for the patch's edge situation.
        /// </summary>
        public void Refresh()
        {
            Sim sim = SimManager.instance.sim;

            foreach (BuildingObject bo in demolitions)
            {
                if (bo.building != null && GetBuildingObject(bo.building) == bo)
                {
                    // The building crumbles where it stood; the effect sinks along the object's up.
                    DemolishObject demolish = demolishPool.Request(master).GetComponent<DemolishObject>();
                    if (Vector3.Dot(bo.transform.up, Vector3.up) > 0.5f)
                    {
                        demolish.InitZAxis(MeshOf(bo), bo.transform, bo.meshRenderer.material);
                    }
                    else
                    {
                        demolish.Init(MeshOf(bo), bo.transform, bo.meshRenderer.material);
                    }
                    Remove(bo.building.point);
                }
            }
            demolitions.Clear();

            toRemove.Clear();
            foreach (KeyValuePair<Point, BuildingObject> kvp in spawned)
            {
                Building building = kvp.Value.building;
                bool inSim = (sim.simData.buildings.TryGetValue(kvp.Key, out Building simBuilding) && simBuilding == building)
                    || sim.buildingsToAdd.Contains(building);
                if (!inSim || Ground.instance.patch.OutOfBounds(kvp.Key))
                {
                    toRemove.Add(kvp.Key);
                }
            }
            foreach (Point point in toRemove)
            {
                Remove(point);
            }

            foreach (Building building in sim.safeListBuildings)
            {
                if (!spawned.ContainsKey(building.point))
                {
                    SpawnBuilding(building);
                }
            }

            foreach (BuildingObject bo in spawned.Values)
            {
                bo.transform.position = Position(bo.building.point);
            }

            UpdateSites();
        }

        /// <summary>
        /// A site shows a fence and its building growing with the delivered share, in place of
        /// the building itself; once it opens the building shows.
        /// </summary>
        void UpdateSites()
        {
            toRemove.Clear();
            foreach (KeyValuePair<Point, ConstructionSiteObject> kvp in sites)
            {
                BuildingObject bo = GetBuildingObject(kvp.Key);
                if (bo == null || bo.building.status != Building.Status.underConstruction)
                {
                    toRemove.Add(kvp.Key);
                }
            }
            foreach (Point point in toRemove)
            {
                RemoveSite(point);
            }

            foreach (BuildingObject bo in spawned.Values)
            {
                Building building = bo.building;
                if (building.status != Building.Status.underConstruction || building.constructionSite == null)
                {
                    continue;
                }
                ConstructionSiteObject site;
                if (!sites.TryGetValue(building.point, out site))
                {
                    site = sitePool.Request(master).GetComponent<ConstructionSiteObject>();
                    site.meshFilter.mesh = MeshOf(bo);
                    sites.Add(building.point, site);
                    bo.meshRenderer.enabled = false;
                }
                site.transform.position = bo.transform.position;
                site.transform.rotation = bo.transform.rotation;
                // A building needing no mats has everything delivered.
                site.SetProgress(building.GetBlueprint().AmountOfConstructionMats(building.point) > 0 ? building.constructionSite.DeliveredPercentage() : 1f);
            }
        }

        void RemoveSite(Point point)
        {
            ConstructionSiteObject site;
            if (sites.TryGetValue(point, out site))
            {
                sites.Remove(point);
                site.objectPool.Return(site.gameObject);
            }
            BuildingObject bo = GetBuildingObject(point);
            if (bo != null)
            {
                bo.meshRenderer.enabled = true;
            }
        }

        static Mesh MeshOf(BuildingObject bo)
        {
            MeshFilter meshFilter = bo.meshRenderer.GetComponent<MeshFilter>();
            return meshFilter != null ? meshFilter.mesh : null;
        }

        /// <summary>
        /// Gives the building its object, unless it is outside the patch or already has one.
        /// </summary>
        public void SpawnBuilding(Building building)
        {
            if (Ground.instance.patch.OutOfBounds(building.point) || GetBuildingObject(building) != null)
            {
                return;
            }
            Remove(building.point);

            BuildingBlueprint blueprint = building.GetBlueprint();
            BuildingObject bo = blueprint.objectPool.Request(master).GetComponent<BuildingObject>();
            bo.building = building;
            bo.transform.position = Position(building.point);
            bo.transform.rotation = Quaternion.identity;
            if (blueprint.functionBridge)
            {
                bo.OrientBridge(building.point);
            }
            if (blueprint.buildOnEdge != Biome.BiomeType.none)
            {
                bo.OrientOnEdge(building.point, blueprint.buildOnEdge);
            }

            lock (spawned)
            {
                spawned.Add(building.point, bo);
            }
            UpdateStars(building.point);
        }

        /// <summary>
        /// Returns the object on the tile, if any, to its pool.
        /// </summary>
        public void Remove(Point point)
        {
            BuildingObject bo;
            lock (spawned)
            {
                if (!spawned.TryGetValue(point, out bo))
                {
                    return;
                }
                spawned.Remove(point);
            }
            RemoveSite(point);
            bo.meshRenderer.enabled = true;
            bo.objectPool.Return(bo.gameObject);
            UpdateStars(point);
        }

        /// <summary>
        /// The object showing this very building; null if it has none (also when another
        /// building's object stands on its tile).
        /// </summary>
        public BuildingObject GetBuildingObject(Building building)
        {
            BuildingObject bo = GetBuildingObject(building.point);
            if (bo != null && bo.building == building)
            {
                return bo;
            }
            return null;
        }

        public BuildingObject GetBuildingObject(Point point)
        {
            lock (spawned)
            {
                spawned.TryGetValue(point, out BuildingObject bo);
                return bo;
            }
        }

        Vector3 Position(Point point)
        {
            return Grid.PointToVec3(point) + Utils.halfVec + Ground.instance.patch.EdgeSituationAddVector(point.x);
        }

        /// <summary>
        /// Roads and walls on the tile and around it join their neighbours again.
        /// </summary>
        void UpdateStars(Point point)
        {
            foreach (Point p in Grid.Around9Points(point))
            {
                BuildingObject bo = GetBuildingObject(p);
                if (bo != null && (bo.building.GetBlueprint().functionRoad || bo.building.GetBlueprint().functionWall))
                {
                    bo.UpdateStarObjects(p, bo.building.GetBlueprint());
                }
            }
        }
    }
}
