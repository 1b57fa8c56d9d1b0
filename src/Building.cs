using System;
using System.Collections.Generic;

namespace Brinetor
{
    /// <summary>
    /// One building in the sim, keyed by point in SimData.buildings. It starts as a construction
    /// site with 1 hitpoint and opens once constructors have repaired it to the blueprint
    /// hitpoints. The worker and constructor lists are not saved; units join them again when they
    /// load.
    /// </summary>
    [Serializable]
    public class Building
    {
        public enum Status
        {
            underConstruction,
            open,
            destroyed,
        }
        // none must stay 0 (blueprint slot 0), and smallCamp < mediumStorage < largeStorage, since
        // the city hall compares storage tiers with >=.
        public enum Type
        {
            none,
            smallCamp,
            mediumStorage,
            largeStorage,
            road,
            gravelRoad,
            palisade,
            palisadeGate,
            concreteWall,
            concreteGate,
            barbedWire,
            cityHall,
            marketplace,
            well,
            lumberCamp,
            lumberyard,
            mine,
            junkyard,
            wastePlant,
            farm,
            field,
            fittingStation,
            firingRange,
            cartMaker,
            garage,
            fieldHospital,
            port,
            shipyard,
            refugeeCamp,
            refugeeTent,
            launchPad,
            spaceShuttleRamp,
            radar,
        }

        /// <summary>
        /// Tile cost of walking over a road and over a standing wall, for the pathfinder.
        /// </summary>
        static float roadHendicap = 0.5f;
        static float wallHendicap = 20f;
        /// <summary>
        /// Search period for workers, in stepTime units.
        /// </summary>
        static float lookForWorkerTime = 3f;

        public Point point;
        public Type type;
        public Status status;
        /// <summary>
        /// Equal to point while the building rallies to itself.
        /// </summary>
        public Point rallyPoint;
        public int desiredWorkers;
        public ConstructionSite constructionSite;
        [NonSerialized]
        public List<Unit> workers;
        /// <summary>
        /// Units with a construct task here; callers create the list again when it is null.
        /// </summary>
        [NonSerialized]
        public List<Unit> constructors;
        /// <summary>
        /// Walk flood cache, built by its first user.
        /// </summary>
        [NonSerialized]
        public FloodUnitWalkPathfinder floodPF;
        [NonSerialized]
        float lookingForWorkerTime;

        float _health;

        /// <summary>
        /// A new building is a site: 1 hitpoint, nothing delivered, rallying to itself.
        /// </summary>
        public Building(Point point, Type type)
        {
            this.point = point;
            this.type = type;
            status = Status.underConstruction;
            rallyPoint = new Point(point.x, point.y);
            workers = new List<Unit>();
            constructors = new List<Unit>();
            desiredWorkers = GetBlueprint().defaultDesiredworkers;
            constructionSite = new ConstructionSite(this);
            _health = 1f;
        }

        public BuildingBlueprint GetBlueprint()
        {
            return BuildingManager.instance.blueprints[(int)type];
        }

        /// <summary>
        /// Every lookForWorkerTime a building with a free job takes the nearest idle worker in
        /// reach, as placing it does. Walls are left out unless they are cannons.
        /// </summary>
        public virtual void Advance(float stepTime)
        {
            lookingForWorkerTime += stepTime;
            if (lookingForWorkerTime < lookForWorkerTime)
            {
                return;
            }
            lookingForWorkerTime = 0f;
            if (HasFreeJob() && (!GetBlueprint().functionWall || GetBlueprint().functionCannon))
            {
                Unit worker = SimManager.instance.sim.areas.FindWorker(Construction.searchForWorkersDistance, this);
                if (worker != null)
                {
                    worker.SetWorkplace(this);
                }
            }
        }

        /// <summary>
        /// Worker and constructor lists start empty: units join again from their own AfterLoad.
        /// </summary>
        public virtual void AfterLoad()
        {
            workers = new List<Unit>();
            constructors = new List<Unit>();
            floodPF = null;
            if (constructionSite != null)
            {
                constructionSite.building = this;
            }
        }

        /// <summary>
        /// Called while the building still stands in SimData. Workers lose this workplace and
        /// constructors their site; both lists are walked on copies, because SetWorkplace(null)
        /// calls RemoveWorker.
        /// </summary>
        public virtual void BeforeDestroy()
        {
            foreach (Unit worker in workers.ToArray())
            {
                if (worker.GetWorkplace() == this)
                {
                    worker.SetWorkplace(null);
                }
            }
            workers.Clear();
            if (constructors != null)
            {
                constructors.Clear();
            }
            status = Status.destroyed;
        }

        public virtual void BeforeSave() { }

        public virtual string Warning() { return null; }

        public float Health()
        {
            return _health;
        }

        /// <summary>
        /// Stops at 0, which leaves a ruin in place for repairs.
        /// </summary>
        public void Damage(float damage)
        {
            _health -= damage;
            if (_health < 0f)
            {
                _health = 0f;
            }
        }

