using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Keeps a BuildingObject, from the pool of its blueprint, for each building in the patch.
    /// Construction spawns and removes at once; the rest (buildings the sim adds or destroys, a
    /// moved patch) is caught up between sim steps.
    /// </summary>
    public class BuildingSpawner : MonoBehaviour
    {
        public Transform master;

        public Dictionary<Point, BuildingObject> spawned = new Dictionary<Point, BuildingObject>();
        /// <summary>
        /// Filled by the sim with the objects of destroyed buildings.
        /// </summary>
        public List<BuildingObject> demolitions = new List<BuildingObject>();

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
