/*
 * Advances the game simulation one tick at a time and keeps its state in a SimData object. Step
 * cancels any earlier tick still running, then RunStep does the work on a thread-pool thread and
 * Step stores the result back in simData. Each tick first applies the queues the rest of the game
 * fills between ticks (units to add and kill, buildings to add and destroy) and refreshes and
 * relinks the touched areas. It then advances time, units, buildings, the horde and the hive, runs
 * at most one of several staggered cleanup passes, and reports its measured duration to SimManager
 * as too slow or too fast. PrepareSave and AfterLoad move view and per-object state into and out
 * of SimData around saving and loading, and DetonateNuke applies distance-scaled damage around a
 * point.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Threading.Tasks;


namespace Brinetor
{
    public class Sim
    {
        /// <summary>
        /// Upper bound in milliseconds for one tick's measured duration; a tick above it makes
        /// RunStep call SimManager.TooSlow instead of TooFast.
        /// </summary>
        public static float maxSimTimeMiliSec = 200;
        /// <summary>
        /// Static, so it is shared by every Sim instance; Step sets it at the start of each tick
        /// and IsFocused measures against it.
        /// </summary>
        public static Point focusPoint = null;
        /// <summary>
        /// IsFocused compares this with Point.SquareDist, so it bounds the squared distance: with
        /// 50, a point counts as focused when its squared distance is under 50, which is roughly
        /// within 7 cells.
        /// </summary>
        public static int focusDist = 50;

        /// <summary>
        /// State that each tick runs on; Step assigns back whatever RunStep returns, and in the
        /// shown code that is the same object it was given.
        /// </summary>
        public SimData simData;

        /// <summary>
        /// AdvanceTime moves the in-game clock by stepTime times this value, so with 10 a
        /// 0.1-second step advances dateTime by one second.
        /// </summary>
        public float timeMultiplier = 10;

        public SimRandom random;

        public Areas areas;

        /// <summary>
        /// The constructor links hive.horde to this horde, so both work on the same enemy state.
        /// </summary>
        public Horde horde;
        public Hive hive;

        /// <summary>
        /// Incremented once per RunStep, before the first cancellation check, so ticks that are
        /// later cancelled are counted too.
        /// </summary>
        public int stepCount;
        /// <summary>
        /// Milliseconds the last finished tick body took, taken from stopwatch; RunStep compares it
        /// with maxSimTimeMiliSec.
        /// </summary>
        public float lastStepTime;
        public Stopwatch stopwatch;
        /// <summary>
        /// Filled between ticks and applied and cleared at the start of the next RunStep.
        /// </summary>
        public List<Unit> unitsToAdd;
        public List<Unit> unitsToKill;
        /// <summary>
        /// Applied only in a tick where buildingsToDestroy is empty, so additions wait behind
        /// pending destructions.
        /// </summary>
        public List<Building> buildingsToAdd;
        public List<Building> buildingsToDemolish;
        /// <summary>
        /// Processed every tick before the areas are refreshed; a storage building in here has its
        /// stock copied to BuildingManager before it is removed.
        /// </summary>
        public List<Building> buildingsToDestroy;
        /// <summary>
        /// Lists of the live units and buildings, kept in step with SimData by RunStep and
        /// AfterLoad; the house and refugee cleanups loop over safeListUnits instead of the units
        /// dictionary.
        /// </summary>
        public List<Unit> safeListUnits;
        public List<Building> safeListBuildings;
        public List<Point> safeListEnemies;
        public List<Point> safeListHive;
        public Mats mats;

        public List<Point> hiveNestPoints;

        // CancellationTokenSource for the currently running Step task.
        private CancellationTokenSource stepCts;

        /// <summary>
        /// Length of the cleanup cycle; each cleanup pass in RunStep fires when cleanupTicks is a
        /// fixed offset below this value.
        /// </summary>
        public static int ticksToCleanup = 100;
        private int cleanupTicks;

        /// <summary>
        /// Sum of GetMilitaryStrength over all units, rewritten on every tick by AdvanceUnits.
        /// </summary>
        public static int militaryStrength;

        /// <summary>
        /// Loaded launch pads plus nuke units in play, rewritten on every tick by AdvanceUnits.
        /// </summary>
        public static int nukes;

        /// <summary>
        /// True while RunStep is working; read by SimIsRunning and forced false by
        /// Unstuck_isRunning.
        /// </summary>
        private bool _isRunning = false;

        /// <summary>
        /// Blast radius of DetonateNuke; damage falls linearly from full at the centre to zero at
        /// this distance.
        /// </summary>
        public static int nukeRadius = 25;

        /// <summary>
        /// Creates the subsystems and empty queues; areas, horde and hive each receive a reference
        /// back to this Sim.
        /// </summary>
        public Sim()
        {
            this.simData = new SimData();
            this.random = new SimRandom();
            this.areas = new Areas(this);

            this.horde = new Horde(this);
            this.hive = new Hive(this);
            this.hive.horde = this.horde;
            this.unitsToAdd = new List<Unit>();
            this.unitsToKill = new List<Unit>();
            this.buildingsToAdd = new List<Building>();
            this.buildingsToDemolish = new List<Building>();
            this.buildingsToDestroy = new List<Building>();
            this.safeListUnits = new List<Unit>();
            this.safeListBuildings = new List<Building>();
            this.safeListEnemies = new List<Point>();
            this.safeListHive = new List<Point>();
            this.hiveNestPoints = new List<Point>();
            this.stepCount = 0;
            this.mats = new Mats();
        }

        // Public entry: safe wrapper that manages cancellation and exceptions.
        public async Task Step(float stepTime)
        {
            // If the camera is not focused anymore reset focus
            if(GameManager.instance.gameView == GameManager.GameView.ground)
            {
                // In ground view the screen centre of the ground camera becomes the point that
                // IsFocused measures against; any other view clears it.
                focusPoint = Ground.instance.groundCam.ScreenCenter();
            }
            else
            {
                focusPoint = null;
            }

            // If a previous Step is still running, cancel it.
            StopStep();

            // A new source for each call, stored in stepCts so a later Step or StopStep can cancel
            // this run. The local copy lets the finally block dispose this call's own source even
            // if a newer Step has already replaced stepCts.
            CancellationTokenSource cts = new CancellationTokenSource();
            stepCts = cts;
            var token = cts.Token;

            // If RunStep throws, simData is not reassigned and keeps its previous value; the
            // exception is logged instead of being passed to the caller.
            try
            {
                // Run the expensive simulation work inside RunStep which returns the (possibly) updated SimData.
                simData = await RunStep(stepTime, simData, token);
            }
            catch (OperationCanceledException)
            {
                Debug.Log("Sim.Step cancelled.");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // dispose the CTS used for THIS invocation only
                cts.Dispose();
                // Clears stepCts only when it still belongs to this call, so a newer Step's source
                // is not lost.
                if (stepCts == cts)
                {
                    stepCts = null;
                }
            }
        }

        // Core run method executed on a background thread. Checks token.IsCancellationRequested frequently.
        private async Task<SimData> RunStep(float stepTime, SimData data, CancellationToken token)
        {
            // Set on the calling thread and again inside the task; the finally block below clears
            // it once the task has returned, been cancelled or failed.
            _isRunning = true;
            try
            {
                // We'll run the heavy simulation work on a background thread.
                return await Task.Run(() =>
                {
                    _isRunning = true;

                    // A new Stopwatch for each tick; its elapsed time after all phases becomes
                    // lastStepTime.
                    stopwatch = new Stopwatch();
                    stopwatch.Start();

                    stepCount++;

                    // Cancellation is only checked between phases: a phase that has started always
                    // finishes, and any queue it has cleared stays cleared. The exception thrown
                    // here is caught by RunStep's own catch, which logs it and returns data, so
                    // Step gets a result and not the exception.
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // "INSERT" newborn units into current sim data
                    if (unitsToAdd.Count > 0)
                    {
                        // Each newborn is added to the units dictionary under its ID, registered
                        // in its area with no previous area, handed to the ground unit spawner and
                        // added to safeListUnits. An ID that is already present makes
                        // Dictionary.Add throw, which ends the tick through the catch below.
                        foreach (Unit unitToAdd in unitsToAdd)
                        {
                            data.units.Add(unitToAdd.ID, unitToAdd);
                            areas.RegisterUnit(unitToAdd, null);
                            Ground.instance.unitSpawner.newBorns.Add(unitToAdd);
                            safeListUnits.Add(unitToAdd);
                        }
                        unitsToAdd.Clear();
                        if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }
                    }

                    if (unitsToKill.Count > 0)
                    {
                        foreach (Unit unitToKill in unitsToKill)
                        {
                            // Only units still in the dictionary are processed, so a unit queued
                            // twice or already removed is skipped; BeforeDie runs while the unit
                            // is still registered.
                            if (data.units.TryGetValue(unitToKill.ID, out Unit unit))
                            {
                                data.units[unitToKill.ID].BeforeDie();
                                data.units.Remove(unitToKill.ID);
                                areas.UnRegisterUnit(unitToKill);
                                safeListUnits.Remove(unitToKill);
                            }
                        }
                        unitsToKill.Clear();
                        if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }
                    }

                    if (buildingsToAdd.Count > 0 && buildingsToDestroy.Count == 0)
                    {
                        foreach (Building buildingToAdd in buildingsToAdd)
                        {
                            // A point holds at most one building: a queued building at an occupied
                            // point is skipped and then discarded when the list is cleared.
                            if (!data.buildings.ContainsKey(buildingToAdd.point))
                            {
                                data.buildings.Add(buildingToAdd.point, buildingToAdd);
                                // With the instaBuild cheat on, the building is repaired by its
                                // blueprint hitpoints and finished at once.
                                if(GameManager.instance.cheats.instaBuild.isOn)
                                {
                                    buildingToAdd.Repair(buildingToAdd.GetBlueprint().hitpoints);
                                    buildingToAdd.FinishConstruction();
                                }
                                areas.RegisterBuilding(buildingToAdd);
                                Area buildingArea = areas.GetAreaFromWorldPoint(buildingToAdd.point);
                                // Marks the region within routeReach of the point for refresh;
                                // bridges, walls and depots also mark the point for relinking.
                                // Both marks are handled by RefreshAreas and RelinkAreas after the
                                // destroy phase.
                                areas.AddRefreshArea(buildingToAdd.point, BuildingManager.routeReach);
                                if (buildingToAdd.GetBlueprint().functionBridge || buildingToAdd.GetBlueprint().functionWall || buildingToAdd.GetBlueprint().functionDepot)
                                {
                                    areas.AddRelinkArea(buildingToAdd.point);
                                }
                                safeListBuildings.Add(buildingToAdd);
                                // It might be a keep-in-storage building if the player refunded that upgrade
                                if (buildingToAdd.GetBlueprint().functionStorage && BuildingManager.instance.keepInStoragePoint != null && BuildingManager.instance.keepInStoragePoint == buildingToAdd.point)
                                {
                                    var sb = buildingToAdd as StorageBuilding;
                                    for(int mi = 0; mi < MatManager.NumOfMatTypes(); mi++)
                                    {
                                        if (BuildingManager.instance.keepInStorageAmounts[mi] > 0)
                                        {
                                            sb.storage.AddMats((Mats.Type)mi, BuildingManager.instance.keepInStorageAmounts[mi]);
                                        }
                                        sb.storage.enabled[mi] = BuildingManager.instance.keepInStorageEnabled[mi];
                                    }
                                    // Reset
                                    BuildingManager.instance.keepInStoragePoint = null;
                                    BuildingManager.instance.keepInStorageAmounts = null;
                                    BuildingManager.instance.keepInStorageEnabled = null;
                                }
                            }
                        }
                        buildingsToAdd.Clear();
                        if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }
                    }

                    // Walks the list backwards and skips null entries and buildings no longer in
                    // the dictionary.
                    if (buildingsToDestroy.Count > 0)
                    {
                        for(int i = buildingsToDestroy.Count - 1; i >= 0; i--)
                        {
                            var buildingToDestroy = buildingsToDestroy[i];
                            if (buildingToDestroy == null) continue;
                            if (!data.buildings.ContainsKey(buildingToDestroy.point)) continue;

                            // Only one saved record exists, so when several storage buildings are
                            // destroyed in one tick, the record left is from the one processed
                            // last, which is the first in the list.
                            if (buildingToDestroy.GetBlueprint().functionStorage)
                            {
                                // We want this to be kept in stored when being rebuilt
                                BuildingManager.instance.keepInStoragePoint = buildingToDestroy.point;
                                // Copy storage
                                BuildingManager.instance.keepInStorageAmounts = new int[MatManager.NumOfMatTypes()];
                                BuildingManager.instance.keepInStorageEnabled = new bool[MatManager.NumOfMatTypes()];
                                var sb = buildingToDestroy as StorageBuilding;
                                for (int mi = 0; mi < MatManager.NumOfMatTypes(); mi++)
                                {
                                    BuildingManager.instance.keepInStorageAmounts[mi] = sb.storage.NumOfMats(mi, MatContainer.MatAmountParam.stored);
                                    BuildingManager.instance.keepInStorageEnabled[mi] = sb.storage.enabled[mi];
                                }
                            }
                            // BeforeDestroy runs on the instance stored at the point, before the
                            // building is removed from the lists and areas.
                            data.buildings[buildingToDestroy.point].BeforeDestroy();
                            // Forcing for concrete from ground cleanup when buildings are destroyed without construction site
                            if (!Ground.instance.patch.OutOfBounds(buildingToDestroy.point))
                            {
                                var bo = Ground.instance.buildingSpawner.GetBuildingObject(buildingToDestroy);
                                if (bo != null)
                                {
                                    // BUT: If there is building the same point being built, do not demolish that as well! It would remove the construction
                                    bool keepRoad = true;
                                    foreach(var toAdd in buildingsToAdd)
                                    {
                                        if (toAdd.point == buildingToDestroy.point)
                                        {
                                            keepRoad = false;
                                            break;
                                        }
                                    }
                                    if (keepRoad)
                                    {
                                        Ground.instance.buildingSpawner.demolitions.Add(bo);
                                    }
                                }
                            }
                            // Same bookkeeping as the add phase, in reverse: lists, dictionary,
                            // area registration, then refresh and relink marks.
                            safeListBuildings.Remove(buildingToDestroy);
                            data.buildings.Remove(buildingToDestroy.point);
                            areas.UnRegisterBuilding(buildingToDestroy);
                            Area buildingArea = areas.GetAreaFromWorldPoint(buildingToDestroy.point);
                            areas.AddRefreshArea(buildingToDestroy.point, BuildingManager.routeReach);
                            if (buildingToDestroy.GetBlueprint().functionBridge || buildingToDestroy.GetBlueprint().functionWall || buildingToDestroy.GetBlueprint().functionDepot)
                            {
                                areas.AddRelinkArea(buildingToDestroy.point);
                            }
                        }
                        buildingsToDestroy.Clear();
                    }
                    // Runs on every tick even when nothing was queued, and handles the refresh and
                    // relink marks left by both building phases.
                    areas.RefreshAreas();
                    areas.RelinkAreas();
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // Internal global timer
                    AdvanceTime(stepTime, data);
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // Units: Move, Produce, Reproduce (these actions require parent building object!), generate new unit actions, Die
                    AdvanceUnits(stepTime, data);
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // Buildings: build, repair, produce
                    AdvanceBuildings(stepTime, data);
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // The horde advances after units and buildings, so it sees their state for
                    // this tick.
                    horde.Advance(stepTime, data);
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    hive.Advance(stepTime);
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // Blood is reset on every active area only after units, buildings, horde and
                    // hive have all advanced.
                    foreach (Area area in areas.activeAreas.Values)
                    {
                        area.ResetBlood();
                    }
                    if (token.IsCancellationRequested) { _isRunning = false; token.ThrowIfCancellationRequested(); }

                    // Quality of Life: Remove erroneous things and deadlocks
                    if (Areas.populatingAreas == false)
                    {
                        // The cleanup counter only moves while Areas.populatingAreas is false, so
                        // no cleanup runs during area population.
                        cleanupTicks++;
                    }
                    // With ticksToCleanup at 100, the passes fire at counts 99 (horde), 95
                    // (houses), 90 (units), 85 (constructions), 80 (fields), 75 (refugees) and 70
                    // (connections). The counter resets once it passes 101, so each pass runs once
                    // every 101 counted ticks. With ticksToCleanup below 30, the later offsets are
                    // negative and those passes never match.
                    if(cleanupTicks == ticksToCleanup - 1)
                    {
                        horde.Cleanup(data);
                    }
                    if (cleanupTicks == ticksToCleanup - 5)
                    {
                        CleanupHouses(data);
                    }
                    if (cleanupTicks == ticksToCleanup - 10)
                    {
                        CleanupUnits(data);
                    }
                    if (cleanupTicks == ticksToCleanup - 15)
                    {
                        CleanupConstructions(data);
                    }
                    if (cleanupTicks == ticksToCleanup - 20)
                    {
                        CleanupFields();
                    }
                    if (cleanupTicks == ticksToCleanup - 25)
                    {
                        CleanupRefugees();
                    }
                    if (cleanupTicks == ticksToCleanup - 30)
                    {
                        CleanupConnections();
                    }

                    if (cleanupTicks > ticksToCleanup)
                    {
                        cleanupTicks = 0;
                    }

                    stopwatch.Stop();
                    // ElapsedMilliseconds is a whole-millisecond long that is stored as a float.
                    this.lastStepTime = stopwatch.ElapsedMilliseconds;

                    // Here we enforce that the simulation cannot be too fast or too slow on different machines
                    // However, this does require that craftng time for buildings is frame rate independent as well (must be stored in seconds, not in frames)!
                    if (this.lastStepTime > Sim.maxSimTimeMiliSec || ActionMoveTo.skippedPF_IDcatchUp > - 1)
                    {
                        // Also taken when AdvanceUnits recorded a skipped path-finding ID this
                        // tick, shown by skippedPF_IDcatchUp being above -1.
                        SimManager.instance.TooSlow();
                    }
                    else
                    {
                        SimManager.instance.TooFast();
                    }
                    return data;
                });
            }
            catch (Exception ex)
            {
                // Catches every exception, including cancellation from the checks above, logs it
                // as an error and returns the same data reference.
                Debug.LogError(ex);
                _isRunning = false;
                return data;
            }
            finally
            {
                _isRunning = false;
            }
        }

        /// <summary>
        /// Every inhabitant slot holding -1 gets Birth called for that slot index. A house with
        /// ragProduction above zero keeps it only if some unit in safeListUnits has a collectRag
        /// action pointing at this house; the search stops at the first match. Without a match
        /// ragProduction is set to 0.
        /// </summary>
        private void CleanupHouses(SimData data)
        {
            foreach(KeyValuePair<Point, House> kvp in data.houses)
            {
                for(int i = 0; i < kvp.Value.inhabitants.Length; i++)
                {
                    if(kvp.Value.inhabitants[i] == -1)
                    {
                        kvp.Value.Birth(i);
                    }
                }

                // Remove Void Magic workers when no void temples exist anymore
                if(kvp.Value.ragProduction > 0)
                {
                    bool hasOrder = false;
                    foreach (Unit unit in SimManager.instance.sim.safeListUnits)
                    {
                        foreach (Action action in unit.actions)
                        {
                            if (action.type == Action.Type.collectRag && (action as ActionCollectRag).housePoint == kvp.Value.point)
                            {
                                hasOrder = true;
                                break;
                            }
                        }
                        if (hasOrder) break;
                    }
                    if (!hasOrder)
                    {
                        kvp.Value.ragProduction = 0;
                    }
                }
            }
        }

        /// <summary>
        /// A unit standing on a point its movement type cannot cross is moved to a random one of
        /// the surrounding points that Grid.Around8Points returns for that type; with no options it
        /// stays where it is.
        /// </summary>
        private void CleanupUnits(SimData data)
        {
            // Shift from sea (e.g. after repair and save-load)
            foreach(Unit unit in data.units.Values)
            {
                if (UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, unit.point) == false)
                {
                    Point[] options = Grid.Around8Points(unit.point, unit.GetBlueprint().movementType);
                    if (options.Length > 0)
                    {
                        unit.point = options[SimRandom.Range(0, options.Length)];
                    }
                }
            }
        }

        /// <summary>
        /// First trims the constructor list of each building under construction, walking backwards
        /// so RemoveAt does not skip entries. It drops units no longer in the dictionary, units at
        /// zero health and units without a scheduled construct action. Then it completes every
        /// construct action whose building is gone or is no longer under construction.
        /// </summary>
        private void CleanupConstructions(SimData data)
        {
            // Cleanup furnace and other constructors lists
            foreach (Building building in data.buildings.Values)
            {
                if (building.status == Building.Status.underConstruction)
                {
                    if (building.constructors != null)
                    {
                        if (building.constructors.Count > 0)
                        {
                            for (int nu = building.constructors.Count - 1; nu >= 0; nu--)
                            {
                                if (data.units.ContainsKey(building.constructors[nu].ID) == false)
                                {
                                    building.constructors.RemoveAt(nu);
                                }
                                else if (building.constructors[nu].Health() == 0)
                                {
                                    building.constructors.RemoveAt(nu);
                                }
                                else if (building.constructors[nu].ActionTypeScheduled(Action.Type.construct) == false)
                                {
                                    building.constructors.RemoveAt(nu);
                                }
                            }
                        }
                    }
                }
            }
            foreach (Unit unit in data.units.Values)
            {
                for (int na = 0; na < unit.actions.Count; na++)
                {
                    if (unit.actions[na].type == Action.Type.construct)
                    {
                        ActionConstruct construction = unit.actions[na] as ActionConstruct;
                        if (data.buildings.ContainsKey(construction.buildingPoint) == false)
                        {
                            construction.Complete();
                        }
                        else if (construction.building.status != Building.Status.underConstruction)
                        {
                            construction.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A field's farmerID of -1 means no farmer. It is reset to -1 when that unit is missing,
        /// has zero health, or has no workplace or a workplace that is not a farm.
        /// </summary>
        private void CleanupFields()
        {
            Building[] fieldBuildings = BuildingManager.instance.AllBuildingsOfType(Building.Type.field);
            foreach(Building field in fieldBuildings)
            {
                var fb = field as FieldBuilding;
                if(fb.farmerID > -1)
                {
                    Unit farmer = UnitManager.instance.GetUnit(fb.farmerID);
                    if(farmer == null || farmer.Health() == 0)
                    {
                        fb.farmerID = -1;
                    }
                    else if(farmer.GetWorkplace() == null || farmer.GetWorkplace().type != Building.Type.farm)
                    {
                        fb.farmerID = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Three passes. First, a tent with no refugee camp strictly inside the camp blueprint's
        /// serviceReach is demolished: with a reach of 20, a tent exactly 20 away from its only
        /// camp goes. Second, a finished tent with no refugee unit housed at its point is
        /// demolished. Third, a refugee whose house point has no house dies, unless the building at
        /// that point is a refugee tent.
        /// </summary>
        private void CleanupRefugees()
        {
            Building[] tents = BuildingManager.instance.AllBuildingsOfType(Building.Type.refugeeTent);
            Building[] camps = BuildingManager.instance.AllBuildingsOfType(Building.Type.refugeeCamp);
            int reach = BuildingManager.instance.blueprints[(int)Building.Type.refugeeCamp].serviceReach;

            for(int i = tents.Length - 1; i >= 0; i--)
            {
                bool campInRange = false;
                foreach (Building camp in camps)
                {
                    if (Point.Distance(tents[i].point, camp.point) < reach)
                    {
                        campInRange = true;
                        break;
                    }
                }
                if (campInRange == false)
                {
                    BuildingManager.instance.Demolish(tents[i].point);
                }
            }

            for(int i = tents.Length - 1; i >= 0; i--)
            {
                if (tents[i].status != Building.Status.underConstruction)
                {
                    bool refugeeFound = false;
                    foreach (Unit unit in SimManager.instance.sim.safeListUnits)
                    {
                        if (unit.isRefugee == true && unit.house == tents[i].point)
                        {
                            refugeeFound = true;
                            break;
                        }
                    }
                    if(refugeeFound == false)
                    {
                        BuildingManager.instance.Demolish(tents[i].point);
                    }
                }
            }

            for(int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
            {
                Unit unit = SimManager.instance.sim.safeListUnits[i];
                if (unit.isRefugee == true && BuildingManager.instance.GetHouse(unit.house) == null)
                {
                    Building home = BuildingManager.instance.GetBuilding(unit.house);
                    if(home == null || home.type != Building.Type.refugeeTent)
                    {
                        unit.Die();
                    }
                }
            }
        }

        /// <summary>
        /// Calls RefreshConnections on every building that AllBuildingsDepotFunc returns, cast to
        /// StorageBuilding.
        /// </summary>
        private void CleanupConnections()
        {
            foreach (Building depot in BuildingManager.instance.AllBuildingsDepotFunc())
            {
                (depot as StorageBuilding).RefreshConnections();
            }
        }

        /// <summary>
        /// Stops area population; any exception is logged and not passed on.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                areas?.StopPopulate();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        public bool SimIsRunning()
        {
            return _isRunning;
        }

        /// <summary>
        /// Only resets the flag; a tick that is still running goes on.
        /// </summary>
        public void Unstuck_isRunning()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Only requests cancellation and returns without waiting; the running tick notices at its
        /// next check between phases.
        /// </summary>
        public void StopStep()
        {
            try
            {
                if (stepCts != null)
                {
                    stepCts.Cancel();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The in-game clock is scaled by timeMultiplier while timePlayed grows by the raw
        /// stepTime. timePlayed is updated on this.simData, which is the same object as data when
        /// called from Step.
        /// </summary>
        private void AdvanceTime(float stepTime, SimData data)
        {
            data.dateTime = data.dateTime.AddSeconds(stepTime * timeMultiplier);
            simData.timePlayed = simData.timePlayed + stepTime;
        }

        /// <summary>
        /// First clears the passed flag on each construction site and counts launch pads holding a
        /// loaded nuke. Then it advances each unit, sums its military strength and counts nuke
        /// units, so two loaded pads plus one nuke unit give nukes = 3. firstSkippedPF_ID is reset
        /// before the units advance, and any value a unit sets is carried into skippedPF_IDcatchUp,
        /// which RunStep checks to call TooSlow.
        /// </summary>
        private void AdvanceUnits(float stepTime, SimData data)
        {
            int nukesCount = 0;
            foreach (Building building in data.buildings.Values)
            {
                if (building.constructionSite != null)
                {
                    building.constructionSite.passed = false;
                }
                if(building.type == Building.Type.launchPad)
                {
                    if((building as LaunchPadBuilding).nukeLoaded)
                    {
                        nukesCount++;
                    }
                }
            }
            int milStrength = 0;
            ActionMoveTo.firstSkippedPF_ID = -1;
            foreach (Unit unit in data.units.Values)
            {
                unit.Advance(stepTime);
                milStrength += unit.GetMilitaryStrength();
                if(unit.type == Unit.Type.nuke)
                {
                    nukesCount++;
                }
            }
            if (ActionMoveTo.firstSkippedPF_ID > -1)
            {
                ActionMoveTo.skippedPF_IDcatchUp = ActionMoveTo.firstSkippedPF_ID;
            }
            else
            {
                ActionMoveTo.skippedPF_IDcatchUp = -1;
            }
            Sim.militaryStrength = milStrength;
            Sim.nukes = nukesCount;
        }

        /// <summary>
        /// Advances every building once per tick, after all units.
        /// </summary>
        private void AdvanceBuildings(float stepTime, SimData data)
        {
            foreach (Building building in data.buildings.Values)
            {
                building.Advance(stepTime);
            }
        }

        /// <summary>
        /// Stores the view, the intro wait timer and the camera target and zoom of the current
        /// view; in other views the camera fields keep their old values. It then calls BeforeSave
        /// on each building and unit and records whether the start menu is showing.
        /// </summary>
        public void PrepareSave()
        {
            simData.gameView = GameManager.instance.gameView;
            simData.introTimer = (Tech.instance.GetTech(Tech.TechType.introWaitForSecondAttack).objective as ObjectiveWait).timer;
            switch(GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    simData.camPosX = GameManager.instance.orbitalCamera.camTarget.position.x;
                    simData.camPosY = GameManager.instance.orbitalCamera.camTarget.position.y;
                    simData.camPosZ = GameManager.instance.orbitalCamera.camTarget.position.z;
                    simData.zoomLevel = GameManager.instance.orbitalCamera.zoomLevel;
                    break;
                case GameManager.GameView.ground:
                    simData.camPosX = GameManager.instance.groundCamera.camTarget.position.x;
                    simData.camPosY = GameManager.instance.groundCamera.camTarget.position.y;
                    simData.camPosZ = GameManager.instance.groundCamera.camTarget.position.z;
                    simData.zoomLevel = GameManager.instance.groundCamera.zoomLevel;
                    break;
            }
            foreach(Building building in simData.buildings.Values)
            {
                building.BeforeSave();
            }
            foreach(Unit unit in simData.units.Values)
            {
                unit.BeforeSave();
            }
            simData.startSelection = UI.instance.startGameMenu.gameObject.activeSelf;
        }

        /// <summary>
        /// Reverses PrepareSave. Buildings and units are appended to the safe lists, which are not
        /// cleared here. In ground view the ground is prepared around the saved camera point before
        /// the camera is placed.
        /// </summary>
        public void AfterLoad()
        {
            GameManager.instance.gameView = simData.gameView;
            (Tech.instance.GetTech(Tech.TechType.introWaitForSecondAttack).objective as ObjectiveWait).timer = simData.introTimer;
            foreach (Building building in simData.buildings.Values)
            {
                building.AfterLoad();
                safeListBuildings.Add(building);
            }
            foreach (Unit unit in simData.units.Values)
            {
                unit.AfterLoad();
                safeListUnits.Add(unit);
            }
            if (simData.selectGroups == null)
            {
                simData.InitSelectGroups();
            }
            horde.AfterLoad();
            hive.AfterLoad();
            switch (simData.gameView)
            {
                case GameManager.GameView.orbital:
                    GameManager.instance.orbitalCamera.camTarget.position = new Vector3(simData.camPosX, simData.camPosY, simData.camPosZ);
                    GameManager.instance.orbitalCamera.zoomLevel = simData.zoomLevel;
                    break;
                case GameManager.GameView.ground:
                    var vect = new Vector3(simData.camPosX, simData.camPosY, simData.camPosZ);
                    Ground.instance.Prepare(Grid.Vec3ToPoint(vect));
                    GameManager.instance.groundCamera.camTarget.position = vect;
                    GameManager.instance.groundCamera.zoomLevel = simData.zoomLevel;
                    break;
            }
            // Update from old data sets
            if (simData.giantsKilled == null || simData.giantsKilled.Length < Enum.GetValues(typeof(Giant.Type)).Length)
            {
                // A fresh zeroed array replaces the short one, so any counts it held are not
                // carried over.
                simData.giantsKilled = new int[Enum.GetValues(typeof(Giant.Type)).Length];
            }
            if (simData.startSelection)
            {
                UI.instance.startGameMenu.gameObject.SetActive(true);
            }
            Construction.instance.FillConstructionMenu();
            // The game speed is set back to normal after each load.
            SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
        }

        /// <summary>
        /// Each target closer than nukeRadius takes (1 - dist / maxRadius) * basicDamage: with
        /// radius 25 and a basic damage of 1000, a unit 10 away takes 600. Enemies and hives are
        /// not hurt directly; their damage is recorded in horde.killNuke by point, and only the
        /// first entry for a point is kept. Giants are checked over the whole list regardless of
        /// area.
        /// </summary>
        public void DetonateNuke(Point nukePoint)
        {
            float nukeDamage = UnitManager.instance.blueprints[(int)Unit.Type.nuke].basicDamage;
            float maxRadius = nukeRadius; // or more than 1 area width or height!
            NukeExplosion.nukePoint = nukePoint;
            horde.killNuke.Clear();
            // Samples one world point per area across the radius plus one area of margin on each
            // side, so every area the blast can reach is visited, once.
            HashSet<Area> seen = new HashSet<Area>();
            for (int x = nukePoint.x - nukeRadius - Area.areaSize; x <= nukePoint.x + nukeRadius + Area.areaSize; x = x + Area.areaSize)
            {
                for (int y = nukePoint.y - nukeRadius - Area.areaSize; y <= nukePoint.y + nukeRadius + Area.areaSize; y = y + Area.areaSize)
                {
                    Point areaPoint = new Point(x, y);
                    Area area = areas.GetAreaFromWorldPoint(areaPoint);
                    // HashSet.Add returns false for an area already visited, so no area is damaged
                    // twice even when samples overlap.
                    if (area != null && seen.Add(area))
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                float dist = Point.Distance(nukePoint, building.point);
                                if (dist < nukeRadius)
                                {
                                    building.Damage((1.0f - (dist / maxRadius)) * nukeDamage);
                                }
                            }
                        }
                        if (area.units != null)
                        {
                            foreach (Unit unit in area.units)
                            {
                                float dist = Point.Distance(nukePoint, unit.point);
                                if (dist < nukeRadius)
                                {
                                    unit.Hurt((1.0f - (dist / maxRadius)) * nukeDamage);
                                }
                            }
                        }
                        if (area.houses != null)
                        {
                            foreach (Point housePoint in area.houses)
                            {
                                float dist = Point.Distance(nukePoint, housePoint);
                                if (dist < nukeRadius)
                                {
                                    // Houses are stored in areas as points and are looked up
                                    // through BuildingManager; a point without a house is skipped.
                                    House house = BuildingManager.instance.GetHouse(housePoint);
                                    if (house != null)
                                    {
                                        house.Damage((1.0f - (dist / maxRadius)) * nukeDamage);
                                    }
                                }
                            }
                        }
                        if (area.enemies != null)
                        {
                            foreach (Point enemy in area.enemies)
                            {
                                float dist = Point.Distance(nukePoint, enemy);
                                if (dist < nukeRadius && !horde.killNuke.ContainsKey(enemy))
                                {
                                    horde.killNuke.Add(enemy, (1.0f - (dist / maxRadius)) * nukeDamage);
                                }
                            }
                        }
                        if(area.hives != null)
                        {
                            foreach(Point hive in area.hives)
                            {
                                float dist = Point.Distance(nukePoint, hive);
                                if(dist < nukeRadius && !horde.killNuke.ContainsKey(hive))
                                {
                                    horde.killNuke.Add(hive, (1.0f - (dist / maxRadius)) * nukeDamage);
                                }
                            }
                        }
                    }
                }
            }
            for(int i = simData.giants.Count - 1; i >= 0; i--)
            {
                float dist = Point.Distance(nukePoint, simData.giants[i].point);
                if (dist < nukeRadius)
                {
                    simData.giants[i].Hurt((1.0f - (dist / maxRadius)) * nukeDamage);
                }
            }
            // Sets the flags on SimManager.instance.sim rather than on this instance, then unlocks
            // the nuke achievement.
            SimManager.instance.sim.hive.nukeOff = true;
            SimManager.instance.sim.simData.nukeFired = true;

            SteamIntegration.instance.UnlockAchievement("ACH_NUKE");
        }

        /// <summary>
        /// Returns false when there is no focus point, which is the case outside ground view;
        /// otherwise it compares the squared distance with focusDist.
        /// </summary>
        public bool IsFocused(Point point)
        {
            if(focusPoint == null)
            {
                return false;
            }
            return Point.SquareDist(focusPoint, point) < focusDist;
        }
    }
}
