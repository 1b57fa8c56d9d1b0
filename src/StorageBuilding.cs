using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinetor
{
    /// <summary>
    /// A building that holds mats: storages, depots, collectors, fitting buildings, cannons and
    /// everything that produces or consumes mats.
    /// </summary>
    [Serializable]
    public class StorageBuilding : Building
    {
        public MatContainer storage;
        /// <summary>
        /// Rounds loaded into a cannon.
        /// </summary>
        public int ammo;
        /// <summary>
        /// Outgoing routes (building = this). Saved by toPoint.
        /// </summary>
        public List<Connection> connections;
        /// <summary>
        /// Routes of other storages that end here (building = their source); rebuilt by
        /// RefreshConnections.
        /// </summary>
        [NonSerialized]
        public List<Connection> inConnections;
        /// <summary>
        /// Seconds of work toward the next unit a collector with infinite resources gathers.
        /// </summary>
        float gathering;

        /// <summary>
        /// Storage capacity and the allowed mats and limits come from the blueprint.
        /// </summary>
        public StorageBuilding(Point point, Building.Type type) : base(point, type)
        {
            BuildingBlueprint blueprint = GetBlueprint();
            storage = new MatContainer(blueprint.storageCapacity);
            storage.MaxAllLimits();
            for (int i = 0; i < storage.enabled.Length; i++)
            {
                bool allowed = i > 0 && i < blueprint.storageDefaultValues.Length && blueprint.storageDefaultValues[i].allowed;
                storage.enabled[i] = allowed;
                if (allowed && blueprint.storageDefaultValues[i].limit > 0)
                {
                    storage.ForceLimit(i, blueprint.storageDefaultValues[i].limit);
                }
            }
            connections = new List<Connection>();
            inConnections = new List<Connection>();
        }

        /// <summary>
        /// A collector with infinite resources (a well) gathers in place: each worker at work here
        /// adds one unit of its resource per choppingTime, as a gatherer takes one from a tile,
        /// while there is room for it. Its workers export when it is full (ActionWork).
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            BuildingBlueprint blueprint = GetBlueprint();
            if (status != Building.Status.open || !blueprint.functionResourceCollector || !blueprint.infiniteResources)
            {
                return;
            }
            gathering += stepTime * WorkersAtWork();
            while (gathering >= ActionGatherResource.choppingTime)
            {
                gathering -= ActionGatherResource.choppingTime;
                if (storage.NumOfMats(blueprint.gatherResource, MatContainer.MatAmountParam.freeStorage) == 0)
                {
                    gathering = 0f;
                    return;
                }
                storage.AddMats(blueprint.gatherResource, 1);
            }
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
            storage.AfterLoad();
            if (connections == null)
            {
                connections = new List<Connection>();
            }
            foreach (Connection connection in connections)
            {
                connection.building = this;
            }
            inConnections = new List<Connection>();
        }

        public bool ProducesMat(Mats.Type mat)
        {
            return GetBlueprint().ProducesMat(mat);
        }

        public bool ConsumesMat(Mats.Type mat)
        {
            return GetBlueprint().ConsumesMat(mat);
        }

        /// <summary>
        /// Resolves the targets of the outgoing routes and drops those whose target is gone (and
        /// not about to be rebuilt) or repeated, then gathers the routes of other storages that
        /// end here.
        /// </summary>
        public void RefreshConnections()
        {
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                Connection connection = connections[i];
                connection.building = this;
                connection.to = BuildingManager.instance.GetBuilding(connection.toPoint) as StorageBuilding;
                bool keep = connection.toPoint != point && (connection.to != null || BuildingManager.instance.BuildingOnLoaction(connection.toPoint));
                for (int j = 0; j < i && keep; j++)
                {
                    if (connections[j].toPoint == connection.toPoint && connections[j].matType == connection.matType)
                    {
                        keep = false;
                    }
                }
                if (!keep)
                {
                    connections.RemoveAt(i);
                }
            }

            inConnections.Clear();
            foreach (Building building in SimManager.instance.sim.simData.buildings.Values)
            {
                StorageBuilding source = building as StorageBuilding;
                if (source == null || source == this || source.connections == null)
                {
                    continue;
                }
                foreach (Connection connection in source.connections)
                {
                    if (connection.toPoint == point)
                    {
                        connection.building = source;
                        connection.to = this;
                        inConnections.Add(connection);
                    }
                }
            }
        }

        /// <summary>
        /// Mats of this type already on their way here in units' delivery tasks.
        /// </summary>
        public int IncomingMats(Mats.Type mat)
        {
            int incoming = 0;
            foreach (Unit unit in SimManager.instance.sim.simData.units.Values)
            {
                foreach (Action action in unit.actions)
                {
                    if (action.type == Action.Type.deliverMats)
                    {
                        ActionDeliverMats deliver = action as ActionDeliverMats;
                        if (deliver.deliverDirection == ActionDeliverMats.DeliverDirection.toBuilding && deliver.building == this)
                        {
                            incoming += deliver.amounts[(int)mat];
                        }
                    }
                }
            }
            return incoming;
        }

        /// <summary>
        /// What the unit would load of its ready supplies here, per mat type: shared out one at a
        /// time over the mats available, up to the unit's free capacity.
        /// </summary>
        public int[] ReadySupplyMats(Unit unit)
        {
            int[] amounts = new int[MatManager.NumOfMatTypes()];
            List<Mats.Type> supplies = unit.GetBlueprint().readySupplies;
            int free = unit.mats.TotalFreeCapacity();
            bool added = true;
            while (free > 0 && added)
            {
                added = false;
                foreach (Mats.Type mat in supplies)
                {
                    if (free > 0 && amounts[(int)mat] < storage.NumOfMats(mat, MatContainer.MatAmountParam.available))
                    {
                        amounts[(int)mat]++;
                        free--;
                        added = true;
                    }
                }
            }
            return amounts;
        }

        public bool HasReadySuplies(Unit unit)
        {
            foreach (int amount in ReadySupplyMats(unit))
            {
                if (amount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A vehicle type stored here that the driver may drive, or none. Types are tried from the
        /// last to the first, as the pick-up command offers them (UnitManager).
        /// </summary>
        public Unit.Type VehicleStored(Unit.Type driverType)
        {
            foreach (Unit.Type vehicleType in Enum.GetValues(typeof(Unit.Type)).Cast<Unit.Type>().Reverse())
            {
                if (vehicleType == Unit.Type.none || (int)vehicleType >= UnitManager.instance.blueprints.Length || !UnitManager.instance.blueprints[(int)vehicleType].isVehicle)
                {
                    continue;
                }
                Mats.Type mat = Mats.VehicleToMat(vehicleType);
                if (mat != Mats.Type.none && storage.enabled[(int)mat] && storage.NumOfMats(mat, MatContainer.MatAmountParam.available) > 0)
                {
                    if (UnitManager.instance.blueprints[(int)vehicleType].driverTypes.Contains(driverType))
                    {
                        return vehicleType;
                    }
                }
            }
            return Unit.Type.none;
        }
    }
}