        /// <summary>
        /// Capped at the blueprint hitpoints.
        /// </summary>
        public void Repair(float hitpoints)
        {
            _health += hitpoints;
            if (_health > GetBlueprint().hitpoints)
            {
                _health = GetBlueprint().hitpoints;
            }
        }

        public void FinishConstruction()
        {
            status = Status.open;
            constructionSite = null;
        }

        public bool HasFreeJob()
        {
            return workers.Count < desiredWorkers && workers.Count < GetBlueprint().workerCapacity;
        }

        /// <summary>
        /// The unit type must be allowed, and a vehicle applying to a depot must have a driver.
        /// </summary>
        public bool AcceptsWorker(Unit unit)
        {
            BuildingBlueprint blueprint = GetBlueprint();
            if (!blueprint.allowedWorkers.Contains(unit.type))
            {
                return false;
            }
            if (blueprint.functionDepot && unit.GetBlueprint().isVehicle)
            {
                return unit.HasDriver();
            }
            return true;
        }

        public void AddWorker(Unit unit)
        {
            if (!workers.Contains(unit))
            {
                workers.Add(unit);
            }
        }

        public void RemoveWorker(Unit unit)
        {
            workers.Remove(unit);
        }

        /// <summary>
        /// Releases the worker of that type nearest to point and sends it there, so it takes the
        /// place of the unit that replaces it. False when no worker has that type.
        /// </summary>
        public bool RemoveWorkerOfType(Unit.Type unitType, Point point)
        {
            Unit found = null;
            foreach (Unit worker in workers)
            {
                if (worker.type == unitType)
                {
                    if (found == null || Point.SquareDist(worker.point, point) < Point.SquareDist(found.point, point))
                    {
                        found = worker;
                    }
                }
            }
            if (found == null)
            {
                return false;
            }
            found.SetWorkplace(null);
            found.MoveTo(point, ActionMoveTo.MovePriority.low, null, true, found.stance == Unit.Stance.defensive);
            return true;
        }

        public int WorkerIndex(Unit unit)
        {
            return workers.IndexOf(unit);
        }

        /// <summary>
        /// Workers on their work action and standing at the move point: those the building's own
        /// work (production, gathering in place, scanning) advances with.
        /// </summary>
        protected int WorkersAtWork()
        {
            int working = 0;
            foreach (Unit worker in workers)
            {
                if (worker.CurrentActionType() == Action.Type.work && worker.point == MovePoint(worker.GetBlueprint().movementType))
                {
                    working++;
                }
            }
            return working;
        }

        /// <summary>
        /// Drops workers that are dead, gone from the sim or now work elsewhere.
        /// </summary>
        public void CheckWorkers()
        {
            for (int i = workers.Count - 1; i >= 0; i--)
            {
                Unit worker = workers[i];
                if (worker == null || worker.Health() == 0f || !SimManager.instance.sim.simData.units.ContainsKey(worker.ID) || worker.GetWorkplace() != this)
                {
                    workers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// What all constructors can carry at once.
        /// </summary>
        public int ColectiveConstructorsCapacity()
        {
            int capacity = 0;
            if (constructors != null)
            {
                foreach (Unit constructor in constructors)
                {
                    capacity += constructor.mats.capacity;
                }
            }
            return capacity;
        }

        /// <summary>
        /// Where a unit of that movement type stands to work here: the building's own tile, or for
        /// water units on land the first water tile around it. Null when the building is gone or
        /// has no such tile.
        /// </summary>
        public Point MovePoint(UnitBlueprint.MovementType movementType)
        {
            if (status == Status.destroyed)
            {
                return null;
            }
            if (movementType == UnitBlueprint.MovementType.water && !UnitManager.instance.CanMoveOver(movementType, point))
            {
                Point[] around = Grid.Around8Points(point, movementType);
                if (around == null || around.Length == 0)
                {
                    return null;
                }
                return around[0];
            }
            return point;
        }

        /// <summary>
        /// Cost of walking over this tile: roads and gates are cheap, standing walls dear, anything
        /// else costs 1.
        /// </summary>
        public float MoveHendicap()
        {
            BuildingBlueprint blueprint = GetBlueprint();
            if (blueprint.functionRoad || blueprint.functionBridge)
            {
                return roadHendicap;
            }
            if (blueprint.functionWall && Health() > 0f)
            {
                return wallHendicap;
            }
            return 1f;
        }

        /// <summary>
        /// A crewed water vehicle working here that lies at the building's water tile.
        /// </summary>
        public Unit ShipOnSite()
        {
            Point dock = MovePoint(UnitBlueprint.MovementType.water);
            if (dock == null)
            {
                return null;
            }
            foreach (Unit worker in workers)
            {
                if (worker.GetBlueprint().movementType == UnitBlueprint.MovementType.water && worker.HasDriver() && Point.NextTo(worker.point, dock))
                {
                    return worker;
                }
            }
            return null;
        }
    }
}
