/*
 * Mirrors the simulation onto the orbital globe with pooled markers, but only while SimIsRunning
 * reports false. Each FixedUpdate draws nuke carriers directly. It then starts ShowSatView unless
 * a pass is still in flight. That coroutine syncs building, bug attack, nest, unit and enemy
 * markers with the sim, tracking them in dictionaries keyed by tile Point. It spreads the work
 * over frames in batches unless flushAll is set. Clear, ShowImmediate and Interupt stop the pass
 * and reset allDone, so the next FixedUpdate starts a fresh one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor {
    public partial class SatView : MonoBehaviour {
        /// <summary>
        /// Assigned in Start; nothing here clears it.
        /// </summary>
        public static SatView instance;

        /// <summary>
        /// Read only at the end of a ShowSatView pass, which then clears it and calls ZoomChange.
        /// </summary>
        public static bool zoomChanged;

        /// <summary>
        /// Keyed by tile, so each tile has at most one building marker.
        /// </summary>
        public Dictionary<Point, SatBuilding> buildings = new Dictionary<Point, SatBuilding>();
        public static readonly int SatEnemyColorPropertyID = Shader.PropertyToID("_BaseColor");

        public Transform buildingMaster;
        public ObjectPool buildingPool;
        /// <summary>
        /// Each of these scales sets a marker's localScale, and its x component becomes the
        /// marker's orbitResize.baseSize.
        /// </summary>
        public Vector3 buildingScale;
        public Vector3 iconScale;
        public Vector3 wallScale;
        public Vector3 roadScale;

        public Vector3 unitScale;
        /// <summary>
        /// Used as the base size for nuke and rocket units, and for nuke carriers drawn by
        /// DrawNukes.
        /// </summary>
        public Vector3 nukeScale;
        public Transform unitMaster;
        public ObjectPool unitPool;

        public Material housekeeperSelectedMat;
        public Material housekeeperUnSelectedMat;
        public Material soldierSelectedMat;
        public Material soldierUnSelectedMat;
        public Material vehicleSelectedMat;
        public Material vehicleUnSelectedMat;
        public Material buildingSelectedMat;
        public Material buildingUnSelectedMat;
        public Material buildingDepotMat;
        public Material nukeMat;

        public Transform enemyMaster;
        public ObjectPool enemyPool;

        public Transform bugAttackMaster;
        public ObjectPool bugAttackPool;
        /// <summary>
        /// Fixed objects, not pooled; ShowSatView moves and shows one per living hive and hides the
        /// rest.
        /// </summary>
        public List<SatBugAttack> nestObjects;

        public Transform nukeBoomMaster;

        /// <summary>
        /// An enemy marker appears only when a tile holds at least this many enemies, and is
        /// returned once it falls below.
        /// </summary>
        public float minBugPresence = 10;

        /// <summary>
        /// Keyed by tile, so all units standing on one tile share a single marker.
        /// </summary>
        public Dictionary<Point, SatUnit> units = new Dictionary<Point, SatUnit>();
        public Dictionary<Point, EnemySatObject> enemies = new Dictionary<Point, EnemySatObject>();
        public List<SatBugAttack> bugAttacks = new List<SatBugAttack>();

        /// <summary>
        /// True when no ShowSatView pass is running; FixedUpdate uses it to avoid starting
        /// overlapping passes.
        /// </summary>
        public bool allDone = true;

        /// <summary>
        /// Tiles showing a nuke carrier marker, checked every FixedUpdate so markers vanish even
        /// between full passes.
        /// </summary>
        private List<Point> nukeList = new List<Point>();
        /// <summary>
        /// These reusable lists collect keys to drop after a dictionary is enumerated, since
        /// removing during foreach would throw.
        /// </summary>
        private List<Point> buildingsToRemove = new List<Point>();
        private List<Point> enemiesToRemove = new List<Point>();
        private List<Point> unitsToRemove = new List<Point>();

        /// <summary>
        /// Counts items across all stages of one pass and is reset only at its start, so one
        /// stage's leftover count carries into the next.
        /// </summary>
        private int batchCount;
        public int maxBatch = 256;
        /// <summary>
        /// Set by ShowImmediate so the next pass never yields and finishes within the FixedUpdate
        /// that starts it; the pass clears it at its end.
        /// </summary>
        private bool flushAll;


        private void Start()
        {
            instance = this;
        }

        private void FixedUpdate() {
            if (SimManager.instance.sim == null) {
                return;
            }
            // The globe is updated only while the simulation is not running.
            if (SimManager.instance.SimIsRunning()) {
                return;
            }
            DrawNukes();
            if (allDone) {
                allDone = false;
                StartCoroutine(ShowSatView());
            }
        }

        void DrawNukes() {
            for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--) {
                // Re-checks the index against the current count, so a list that shrank since the
                // loop began is not read out of range.
                if (i <= SimManager.instance.sim.safeListUnits.Count - 1) {
                    Unit u = SimManager.instance.sim.safeListUnits[i];
                    if (u.HasNuke() && u.Health() != 0) {
                        // A tile already showing an ordinary unit marker keeps that marker and its
                        // base size; only position and material are refreshed.
                        if (!units.ContainsKey(u.point)) {
                            SatUnit newUnit = unitPool.Request(unitMaster).GetComponent<SatUnit>();
                            // The second argument differs per marker kind: 0 for enemies, 1 for
                            // buildings, 2 for units and 3 for bug attacks and nests.
                            newUnit.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(u.point, 2);
                            // Facing the world origin turns each marker toward the globe's centre.
                            newUnit.transform.LookAt(Vector3.zero);
                            units.Add(u.point, newUnit);
                            newUnit.point = u.point;
                            SetMat(newUnit, u.point);
                            newUnit.orbitResize.baseSize = nukeScale.x;
                            newUnit.orbitResize.ResizeUpdate();
                            if (!nukeList.Contains(u.point)) {
                                nukeList.Add(u.point);
                            }
                        } else {
                            if (units.TryGetValue(u.point, out SatUnit existingUnit)) {
                                existingUnit.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(u.point, 2);
                                existingUnit.transform.LookAt(Vector3.zero);
                                SetMat(existingUnit, u.point);
                                if (!nukeList.Contains(u.point)) {
                                    nukeList.Add(u.point);
                                }
                                existingUnit.orbitResize.ResizeUpdate();
                            }
                        }
                    }
                }
            }
            //loop all nukes
            for (int i = nukeList.Count - 1; i >= 0; i--) {
                //if we no longer have units on the tile remove from memory
                if (UnitManager.instance.UnitsOnTile(nukeList[i], false).Length == 0 && units.TryGetValue(nukeList[i], out SatUnit satUnit)) {
                    unitPool.Return(satUnit.gameObject);
                    units.Remove(nukeList[i]);
                    nukeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine started from FixedUpdate and sets allDone back to true only after
        /// all stages finish.
        /// </summary>
        IEnumerator ShowSatView() {
            batchCount = 0;

            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                Building building = SimManager.instance.sim.safeListBuildings[i];
                // The pass yields once the count passes maxBatch. With 256, items 1 to 256 run,
                // item 257 yields a frame and the count restarts.
                if (!flushAll) {
                    batchCount++;
                    if (batchCount > maxBatch) {
                        batchCount = 0;
                        yield return null;
                    }
                }

                //add
                if (!buildings.ContainsKey(building.point)) {
                    // At graphicsDetail 0, roads without a marker are skipped; road markers added
                    // earlier are still updated below.
                    if (Settings.instance.gameSettings.graphicsDetail == 0 && building.GetBlueprint().functionRoad) {
                        continue;
                    }

                    //we need to add it
                    GameObject newSatBuilding = buildingPool.Request(buildingMaster);
                    newSatBuilding.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(building.point, 1);

                    SatBuilding satBuilding = newSatBuilding.GetComponent<SatBuilding>();

                    // Tested in this order, so a road that is also a wall gets roadScale. Only a
                    // building whose blueprint has no satMat gets buildingScale; every other
                    // building gets iconScale.
                    if (building.GetBlueprint().functionRoad) {
                        newSatBuilding.transform.localScale = roadScale;
                        satBuilding.orbitResize.baseSize = roadScale.x;
                    } else if (building.GetBlueprint().functionWall) {
                        newSatBuilding.transform.localScale = wallScale;
                        satBuilding.orbitResize.baseSize = wallScale.x;
                    } else if (BuildingManager.instance.blueprints[(int)building.type].satMat == null) {
                        newSatBuilding.transform.localScale = buildingScale;
                        satBuilding.orbitResize.baseSize = buildingScale.x;
                    } else {
                        newSatBuilding.transform.localScale = iconScale;
                        satBuilding.orbitResize.baseSize = iconScale.x;
                    }

                    newSatBuilding.transform.LookAt(Vector3.zero);

                    satBuilding.point = building.point;
                    satBuilding.orbitResize.ResizeUpdate();

                    buildings.Add(building.point, satBuilding);

                    // Argument 1 marks the currently selected building and 0 every other one; the
                    // update branch below repeats this every pass.
                    if (Select.instance.selectedBuilding != null && Select.instance.selectedBuilding.point == building.point) {
                        satBuilding.SetSelected(1, building.type);
                    } else {
                        satBuilding.SetSelected(0, building.type);
                    }
                }
                //update
                else if (buildings.TryGetValue(building.point, out SatBuilding satBuilding)) {
                    // The building at a tile can change type, so the marker's type is refreshed on
                    // each pass.
                    satBuilding.btype = building.type;
                    if (Select.instance.selectedBuilding != null && Select.instance.selectedBuilding.point == satBuilding.point) {
                        satBuilding.SetSelected(1, building.type);
                    } else {
                        satBuilding.SetSelected(0, building.type);
                    }
                }
            }

            //remove
            buildingsToRemove.Clear();
            foreach (KeyValuePair<Point, SatBuilding> kvp in buildings) {
                // Removal is judged against simData.buildings rather than the safe list the add
                // loop walked.
                if (!SimManager.instance.sim.simData.buildings.ContainsKey(kvp.Key)) {
                    //we need to remove it
                    buildingPool.Return(kvp.Value.gameObject);
                    buildingsToRemove.Add(kvp.Key);
                }
            }
            foreach (Point point in buildingsToRemove) {
                buildings.Remove(point);
            }

            //draw bug attacks and save list of points to save performance
            List<Point> bugAttackPoints = new List<Point>();
            for (int i = 0; i < SimManager.instance.sim.simData.bugAttacks.Count; i++) {
                // Bug attacks are included only when ShoWskull returns true.
                if (SimManager.instance.sim.simData.bugAttacks[i].ShoWskull()) {
                    bugAttackPoints.Add(SimManager.instance.sim.simData.bugAttacks[i].point);
                }
            }
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--) {
                // Living giants are added unless their tile is already listed; duplicates among
                // the bug attacks themselves are kept.
                if (SimManager.instance.sim.simData.giants[i].Health() > 0 && !bugAttackPoints.Contains(SimManager.instance.sim.simData.giants[i].point)) {
                    bugAttackPoints.Add(SimManager.instance.sim.simData.giants[i].point);
                }
            }

            // Markers are reused by index: marker i moves to point i, and extra points get new
            // markers. Example: 5 markers and 3 points move markers 0 to 2, and the loop below
            // returns markers 4 and 3.
            for (int i = 0; i < bugAttackPoints.Count; i++) {
                if (bugAttacks.Count > i) {
                    bugAttacks[i].point = bugAttackPoints[i];
                    bugAttacks[i].transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(bugAttackPoints[i], 3);
                    bugAttacks[i].transform.LookAt(Vector3.zero);
                } else {
                    SatBugAttack newSatObject = bugAttackPool.Request(bugAttackMaster).GetComponent<SatBugAttack>();
                    newSatObject.point = bugAttackPoints[i];
                    newSatObject.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(bugAttackPoints[i], 3);
                    newSatObject.transform.LookAt(Vector3.zero);
                    bugAttacks.Add(newSatObject);
                }
            }
            for (int i = bugAttacks.Count - 1; i >= bugAttackPoints.Count; i--) {
                bugAttackPool.Return(bugAttacks[i].gameObject);
                bugAttacks.RemoveAt(i);
            }
            
            //colony stuff
            Point[] homePointsArray = SimManager.instance.sim.hive.AliveHivesPoints();

            // Hive points beyond nestObjects.Count get no marker.
            for (int i = 0; i < nestObjects.Count(); i++) {
                if (i < homePointsArray.Length) {
                    nestObjects[i].point = homePointsArray[i];
                    nestObjects[i].transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(homePointsArray[i], 3);
                    nestObjects[i].transform.LookAt(Vector3.zero);
                    nestObjects[i].gameObject.SetActive(true);
                } else {
                    nestObjects[i].gameObject.SetActive(false);
                }
            }

            //units
            for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--) {
                // The list can change while the coroutine waits between frames, so each index is
                // re-checked before use.
                if (i <= SimManager.instance.sim.safeListUnits.Count - 1) {
                    Unit u = SimManager.instance.sim.safeListUnits[i];

                    if (!flushAll) {
                        batchCount++;
                        if (batchCount > maxBatch) {
                            batchCount = 0;
                            yield return null;
                        }
                    }

                    //add
                    if (!u.IsSeatedCrew() && u.Health() != 0) {
                        if (!units.ContainsKey(u.point)) {
                            //we need to add it
                            SatUnit newUnit = unitPool.Request(unitMaster).GetComponent<SatUnit>();
                            newUnit.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(u.point, 2);
                            newUnit.transform.LookAt(Vector3.zero);
                            units.Add(u.point, newUnit);
                            newUnit.point = u.point;

                            SetMat(newUnit, u.point);

                            // Nuke and rocket units use nukeScale; all others use unitScale.
                            if (u.type == Unit.Type.nuke || u.type == Unit.Type.rocket) {
                                newUnit.orbitResize.baseSize = nukeScale.x;
                            } else {
                                newUnit.orbitResize.baseSize = unitScale.x;
                            }

                            newUnit.orbitResize.ResizeUpdate();
                        }
                        //update
                        else {
                            if (units.TryGetValue(u.point, out SatUnit existingUnit)) {
                                existingUnit.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(u.point, 2);
                                existingUnit.transform.LookAt(Vector3.zero);
                                SetMat(existingUnit, u.point);
                            }
                        }
                    }
                }
            }

            //remove
            unitsToRemove.Clear();
            foreach (SatUnit unit in units.Values) {
                // A marker stays while UnitsOnTile reports any unit on its tile, even one that is
                // not drawn.
                if (UnitManager.instance.UnitsOnTile(unit.point, false).Length == 0) {
                    unitPool.Return(unit.gameObject);
                    unitsToRemove.Add(unit.point);
                }
            }
            foreach (Point point in unitsToRemove) {
                units.Remove(point);
            }

            //enemies
            int skip = Orbital.instance.orbitalCamera.zoomLevel;
            if (skip == 0) {
                skip = 1;
            }
            for (int i = SimManager.instance.sim.safeListEnemies.Count - 1; i >= 0; i--) {
                if (i < SimManager.instance.sim.safeListEnemies.Count) {
                    var pos = SimManager.instance.sim.safeListEnemies[i];
                    //set up flag for performance sake
                    bool render = pos.y % skip == 0 && pos.x % skip == 0;

                    if (!flushAll) {
                        batchCount++;
                        // Enemy stages allow twice maxBatch between yields.
                        if (batchCount > maxBatch * 2) {
                            batchCount = 0;
                            yield return null;
                        }
                    }

                    //add
                    if (render && !enemies.ContainsKey(pos)) {
                        if (SimManager.instance.sim.horde.NumOfEnemies(pos) >= minBugPresence) {
                            GameObject newSatEnemy = enemyPool.Request(enemyMaster);
                            newSatEnemy.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(pos, 0);
                            newSatEnemy.transform.LookAt(Vector3.zero);
                            EnemySatObject satEnemy = newSatEnemy.GetComponent<EnemySatObject>();
                            satEnemy.point = pos;
                            satEnemy.UpdateImage();
                            enemies.Add(pos, satEnemy);
                            satEnemy.orbitResize.ResizeUpdate();
                        }
                    }
                }
            }

            //loop all enemies
            enemiesToRemove.Clear();
            // Markers on tiles that no longer fit the stride are also returned, so a changed zoom
            // thins them out.
            foreach (KeyValuePair<Point, EnemySatObject> kvp in enemies) {
                if (!flushAll) {
                    batchCount++;
                    if (batchCount > maxBatch * 2) {
                        batchCount = 0;
                        yield return null;
                    }
                }
                //if too few enemies remain on the tile remove from memory
                if (SimManager.instance.sim.horde.NumOfEnemies(kvp.Key) < minBugPresence
                    || kvp.Key.y % skip != 0 || kvp.Key.x % skip != 0) {

                    enemyPool.Return(kvp.Value.gameObject);
                    enemiesToRemove.Add(kvp.Key);
                }
                //update
                else {
                    // ZoomChange only flags enemy markers, so their resizing happens here, spread
                    // over the batched frames.
                    if (kvp.Value.orbitResize.resizeScheduled) {
                        kvp.Value.orbitResize.ResizeUpdate();
                    }
                    // Images of existing enemy markers are refreshed only at graphicsDetail above
                    // 0; new markers always get one when added.
                    if (Settings.instance.gameSettings.graphicsDetail > 0) {
                        kvp.Value.UpdateImage();
                    }
                }
            }
            foreach (Point point in enemiesToRemove) {
                enemies.Remove(point);
            }

            //zoom changes
            if (zoomChanged) {
                zoomChanged = false;
                ZoomChange();
            }

            // Resetting here makes only the single pass after ShowImmediate run unbatched.
            flushAll = false;
            allDone = true;
            yield return null;
        }

        /// <summary>
        /// Does nothing when no sim is loaded. ReturnAll reparents every marker under its pool
        /// before Utils.DeleteChildren runs on the pool transform, so that call also reaches the
        /// returned markers.
        /// </summary>
        public void Clear() {
            if (!SimManager.instance.SimIsLoaded()) {
                return;
            }

            //stop all running updates
            flushAll = false;
            // Stopping the pass first keeps it from adding markers while the dictionaries are
            // being emptied.
            StopAllCoroutines();

            buildingPool.ReturnAll(buildingMaster);
            buildings.Clear();
            Utils.DeleteChildren(buildingPool.transform);

            unitPool.ReturnAll(unitMaster);
            units.Clear();
            Utils.DeleteChildren(unitPool.transform);

            enemyPool.ReturnAll(enemyMaster);
            enemies.Clear();
            Utils.DeleteChildren(enemyPool.transform);

            bugAttackPool.ReturnAll(bugAttackMaster);
            bugAttacks.Clear();
            Utils.DeleteChildren(bugAttackPool.transform);

            allDone = true;
        }

        /// <summary>
        /// With allDone true, the next FixedUpdate starts a pass at once, and flushAll makes it run
        /// to completion in that call.
        /// </summary>
        public void ShowImmediate() {
            StopAllCoroutines();
            allDone = true;
            flushAll = true;
        }

        /// <summary>
        /// Has no effect while an immediate pass is pending, so it cannot cancel ShowImmediate.
        /// Otherwise the current pass is dropped and the next FixedUpdate starts a new one from the
        /// first building.
        /// </summary>
        public void Interupt() {
            if (flushAll) {
                return;
            }
            StopAllCoroutines();
            allDone = true;
        }

        /// <summary>
        /// Unit and building markers are resized now. Enemy markers are only flagged, so
        /// ShowSatView resizes them during its batched enemy loop.
        /// </summary>
        public void ZoomChange() {
            //resize
            foreach (SatUnit u in units.Values) {
                u.orbitResize.ResizeUpdate();
            }
            foreach (EnemySatObject u in enemies.Values) {
                u.orbitResize.resizeScheduled = true;
            }
            foreach (SatBuilding u in buildings.Values) {
                u.orbitResize.ResizeUpdate();
            }
        }
    }
}
