/*
 * Manages one colony house: its tile, a liberation value, water and food stocks, and three
 * inhabitant slots holding unit IDs, where -1 marks an empty slot. Damage lowers liberation,
 * scaled by the difficulty's modifier. Birth fills a slot only once liberation reaches 100. Slot 0
 * spawns a housekeeper at no cost. Slots 1 and 2 spawn recruits paid from water and food
 * respectively, each costing ResourceNeed, which grows with the sim's unit count.
 */
using System;
using UnityEngine;

namespace Brinetor {
    [Serializable]
    public class House {
        public Point point;
        /// <summary>
        /// Birth requires at least 100 here; Damage lowers it toward zero, and nothing in this
        /// class raises it.
        /// </summary>
        public float liberation;
        public int[] inhabitants;
        public int water;
        public int food;

        public float ragProduction;
        public static float ragProductionTime = 1f;

        public House(Point point) {
            this.point = point;
            inhabitants = new int[3];
            for (int i = 0; i < inhabitants.Length; i++) {
                inhabitants[i] = -1;
            }
        }

        public void Damage(float damage) {
            damage *= EnemyManager.instance.houseDamageModifiers[Settings.instance.gameSettings.difficulty];
            // A liberation already at zero or below is left as it is. Example: liberation 30,
            // damage 10 and modifier 1.5 leave 15; damage 40 would clamp it to 0.
            if (liberation > 0) {
                float remaining = liberation - damage;
                if (remaining > 0) {
                    liberation = remaining;
                } else {
                    liberation = 0;
                }
            }
        }

        public static int ResourceNeed() {
            if (!SimManager.instance.SimIsLoaded()) {
                return 0;
            }
            // Cost per birth is 5 plus the squared unit count in thousands, floored. 999 units
            // give 5, 1000 give 6, 2000 give 5+4=9, and 4000 give 21, which the clamp caps at 15.
            // It is 0 when no sim is loaded.
            float thousands = SimManager.instance.sim.simData.units.Count * 0.001f;
            return Mathf.Clamp(5 + Mathf.FloorToInt(thousands * thousands), 5, 15);
        }

        public bool Birth(int index) {
            if (liberation >= 100) {
                if (inhabitants[index] == -1) {
                    //spawn one
                    Unit unit = null;
                    if (index == 0) {
                        unit = UnitManager.instance.AddUnit(Unit.Type.housekeeper, point, point);
                    }
                    // A request for slot 2 while slot 1 is empty fills slot 1 instead, paid with
                    // water. The emptiness test above checked only slot 2.
                    if (index == 2 && inhabitants[1] == -1) {
                        index = 1;
                    }
                    if (index == 1) {
                        if (water >= ResourceNeed()) {
                            unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, point);
                            water -= ResourceNeed();
                        }
                    }
                    if (index == 2) {
                        if (food >= ResourceNeed()) {
                            unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, point);
                            food -= ResourceNeed();
                        }
                    }

                    //born a unit
                    if (unit != null) {
                        // Reached only when a unit was spawned. A recruit slot short of its
                        // resource leaves unit null, spends nothing and makes Birth return false.
                        SimManager.instance.sim.simData.unitsBorn++;
                        inhabitants[index] = unit.ID;
                        if (index == 0) {
                            //set workplace
                            Building firstFree = SimManager.instance.sim.areas.FindVacantJob(point, Construction.searchForWorkersDistance, unit);
                            if (firstFree != null) {
                                unit.SetWorkplace(firstFree);
                            }

                            //equip by default
                            Building markeyPlace = SimManager.instance.sim.areas.FindClosestBuilding(point, Building.Type.marketplace, Building.Status.open, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach);
                            // With no open marketplace within the blueprint's serviceReach, the
                            // housekeeper just steps out. Otherwise the marketplace's rally point
                            // decides whether it gets equipped.
                            if (markeyPlace == null) {
                                unit.StepOut(true);
                            } else {
                                Building finalDestination = BuildingManager.instance.GetBuilding(markeyPlace.rallyPoint);
                                if (finalDestination != null && (finalDestination.type == Building.Type.firingRange || finalDestination.type == Building.Type.fittingStation)) {
                                    StorageBuilding rifle = finalDestination as StorageBuilding;
                                    // Equipping is queued only when that building holds an
                                    // available backpack. If no vacant job was found above, a
                                    // low-priority move to the unit's own point follows the equip
                                    // action.
                                    if (rifle.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.available) > 0) {
                                        unit.actions.Add(new ActionEquip(unit, rifle));
                                        if(unit.GetWorkplace() == null)
                                        {
                                            unit.actions.Add(new ActionMoveTo(unit, unit.point, ActionMoveTo.MovePriority.low, null, false));
                                        }
                                    }
                                }
                            }
                        } else {
                            //born at markeyplace
                            Building markeyPlace = SimManager.instance.sim.areas.FindClosestBuilding(point, Building.Type.marketplace, Building.Status.open, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach);
                            if (markeyPlace == null) {
                                unit.StepOut(true);
                            } else {
                                unit.RallyTo(markeyPlace.point, true);
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
