/*
 * Simulates one unit, a person or a vehicle, on the grid: its position, health, experience,
 * equipment, loaded rounds, carried materials, vehicle crew and a queue of actions of which only
 * the head runs each step. Advance drives everything. It first lets Combat insert a fight or set a
 * target, drops a medic that can no longer help, and advances the head action. When the queue is
 * empty it queues self-healing, driving, or a job found by LookForJob. For factories and logistics
 * buildings, LookForJob asks DoLogistics, which ranks possible hauls in a min-priority queue
 * filled from depot connections or by ProcessTask. Live links to the vehicle, crew and workplace
 * become IDs and a point in BeforeSave and are rebuilt in AfterLoad, while most limits and stats
 * come from the blueprint looked up by type.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;
using UnityEngine;

namespace Brinetor {
    /// <summary>
    /// The run-time links inVehicle, crew and workplace are NonSerialized and are saved through
    /// _inVehicle, _crew and workPoint instead. Two Unit references compare equal with == whenever
    /// their IDs match.
    /// </summary>
    [Serializable]
    public class Unit : ISavable {
        /// <summary>
        /// Categories tested by Filter. The array overload of Filter requires every listed category
        /// to match.
        /// </summary>
        public enum UnitFilter {
            military,
            melee,
            ranged,
            nonMilitary,
            housekeeper,
            soldier,
            vehicle,
            recruit,
            veteran,
            elite
        }

        /// <summary>
        /// Only offensive units run the periodic idle enemy search at the end of Combat and the
        /// extended search when nothing is in ranged reach. Both stances still fight enemies that
        /// are already around them.
        /// </summary>
        public enum Stance {
            defensive,
            offensive
        }

        /// <summary>
        /// GetBlueprint indexes UnitManager blueprints with the numeric value, so member order must
        /// match the blueprint array. Recruit, veteran and elite form the promotion path used by
        /// GainXP.
        /// </summary>
        public enum Type {
            none,
            recruit,
            housekeeper,
            cart,
            raft,
            veteran,
            elite,
            truck,
            barge,
            baloon,
            zeppelin,
            tank,
            nuke,
            rocket,
            spaceShuttle,
            mech,
            gunboat,
            containerCargo
        }

        /// <summary>
        /// Fraction of raw damage that becomes partial experience in Hurt. At 0.025, 40 points of
        /// damage taken before armour add up to one GainXP call.
        /// </summary>
        [NonSerialized]
        static float hurtXPrate = 0.025f;
        /// <summary>
        /// Health ratio below which Wounded is true. At 0.6, a unit with 100 hitpoints counts as
        /// wounded at 59.9 but not at 60.
        /// </summary>
        [NonSerialized]
        public static float woundedThreshhold = 0.6f;
        /// <summary>
        /// Seconds an idle offensive unit waits between its enemy searches at the end of Combat.
        /// SetOffensiveStance preloads the timer with this value, so the first search is not
        /// delayed.
        /// </summary>
        static float searchForEnemyTime = 2f;
        /// <summary>
        /// Seconds between ranged target searches. This uses the same searchForEnemy timer as the
        /// offensive search, so each search also advances the other's clock.
        /// </summary>
        static float searchForRangedTime = 1f;
        /// <summary>
        /// Range within which LookForAmmo asks the area registry for a unit that can bring
        /// ammunition.
        /// </summary>
        public static int ammoSearchRange = 8;
        /// <summary>
        /// Seconds between LookForAmmo checks, counted in lookingForAmmoTime.
        /// </summary>
        static float lookForAmmoTime = 7f;

        public Stance stance;
        /// <summary>
        /// Unique within a simulation, taken from simData.lastUnitID in the constructor. Equality,
        /// hashing and every saved reference to another unit use it.
        /// </summary>
        public int ID;

        /// <summary>
        /// Selects the blueprint for every stat lookup. GainXP changes it on promotion, which
        /// changes hitpoints, capacity and allowed equipment at once.
        /// </summary>
        public Type type;
        /// <summary>
        /// Grid cell the unit occupies. Write it through the point property so area registration
        /// follows the move. Only the constructor writes the field directly, setting areaPoint
        /// alongside it.
        /// </summary>
        private Point _point;

        public bool isRefugee;
        /// <summary>
        /// Position on the ground plane in world space. At creation it is jittered up to a quarter
        /// cell from the cell's base position, so units created on the same cell do not overlap
        /// exactly.
        /// </summary>
        public float worldX;
        public float worldZ;
        /// <summary>
        /// Action queue. Only actions[0] is advanced each step, and inserting at index 0 interrupts
        /// the current action rather than replacing it.
        /// </summary>
        public List<Action> actions;

        /// <summary>
        /// Carried materials. Capacity starts at the blueprint's basicCapacity, is raised by a
        /// backpack, and is never below basicCapacity after AfterLoad.
        /// </summary>
        public MatContainer mats;

        /// <summary>
        /// Rounds loaded into each ranged weapon. Relaod refills a weapon from one stored magazine
        /// material only when its count has reached zero.
        /// </summary>
        public int arrows;
        public int bullets;
        public int granades;
        /// <summary>
        /// Healing left from a bandage already in use. A positive value lets an idle wounded unit
        /// heal itself in Hurt, and lets a first aid worker seek patients without stocked bandages.
        /// </summary>
        public float bandageHeal;

        [NonSerialized]
        public AreaPoint areaPoint;

        /// <summary>
        /// Saved location of the workplace, used by AfterLoad to find the building again because
        /// the reference itself is not serialized. SetWorkplace and NullWorkplace keep it in step
        /// with workplace.
        /// </summary>
        Point workPoint;
        [NonSerialized]
        Building workplace;
        
        /// <summary>
        /// Location of the home house. Die clears this unit's ID from that house's inhabitants and
        /// calls Birth for the freed slot.
        /// </summary>
        public Point house;

        /// <summary>
        /// Partial experience from damage taken. It turns into one GainXP call when it reaches 1.
        /// </summary>
        float hurtXP;
        /// <summary>
        /// Experience points since the last promotion; reset to zero when GainXP promotes.
        /// </summary>
        int _XP;

        float _health;
        /// <summary>
        /// Unit assigned to heal this one. CheckMedic clears it when the medic is dead or carries
        /// no bandages.
        /// </summary>
        [NonSerialized]
        public Unit medic;
        /// <summary>
        /// Vehicle ID, or -1 when not aboard, written by BeforeSave. inVehicle is the live
        /// reference rebuilt from it in AfterLoad.
        /// </summary>
        int _inVehicle;
        [NonSerialized]
        public Unit inVehicle;
        /// <summary>
        /// Crew IDs written by BeforeSave. crew is the live list and can be null until
        /// CanBoardVehicle or AddCrew creates it. Index 0 is the driver.
        /// </summary>
        List<int> _crew;
        [NonSerialized]
        public List<Unit> crew;
        /// <summary>
        /// Equipped items. Melee and ranged weapons exclude each other: AddEquipment enforces this
        /// and AfterLoad repairs saved lists. HasEquipment recreates the list if it is null.
        /// </summary>
        List<Mats.Type> _equipment = new List<Mats.Type>();
        [NonSerialized]
        float searchForEnemy;
        [NonSerialized]
        public Unit ammoBoy;
        [NonSerialized]
        float lookingForAmmoTime;


        /// <summary>
        /// Filling the timer to its full period makes the next idle Combat call run the offensive
        /// enemy search immediately instead of two seconds later.
        /// </summary>
        public void SetOffensiveStance() {
            stance = Stance.offensive;
            searchForEnemy = searchForEnemyTime;
        }
        /// <summary>
        /// The setter compares area cells before and after the move. It calls RegisterUnit with the
        /// previous area only when the unit crosses an area boundary; moves within one area only
        /// update _point.
        /// </summary>
        public Point point {
            get {
                return _point;
            }
            set {
                AreaPoint oldArea = Area.PointToArea(_point);
                AreaPoint newArea = Area.PointToArea(value);
                _point = value;
                if (oldArea != newArea) {
                    SimManager.instance.sim.areas.RegisterUnit(this, oldArea);
                }
            }
        }

        public int GetXP() {
            return _XP;
        }

        /// <summary>
        /// Adds one point only when the blueprint names a gainXpTech, that tech is unlocked, and
        /// the game is not a demo. A nextXPlevel of 0 disables promotion. On reaching the level, a
        /// veteran becomes elite and every other type becomes veteran, and XP restarts at 0.
        /// Example: a recruit with nextXPlevel 5 and 4 XP gains one point, reaches 5 and is
        /// promoted.
        /// </summary>
        public void GainXP() {
            if (GetBlueprint().gainXpTech == Tech.TechType.none) {
                return;
            }
            if (!Tech.TechUnlocked(GetBlueprint().gainXpTech)) {
                return;
            }

            if (GameManager.instance.isDemo) {
                return;
            }

            _XP++;
            int levelUpAt = GetBlueprint().nextXPlevel;
            if (levelUpAt == 0) {
                return;
            }

            if (_XP >= levelUpAt) {
                Type newType = Type.veteran;
                if (type == Type.veteran) {
                    newType = Type.elite;
                }
                // The type changes before GetBlueprint is read again, so the health restored below
                // is the promoted blueprint's maximum.
                type = newType;
                _XP = 0;

                // Equipment is refreshed through the unit spawner after the type change, so the
                // new type's appearance and gear match.
                Ground.instance.unitSpawner.UpdateEquipment(this);
                _health = GetBlueprint().hitpoints;
            }
        }

        /// <summary>
        /// Takes the next ID from simData, so a simulation must exist when units are created. A new
        /// unit starts at full blueprint health with an empty queue, no vehicle (_inVehicle -1) and
        /// carry limits opened by MaxAllLimits. Tanks and gunboats start with a grenade launcher
        /// and 10 explosives, mechs with a rifle and 20 ammo boxes. The weapon is only added if the
        /// blueprint lists it as equipable.
        /// </summary>
        public Unit(Type type, Point point, Point house) {
            SimManager.instance.sim.simData.lastUnitID++;
            ID = SimManager.instance.sim.simData.lastUnitID;
            this.type = type;
            this._point = point;
            actions = new List<Action>();
            areaPoint = Area.PointToArea(point);
            // mats is created before the loadouts below because AddEquipment reopens its limits
            // and AddMats fills it.
            mats = new MatContainer(GetBlueprint().basicCapacity);
            mats.MaxAllLimits();
            this.house = house;
            _health = GetBlueprint().hitpoints;
            inVehicle = null;
            _inVehicle = -1;
            // The start position is PointToVec3 plus Utils.halfVec, then shifted by a random
            // amount between -0.25 and 0.25 on each axis.
            Vector3 worldPoint = Grid.PointToVec3(point) + Utils.halfVec;
            worldX = worldPoint.x + SimRandom.Range(-0.25f, 0.25f);
            worldZ = worldPoint.z + SimRandom.Range(-0.25f, 0.25f);
            _XP = 0;

            if (type == Type.tank) {
                AddEquipment(Mats.Type.granadeLauncher);
                mats.AddMats(Mats.Type.explosives, 10);
            }
            if (type == Type.gunboat) {
                AddEquipment(Mats.Type.granadeLauncher);
                mats.AddMats(Mats.Type.explosives, 10);
            }
            if (type == Type.mech) {
                AddEquipment(Mats.Type.rifle);
                mats.AddMats(Mats.Type.ammoBox, 20);
            }

        }

        /// <summary>
        /// Applies damage divided by Armor, so 10 damage against armour 2 removes 5 health. Besides
        /// lowering health, a hit may grant experience, end an interruptible current action, and
        /// queue healing. At zero health it calls Die.
        /// </summary>
        public void Hurt(float hurt) {
            if (_health == 0f) {
                return;
            }

            // Rockets and space shuttles are never damaged.
            if (type == Type.rocket) {
                return;
            }
            if (type == Type.spaceShuttle) {
                return;
            }
            // A seated driver is shielded by its vehicle. The only exception is a nuke driving
            // something other than a rocket.
            if (IsSeatedDriver()) {
                if (type != Type.nuke) {
                    return;
                }
                if (inVehicle.type == Type.rocket) {
                    return;
                }
            }
            // Anyone aboard a space shuttle is shielded too, seated or not.
            if (inVehicle != null && inVehicle.type == Type.spaceShuttle) {
                return;
            }


            _health -= hurt / Armor();

            // Only persons without any ranged weapon learn from hits. RangedDamage(false) ignores
            // ammo, so an archer with no arrows still gains nothing. Example: 20 damage adds 0.5,
            // so the second such hit reaches 1, triggers GainXP and resets the counter.
            if (RangedDamage(false) == 0f && GetBlueprint().isPerson) {
                hurtXP += hurt * hurtXPrate;
                if (hurtXP >= 1f) {
                    GainXP();
                    hurtXP = 0f;
                }
            }

            // Actions that Action.StopUnderAttack marks as interruptible are ended when the unit
            // is offensive or has a loaded ranged weapon. The next Advance can then react to the
            // attack.
            if (Action.StopUnderAttack(CurrentActionType())) {
                if (stance == Stance.offensive || RangedDamage(true) > 0f) {
                    actions[0].Complete();
                }
            }
            // Healing is queued once: it is skipped while a getHealing action exists. With
            // bandageHeal left and an empty queue, the unit heals itself. Otherwise a unit on foot
            // asks the area registry for a healer within ActionHeal.vehicleSearchWoundedRadius.
            if (Wounded() && GetBlueprint().isPerson && !ActionTypeScheduled(Action.Type.getHealing)) {
                if (bandageHeal > 0f && actions.Count == 0) { //heal yourself
                    actions.Insert(0, new ActionHeal(this, this));
                } else if (inVehicle == null) {
                    // When a healer is found, melee and ranged fights are stopped first, so the
                    // walk to the healer is not competing with a fight at the head of the queue.
                    Unit medic = SimManager.instance.sim.areas.FindHealer(this, ActionHeal.vehicleSearchWoundedRadius);
                    if (medic != null) {
                        StopAllActionsOfType(Action.Type.fightMelee);
                        StopAllActionsOfType(Action.Type.fightRanged);
                        actions.Insert(0, new ActionGetHealing(this, medic, worldX, worldZ));
                    }
                }
            }

            // Health is clamped to exactly 0, which the first guard in Hurt and checks elsewhere
            // such as AllCrewSeated and CheckMedic test for.
            if (_health <= 0f) {
                _health = 0f;
                Die();
            }
        }

        /// <summary>
        /// Compares current health with the blueprint maximum against woundedThreshhold.
        /// </summary>
        public bool Wounded() {
            return Health() / GetBlueprint().hitpoints < woundedThreshhold;
        }

        /// <summary>
        /// Caps health at the blueprint's hitpoints, so overhealing is discarded.
        /// </summary>
        public void Heal(float heal) {
            _health += heal;
            if (_health > GetBlueprint().hitpoints) {
                _health = GetBlueprint().hitpoints;
            }
        }


        public float Health() {
            return _health;
        }

        /// <summary>
        /// An exact float comparison. It holds after Heal clamps to the maximum, or when health was
        /// never reduced.
        /// </summary>
        public bool FullHealth() {
            return _health == GetBlueprint().hitpoints;
        }

        /// <summary>
        /// Runs once per death: a die action already at the queue head means the death was handled.
        /// It counts the loss in simData, detaches the unit from its workplace and vehicle, and
        /// empties any crew. It then clears the queue and either detonates a nuke and schedules it
        /// for removal, or queues ActionDie and frees its house slot.
        /// </summary>
        public void Die() {
            if (CurrentAction() != null && CurrentAction().type == Action.Type.die) {
                return;
            }

            if (GetBlueprint().isPerson) {
                SimManager.instance.sim.simData.unitsDestroyed++;
            } else {
                SimManager.instance.sim.simData.vehiclesDestroyed++;
            }

            if (workplace != null) {
                workplace.RemoveWorker(this);
            }
            if (inVehicle != null) {
                ExitVehicle();
            }

            if (crew != null) {
                // Crew are removed from the back, so the driver at index 0 leaves last. Each
                // RemoveCrew shrinks the list, which ends the loop.
                while (crew.Count > 0) {
                    Unit c = crew[crew.Count - 1];
                    RemoveCrew(c);
                    // Crew whose movement type cannot cross this vehicle's cell take 100000
                    // damage. The rest step out to a neighbouring cell with their queues cleared.
                    if (!UnitManager.instance.CanMoveOver(c.GetBlueprint().movementType, this.point)) {
                        c.Hurt(100000f);
                    } else {
                        c.StepOut(true);
                    }
                }
            }

            // The queue is cleared before ActionDie is added, so the die action is the only one
            // left afterwards.
            ClearActions();

            // A nuke does not get a die action. It detonates at its cell and is added to
            // unitsToKill instead.
            if (type == Type.nuke) {
                SimManager.instance.sim.DetonateNuke(this.point);
                SimManager.instance.sim.unitsToKill.Add(this);
            } else {
                this.actions.Add(new ActionDie(this));
                House house = BuildingManager.instance.GetHouse(this.house);
                if (house != null) {
                    // The first slot holding this ID is reset to -1 and passed to house.Birth by
                    // index.
                    for (int i = 0; i < house.inhabitants.Length; i++) {
                        if (house.inhabitants[i] == this.ID) {
                            house.inhabitants[i] = -1;
                            house.Birth(i);
                            break;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Calls Complete on every action from last to first, then empties the list. Walking
        /// backwards keeps earlier indices valid even if Complete removes its action through
        /// CompleteAction. An empty queue returns at once.
        /// </summary>
        public void ClearActions() {
            if (actions.Count == 0) {
                return;
            }

            for (int i = actions.Count - 1; i >= 0; i--) {
                actions[i].Complete();
            }

            actions.Clear();
        }

        /// <summary>
        /// Detaches the unit from its vehicle and its workplace and nulls the workplace link.
        /// Unlike Die, it records no statistics and queues nothing.
        /// </summary>
        public void BeforeDie() {
            if (inVehicle != null) {
                ExitVehicle();
            }
            if (workplace != null) {
                workplace.RemoveWorker(this);
                NullWorkplace();
            }
        }

        public Building GetWorkplace() {
            return workplace;
        }

        /// <summary>
        /// With null, the unit leaves its workplace, its queue is cleared, and it steps out if it
        /// stood on the workplace's cell. Otherwise it joins the new building unless it is already
        /// a worker there, the worker count is above workerCapacity, or it is the current
        /// workplace. The old building's worker list is left before the new one is joined.
        /// </summary>
        public void SetWorkplace(Building newWorkplace) {
            if (newWorkplace == null) {
                bool isAt = false;
                if (workplace != null) {
                    // Whether the unit stood on the building is read before RemoveWorker, so
                    // StepOut can be decided after the links are cleared.
                    isAt = (this.point == workplace.point);
                    workplace.RemoveWorker(this);
                }
                this.workplace = null;
                this.workPoint = null;
                this.ClearActions();
                if (isAt) {
                    this.StepOut(true);
                }
                return;
            }

            if (newWorkplace.workers.Contains(this)) {
                return;
            }
            if (newWorkplace.workers.Count > newWorkplace.GetBlueprint().workerCapacity) {
                return;
            }

            if (newWorkplace == workplace) {
                return;
            }
            if (workplace != null) {
                workplace.RemoveWorker(this);
            }

            workPoint = newWorkplace.point;
            workplace = newWorkplace;
            newWorkplace.AddWorker(this);
        }

        /// <summary>
        /// Drops both links without touching the building's worker list. Callers such as BeforeDie
        /// call RemoveWorker themselves first.
        /// </summary>
        public void NullWorkplace() {
            workplace = null;
            workPoint = null;
        }

        /// <summary>
        /// Boards only when CanBoardVehicle allows it; AddCrew does the actual joining. If the unit
        /// still has a workplace afterwards, it leaves it. The job passes to the vehicle when the
        /// building's allowedWorkers list contains the vehicle's type.
        /// </summary>
        public void BoardVehicle(Unit vehicle) {
            if (!CanBoardVehicle(vehicle)) {
                return;
            }

            vehicle.AddCrew(this);
            if (GetWorkplace() != null) {
                Building oldWorkplace = GetWorkplace();
                SetWorkplace(null);
                if (oldWorkplace.GetBlueprint().allowedWorkers.Contains(vehicle.type)) {
                    vehicle.SetWorkplace(oldWorkplace);
                }
            }

            inVehicle = vehicle;
        }

        /// <summary>
        /// Creates the vehicle's crew list if it is missing, as a side effect. The first boarder
        /// must be one of the blueprint's driverTypes, and later ones must be passangerTypes. The
        /// crew must also be below crewCount, and a unit already aboard is refused.
        /// </summary>
        public bool CanBoardVehicle(Unit vehicle) {
            if (vehicle.GetBlueprint().isPerson) {
                Debug.Log("vehicle is person!");
                return false;
            }
            if (vehicle.crew == null) {
                vehicle.crew = new List<Unit>();
            }

            if (vehicle.crew.Count == 0 && !vehicle.GetBlueprint().driverTypes.Contains(this.type)) {
                return false;
            }

            if (vehicle.crew.Count > 0 && !vehicle.GetBlueprint().passangerTypes.Contains(this.type)) {
                Debug.Log("vehicle does not accept passanger!");
                return false;
            }
            if (vehicle.crew.Count >= vehicle.GetBlueprint().crewCount) {
                Debug.Log("vehicle full!");
                return false;
            }
            // Outside space shuttles, a unit with gimmeSpace above 2 sitting in seat 1 fills the
            // vehicle, and such a unit may only board as driver or first passenger. Example: a
            // truck with a driver and a bulky passenger rejects a third boarder even with seats
            // free.
            if (vehicle.type != Type.spaceShuttle) {
                if (vehicle.crew.Count > 1) {
                    if (vehicle.crew[1].GetBlueprint().gimmeSpace > 2f) {
                        Debug.Log("vehicle full with " + vehicle.crew[1].type.ToString());
                        return false;
                    }
                }
                if (GetBlueprint().gimmeSpace > 2f && vehicle.crew.Count > 1) {
                    return false;
                }
            }
            if (vehicle.crew.Contains(this)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves the vehicle's crew and stops drive actions. It logs and does nothing when the
        /// crew list is missing or does not contain the unit. If the experience total already meets
        /// nextXPlevel, GainXP runs so the promotion happens now.
        /// </summary>
        public void ExitVehicle() {
            if (inVehicle == null) {
                return;
            }
            if (inVehicle.crew == null) {
                Debug.Log("not on crew!");
                return;
            }
            if (!inVehicle.crew.Contains(this)) {
                Debug.Log("not on crew!");
                return;
            }
            inVehicle.crew.Remove(this);
            inVehicle = null;
            StopAllActionsOfType(Action.Type.drive);
            if (_XP >= GetBlueprint().nextXPlevel) {
                GainXP();
            }

        }

        /// <summary>
        /// Appends to crew after CanBoardVehicle, a health check and a duplicate check, and points
        /// the member's inVehicle at this vehicle. A member's job at a storage building passes to
        /// the vehicle when the vehicle's blueprint canWorkInStorage. Either way the member then
        /// loses its own workplace.
        /// </summary>
        public void AddCrew(Unit newCrew) {
            if (crew == null) {
                crew = new List<Unit>();
            }

            if (crew.Count - 1 == GetBlueprint().crewCount) {
                return;
            }

            if (!newCrew.CanBoardVehicle(this)) {
                return;
            }

            if (newCrew.Health() == 0f) {
                Debug.Log("dead crew!");
                return;
            }
            if (crew.Contains(newCrew)) {
                Debug.Log("already on crew!");
                return;
            }
            crew.Add(newCrew);
            newCrew.inVehicle = this;

            if (newCrew.GetWorkplace() != null) {
                if (newCrew.GetWorkplace().GetBlueprint().functionStorage && this.GetBlueprint().canWorkInStorage) {
                    this.SetWorkplace(newCrew.GetWorkplace());
                }
                newCrew.SetWorkplace(null);
            }
        }

        /// <summary>
        /// Detaches one member and stops its drive actions. When the last member leaves, the
        /// vehicle's own queue is cleared. A promotion threshold the member already met is applied,
        /// as in ExitVehicle.
        /// </summary>
        public void RemoveCrew(Unit unit) {
            if (crew == null) {
                Debug.Log("not on crew!");
                return;
            }
            if (!crew.Contains(unit)) {
                Debug.Log("not on crew!");
                return;
            }

            crew.Remove(unit);
            unit.inVehicle = null;
            unit.StopAllActionsOfType(Action.Type.drive);

            if (crew.Count == 0) {
                ClearActions();
            }
            if (unit._XP >= unit.GetBlueprint().nextXPlevel) {
                unit.GainXP();
            }
        }

        /// <summary>
        /// Removes from the back, so the driver goes last and the vehicle's queue is cleared on the
        /// final removal. crew must not be null here.
        /// </summary>
        public void RemoveAllCrew() {
            while (crew.Count > 0) {
                RemoveCrew(crew[crew.Count - 1]);
            }
        }

        /// <summary>
        /// Removes everyone except crew[0], the driver, so the vehicle keeps a driver and its
        /// queue.
        /// </summary>
        public void DisembarkButDriver() {
            while (crew.Count > 1) {
                RemoveCrew(crew[crew.Count - 1]);
            }
        }

        /// <summary>
        /// Returns the full crewCount when nobody has boarded yet, 0 when any member has gimmeSpace
        /// above 2, and otherwise crewCount minus the crew size. Example: crewCount 4 with two
        /// normal members gives 2.
        /// </summary>
        public int FreeCrewSlots() {
            if (crew == null) {
                return GetBlueprint().crewCount;
            }
            foreach (Unit c in crew) {
                if (c.GetBlueprint().gimmeSpace > 2f) {
                    return 0;
                }
            }
            return GetBlueprint().crewCount - crew.Count;
        }

        /// <summary>
        /// True only for a unit inside a vehicle with a seated drive action anywhere in its queue,
        /// not only at the head.
        /// </summary>
        public bool IsSeatedCrew() {
            if (inVehicle == null) {
                return false;
            }

            foreach (Action action in actions) {
                if (action.type == Action.Type.drive) {
                    if ((action as ActionDrive).isSeated) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires the unit to be crew[0] of its vehicle and its current action to be a seated
        /// drive. A driver whose drive action is not at the head, or not yet seated, does not
        /// count.
        /// </summary>
        public bool IsSeatedDriver() {
            if (inVehicle == null) {
                return false;
            }

            if (inVehicle.crew == null) {
                return false;
            }
            if (inVehicle.crew.Count == 0) {
                return false;
            }
            if (inVehicle.crew[0].ID != ID) {
                return false;
            }
            if (CurrentActionType() == Action.Type.drive) {
                if ((CurrentAction() as ActionDrive).isSeated) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// MoveTo and the InsertMoveTo family refuse to move vehicles for which this is false.
        /// </summary>
        public bool HasDriver() {
            if (crew == null || crew.Count == 0) {
                return false;
            }
            return crew[0].IsSeatedDriver();
        }

        /// <summary>
        /// Nukes and rockets count themselves. Other vehicles count only a nuke that is seated in
        /// their crew.
        /// </summary>
        public bool HasNuke() {
            if (type == Type.nuke) {
                return true;
            }
            if (type == Type.rocket) {
                return true;
            }
            if (crew == null || crew.Count == 0) {
                return false;
            }

            foreach (Unit u in crew) {
                if (u.type == Type.nuke && u.IsSeatedCrew()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dead members are ignored. An empty or missing crew gives false.
        /// </summary>
        public bool AllCrewSeated() {
            if (crew == null || crew.Count == 0) {
                return false;
            }
            foreach (Unit u in crew) {
                if (u.Health() > 0f && !u.IsSeatedCrew()) {
                    return false;
                }
            }
            return true;
        }

        public int NumOfSeatedCrew() {
            if (crew == null || crew.Count == 0) {
                return 0;
            }
            int seatedCount = 0;
            foreach (Unit u in crew) {
                if (u.IsSeatedCrew()) {
                    seatedCount++;
                }
            }
            return seatedCount;
        }

        /// <summary>
        /// Counts seated members of one type. The parameter hides the unit's own type field inside
        /// this method.
        /// </summary>
        public int NumOfSeatedCrew(Type type) {
            if (crew == null || crew.Count == 0) {
                return 0;
            }
            int seatedCount = 0;
            foreach (Unit u in crew) {
                if (u.type == type) {
                    if (u.IsSeatedCrew()) {
                        seatedCount++;
                    }
                }
            }
            return seatedCount;
        }

        /// <summary>
        /// True if at least one crew member could move over the vehicle's current cell, tested with
        /// that member's own movement type.
        /// </summary>
        public bool CanDisembark() {
            if (crew == null || crew.Count == 0) {
                return false;
            }
            foreach (Unit u in crew) {
                if (UnitManager.instance.CanMoveOver(u.GetBlueprint().movementType, this.point)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first nuke in the crew whether seated or not, unlike HasNuke, which needs it
        /// seated.
        /// </summary>
        public Unit NukeInCargo() {
            if (crew == null) {
                return null;
            }

            foreach (Unit u in crew) {
                if (u.type == Type.nuke) {
                    return u;
                }
            }

            return null;
        }

        /// <summary>
        /// One simulation step. A dying unit only advances its die action and skips everything
        /// else.
        /// </summary>
        public void Advance(float stepTime) {
            if (CurrentActionType() == Action.Type.die) {
                // if dying we skip checking anything
                CurrentAction().Advance(stepTime);
                return;
            }

            Combat(stepTime);
            CheckMedic();
            if (actions.Count > 0) {
                actions[0].Advance(stepTime);
                if (actions.Count > 1) { //in case first action cancelled second
                    bool gotoNext = false;
                    // Later actions are checked after the head has run. A single invalid one
                    // discards the whole queue, including the head.
                    for (int i = 1; i < actions.Count; i++) {
                        if (!actions[i].IsStillValid()) {
                            gotoNext = true;
                            break;
                        }
                    }
                    if (gotoNext) {
                        ClearActions();
                    }
                }
            } else {
                if (GetBlueprint().isPerson) {
                    // An idle wounded person carrying bandages heals itself before it considers
                    // any job.
                    if (Wounded() && mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0) {
                        actions.Add(new ActionHeal(this, this));
                        return;
                    }
                }
                if (inVehicle == null) {
                    LookForJob();
                } else {
                    // An idle unit inside a vehicle queues a drive action for it, which is what
                    // IsSeatedCrew and IsSeatedDriver look for.
                    actions.Add(new ActionDrive(this, inVehicle));
                }
            }
        }

        /// <summary>
        /// Releases the assigned medic when it is dead or has no stored bandages left.
        /// </summary>
        void CheckMedic() {
            if (medic == null) {
                return;
            }

            if (medic.Health() == 0f) {
                medic = null;
                return;
            }
            if (medic.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                medic = null;
                return;
            }
        }

        /// <summary>
        /// Decides whether a ranged search may run. Some ammo must be loaded. A seated passenger
        /// may search only while its drive action has no ranged or giant target. A seated driver
        /// never searches. Any other unit searches only with an empty queue.
        /// </summary>
        bool SeekRanged() {
            if (arrows == 0 && bullets == 0 && granades == 0) {
                return false;
            }
            if (CurrentActionType() == Action.Type.drive) {
                if (IsSeatedCrew()) {
                    if (IsSeatedDriver()) {
                        return false;
                    } else {
                        ActionDrive action = (CurrentAction() as ActionDrive);
                        if (action.rangedTarget != null) {
                            return false;
                        }
                        if (action.giantTarget != null) {
                            return false;
                        }
                        return true;
                    }
                }
            }
            if (CurrentActionType() == Action.Type.none) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs every step before the head action. Units with neither melee nor ranged damage skip
        /// it, and so do vehicle occupants who are not seated. Melee is tried first, then the
        /// ranged search, then the offensive search.
        /// </summary>
        public void Combat(float stepTime) {
            float rangedDamage = RangedDamage(false);
            float meleeDamage = MeleeDamage();

            if (rangedDamage == 0f && meleeDamage == 0f) {
                return;
            }

            if (inVehicle != null && !IsSeatedCrew()) {
                return;
            }

            //melee for civ
            if (meleeDamage > 0f && actions.Count == 0) {
                // Melee is tried only with an empty queue. Wall workers with a ranged weapon, and
                // any worker at a wall that is also a cannon, leave the fight to the ranged
                // branch. Housekeepers melee only while standing on their workplace.
                bool melee = true;
                Building workplace = GetWorkplace();
                if (workplace != null) {
                    if (workplace.GetBlueprint().functionWall) { //if its a wall guy, he prefers ranged
                        if (rangedDamage > 0f || workplace.GetBlueprint().functionCannon) { //for walls he prioritises to shoot if he can shoot!
                            melee = false;
                        }
                    }
                    if (type == Type.housekeeper) {
                        if (point != workplace.point) {
                            melee = false;
                        }
                    }
                }
                if (melee) {
                    // A living giant on the same cell comes first. Otherwise melee starts when the
                    // horde has enemies around the cell or the hive value there is positive.
                    // Either fight is inserted at the head and ends Combat for this step.
                    Giant giant = SimManager.instance.sim.horde.giants.GetGiant(point);
                    if (giant != null && giant.Health() > 0f) { //here we go
                        actions.Insert(0, new ActionFightGiant(this, giant.ID));
                        return;
                    } else if (SimManager.instance.sim.horde.EnemyPresentAround(point) || SimManager.instance.sim.hive.HiveValue(point) > 0f) {
                        actions.Insert(0, new ActionFightMelee(this, -1f));
                        return;
                    }
                }
            }
            if (rangedDamage > 0f) {
                // Housekeepers with a workplace shoot only from the workplace cell. Every other
                // unit with ranged damage goes on to reload and search.
                bool ranged = true;
                if (GetWorkplace() != null) {
                    if (type == Type.housekeeper) {
                            if (point != GetWorkplace().point) {
                                ranged = false;
                            }
                        
                    }
                }
                if (ranged) {
                    // Reloading and the ammo check run every step, even when no search is due.
                    Relaod();
                    LookForAmmo(stepTime);
                    if (SeekRanged()) {
                        // Example: with steps of 0.25 seconds the search runs every fourth step,
                        // when the timer reaches searchForRangedTime of 1 and is reset.
                        searchForEnemy += stepTime;
                        if (searchForEnemy >= searchForRangedTime) {
                            searchForEnemy = 0f;
                            Point p;
                            Giant giant;
                            // When a seated crew member's head action is its drive, a found target
                            // goes into that drive action as a ranged point or a giant, never
                            // both, and the member keeps its queue. Everyone else gets a ranged
                            // fight or a giant fight inserted at the head.
                            if (EnemyManager.instance.NearestEnemy(point, RangedRange(), out p, out giant)) {
                                if (IsSeatedCrew()) {
                                    if (CurrentAction().type == Action.Type.drive) {
                                        if (giant == null) {
                                            (CurrentAction() as ActionDrive).rangedTarget = p;
                                            (CurrentAction() as ActionDrive).giantTarget = null;
                                        } else {
                                            (CurrentAction() as ActionDrive).rangedTarget = null;
                                            (CurrentAction() as ActionDrive).giantTarget = giant;
                                        }
                                        return;
                                    }
                                }
                                if (giant == null) {
                                    actions.Insert(0, new ActionFightRanged(this, p));
                                } else {
                                    actions.Insert(0, new ActionFightGiant(this, giant.ID));
                                }
                            } else {
                                // When nothing is within range, an idle offensive unit without a
                                // workplace looks 7 further. It attack-moves toward a point target
                                // or fights a giant directly.
                                if (GetWorkplace() == null) { //non defender civilian
                                    if (stance == Stance.offensive) {
                                        if (actions.Count == 0) {
                                            if (EnemyManager.instance.NearestEnemy(point, RangedRange() + 7, out p, out giant)) {
                                                if (giant == null) {
                                                    ActionMoveTo action = new ActionMoveTo(this, p, ActionMoveTo.MovePriority.low, null, false) {
                                                        attackMove = true
                                                    };
                                                    actions.Add(action);
                                                } else {
                                                    actions.Insert(0, new ActionFightGiant(this, giant.ID));
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }

            // The closing search needs an offensive stance and an empty queue. The timer is reset
            // only when the unit can fight with loaded ranged weapons or melee; otherwise it keeps
            // counting.
            if (stance != Stance.offensive || actions.Count != 0) {
                return;
            }
            searchForEnemy += stepTime;
            if (searchForEnemy < searchForEnemyTime) {
                return;
            }
            if (RangedDamage(true) == 0f && meleeDamage == 0f) {
                return;
            }
            searchForEnemy = 0f;
            Point enemyPoint;
            Giant enemyGiant;
            // The radius of 7 is fixed here, regardless of RangedRange.
            if (EnemyManager.instance.NearestEnemy(point, 7, out enemyPoint, out enemyGiant)) {
                if (enemyGiant == null) {
                    ActionMoveTo attackMoveAction = new ActionMoveTo(this, enemyPoint, ActionMoveTo.MovePriority.low, null, false) {
                        attackMove = true
                    };
                    actions.Add(attackMoveAction);
                } else {
                    actions.Insert(0, new ActionFightGiant(this, enemyGiant.ID));
                }
            }
        }

        /// <summary>
        /// Loads one magazine material into a weapon whose count is zero, removing one item from
        /// mats and setting the count to that material's ammo value. Weapons are checked grenade
        /// launcher, rifle, bow. The method returns as soon as a held weapon still has rounds, so
        /// lower-ranked weapons wait. Example: if explosives held 3 rounds, 0 grenades would become
        /// 3 and one explosives item would be used.
        /// </summary>
        public void Relaod() {
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                if (granades > 0) {
                    return;
                }
                if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.explosives, 1);
                    granades = MatManager.instance.blueprints[(int)Mats.Type.explosives].ammo;
                }
            }
            if (HasEquipment(Mats.Type.rifle)) {
                if (bullets > 0) {
                    return;
                }
                if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.ammoBox, 1);
                    bullets = MatManager.instance.blueprints[(int)Mats.Type.ammoBox].ammo;
                }
            }
            if (HasEquipment(Mats.Type.bow)) {
                if (arrows > 0) {
                    return;
                }
                if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.quiver, 1);
                    arrows = MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
                }
            }
        }

        /// <summary>
        /// The highest-ranked held weapon that has rounds loaded, in the order grenade launcher,
        /// rifle, bow. Returns none when all of them are empty.
        /// </summary>
        public Mats.Type ActiveRangedWeapon() {
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                if (granades > 0) {
                    return Mats.Type.granadeLauncher;
                }
            }
            if (HasEquipment(Mats.Type.rifle)) {
                if (bullets > 0) {
                    return Mats.Type.rifle;
                }
            }
            if (HasEquipment(Mats.Type.bow)) {
                if (arrows > 0) {
                    return Mats.Type.bow;
                }
            }
            return Mats.Type.none;
        }

        /// <summary>
        /// Every lookForAmmoTime seconds, asks for ammunition when none of the ammo type for
        /// RangedWeapon is stored. It waits while an ammo boy is assigned, while the current action
        /// is _available or a construct action is queued, and for logistics workers.
        /// </summary>
        void LookForAmmo(float stepTime) {
            lookingForAmmoTime += stepTime;
            if (lookingForAmmoTime < lookForAmmoTime) {
                return;
            }

            lookingForAmmoTime = 0f;

            if (ammoBoy != null) {
                // The ammo boy is released once its supplyAmmo action is gone, whatever the
                // reason. A new request then waits for the next period.
                if (!ammoBoy.ActionTypeScheduled(Action.Type.supplyAmmo)) {
                    ammoBoy = null;
                }
                return;
            }

            if (CurrentAction() != null) {
                if (CurrentAction().type == Action.Type._available) {
                    return;
                }
            }
            if (ActionTypeScheduled(Action.Type.construct)) {
                return;
            }
            if (GetWorkplace() != null) {
                if (GetWorkplace().GetBlueprint().functionLogistics) {
                    return;
                }
            }
            Mats.Type ammoType = EquipmentManager.WeaponAmmo(RangedWeapon());
            if (ammoType == Mats.Type.none) {
                return;
            }
            // With a full inventory, one junk item is dropped and the request waits for the next
            // period. Otherwise a supplier found by the area registry gets ActionSupplyAmmo at the
            // head of its own queue.
            if (mats.NumOfMats(ammoType, MatContainer.MatAmountParam.stored) == 0) {
                if (mats.TotalFreeCapacity() == 0) {
                    GetRidOfOneJunkItem();
                    return;
                }
                Unit other = SimManager.instance.sim.areas.LookForAmmo(point, ammoSearchRange, ammoType);
                if (other == null) {
                    return;
                }
                ammoBoy = other;
                ammoBoy.actions.Insert(0, new ActionSupplyAmmo(ammoBoy, this, ammoType));
            }
        }

        /// <summary>
        /// Loaded rounds plus stored magazines times their ammo value. Example: 5 arrows and 2
        /// quivers worth 10 each give 25. When several ranged weapons are held, each later check
        /// overwrites the result, so the grenade launcher's count is the one returned.
        /// </summary>
        public int AmmoLeft() {
            int ammoLeft = 0;
            if (HasEquipment(Mats.Type.bow)) {
                ammoLeft = arrows + (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored)) * MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
            }
            if (HasEquipment(Mats.Type.rifle)) {
                ammoLeft = bullets + (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored)) * MatManager.instance.blueprints[(int)Mats.Type.ammoBox].ammo;
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                ammoLeft = granades + (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored)) * MatManager.instance.blueprints[(int)Mats.Type.explosives].ammo;
            }
            return ammoLeft;
        }



        /// <summary>
        /// Indexes UnitManager blueprints by the numeric type, so a type change takes effect on the
        /// next call.
        /// </summary>
        public UnitBlueprint GetBlueprint() {
            return UnitManager.instance.blueprints[(int)this.type];
        }

        /// <summary>
        /// Chooses work for an idle unit from its workplace's blueprint functions, checked in a
        /// fixed order; the first branch that queues something returns. Units without a workplace
        /// get nothing here.
        /// </summary>
        public void LookForJob() {
            Building workplace = GetWorkplace();
            if (workplace != null) {
                // A person whose workplace is under construction only builds it. It builds
                // immediately when all materials are delivered or none are needed, and otherwise
                // only if the area holds construction materials. It returns either way.
                if (workplace.status == Building.Status.underConstruction && GetBlueprint().isPerson) {
                    if (workplace.constructionSite.AllMatsDelivered() || workplace.GetBlueprint().AmountOfConstructionMats(workplace.point) == 0) {
                        actions.Insert(0, new ActionConstruct(this, workplace));
                    } else {
                        if (SimManager.instance.sim.areas.ConstrMatsInArea(point, workplace)) {
                            actions.Insert(0, new ActionConstruct(this, workplace));
                        }
                    }
                    return;
                }

                BuildingBlueprint wb = workplace.GetBlueprint();

                if (wb.functionConstructionOffice) {
                    // Construction office workers pick at random, about half the time each,
                    // between liberating a ruined house and building a site within serviceReach.
                    // If the chosen search finds nothing, later branches are tried.
                    if (SimRandom.Value01() < 0.5f) {
                        House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(workplace, this);
                        if (ruinedHouse != null) {
                            actions.Add(new ActionLiberate(this, ruinedHouse.point));
                            return;
                        }
                    } else {
                        Building constructionBuilding = SimManager.instance.sim.areas.FindConstructionSite(workplace.point, wb.serviceReach, this);
                        if (constructionBuilding != null) {
                            actions.Add(new ActionConstruct(this, constructionBuilding));
                            return;
                        }
                    }
                }


                if (wb.functionMarketplace) {
                    // no rushing with mats
                    if (mats.TotalNumOfMats() > 0) {
                        // Anything carried is destroyed before a new marketplace task is chosen.
                        DisposeOfMats();
                        return;
                    }

                    MatContainer storedMats = (workplace as StorageBuilding).storage;
                    House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(workplace, this);

                    // Marketplace tasks are chosen by weighted lottery. Liberation weighs 1 when a
                    // ruined house exists. Restocking water and food weighs the missing share of
                    // each, supplying houses weighs 1 per material in stock, and rag collection
                    // weighs the missing share of rags. Materials the user disabled weigh 0.
                    float liberationTask = 1f;
                    if (ruinedHouse == null) {
                        liberationTask = 0f;
                    }

                    float supplyWater = 1f - (float)storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) / storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.limit);
                    float supplyFood = 1f - (float)storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) / storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.limit);

                    float supplyWater2 = 1f;
                    if (storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) == 0) {
                        supplyWater2 = 0f;
                    }
                    float supplyFood2 = 1f;
                    if (storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) == 0) {
                        supplyFood2 = 0f;
                    }

                    float rags = 1f - (float)storedMats.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.available) / storedMats.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.limit);

                    // user disabeled supplying them
                    if (!storedMats.enabled[(int)Mats.Type.water]) {
                        supplyWater = 0f;
                        supplyWater2 = 0f;
                    }
                    if (!storedMats.enabled[(int)Mats.Type.rags]) {
                        rags = 0f;
                    }
                    if (!storedMats.enabled[(int)Mats.Type.food]) {
                        supplyFood = 0f;
                        supplyFood2 = 0f;
                    }

                    // Example: a ruined house exists, water is 20 of 80, food 0 of 50 and rags 10
                    // of 40. The total is 1 + 0.75 + 1 + 1 + 0 + 0.75 = 4.5, and a roll of 3.0
                    // falls between 2.75 and 3.75, so houses are supplied with water. If the
                    // chosen task finds nothing, the lottery is not repeated and later branches
                    // run.
                    float total = liberationTask + supplyWater + supplyFood + supplyWater2 + supplyFood2 + rags;

                    if (total > 0f) {
                        float task = SimRandom.Value01() * total;

                        if (task < liberationTask) {
                            if (ruinedHouse != null) {
                                actions.Add(new ActionLiberate(this, ruinedHouse.point));
                                return;
                            }
                        } else if (task < (liberationTask + supplyWater)) { // supply water to storage (good to very good)
                            // Restocking needs free storage and stock below the limit. The unit
                            // fetches from a supply source within routeReach and brings the
                            // material back, with both legs sized to its free carry capacity at
                            // queue time.
                            if (storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.freeStorage) > 0 && storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) < storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.limit)) {
                                StorageBuilding other = SimManager.instance.sim.areas.FindMaterialSupplySource(workplace as StorageBuilding, Mats.Type.water, BuildingManager.routeReach);
                                if (other != null) {
                                    actions.Add(new ActionDeliverMats(this, other, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.water, mats.TotalFreeCapacity()));
                                    actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.water, mats.TotalFreeCapacity()));
                                    return;
                                }
                            }
                        } else if (task < (liberationTask + supplyWater + supplyFood)) { // supply food to storage (good to very good)
                            if (storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0 && storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.stored) < storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.limit)) {
                                StorageBuilding other = SimManager.instance.sim.areas.FindMaterialSupplySource(workplace as StorageBuilding, Mats.Type.food, BuildingManager.routeReach);
                                if (other != null) {
                                    actions.Add(new ActionDeliverMats(this, other, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.food, mats.TotalFreeCapacity()));
                                    actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.food, mats.TotalFreeCapacity()));
                                    return;
                                }
                            }
                        } else if (task < (liberationTask + supplyWater + supplyFood + supplyWater2)) { // supply water to houses (good to very good)
                            // Houses are supplied only while the marketplace has that material
                            // available, and only to a house the area registry finds for this
                            // building.
                            if (storedMats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) > 0) {
                                House house = SimManager.instance.sim.areas.FindThirstyHouse(workplace, this);
                                if (house != null) {
                                    actions.Add(new ActionSupplyHouse(this, house, Mats.Type.water));
                                    return;
                                }
                            }
                        } else if (task < (liberationTask + supplyWater + supplyFood + supplyWater2 + supplyFood2)) { //supply food to houses (good to very good)
                            if (storedMats.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) > 0) {
                                House house = SimManager.instance.sim.areas.FindHungryHouse(workplace, this);
                                if (house != null) {
                                    actions.Add(new ActionSupplyHouse(this, house, Mats.Type.food));
                                    return;
                                }
                            }
                        } else if (storedMats.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.freeStorage) > 0) { //if theres space for rags (good)
                            House ruinedHouseWithRag = SimManager.instance.sim.areas.FindHouseWithRag(workplace, wb.serviceReach, this);
                            if (ruinedHouseWithRag != null) {
                                actions.Add(new ActionCollectRag(this, ruinedHouseWithRag));
                                return;
                            }
                        }

                    }
                }

                // Radar workers work only while the radar's progress is above zero.
                if (wb.functionRadar && (workplace as RadarBuilding).progress > 0f) {
                    actions.Add(new ActionWork(this, workplace));
                    return;
                }


                // A ready factory is simply worked. Otherwise missing rags are collected from a
                // ruined house within the firing range's serviceReach once the rags tech is
                // unlocked, and missing wood is gathered from the nearest resource point. If
                // neither queues anything, DoLogistics is asked for a haul of any missing
                // material.
                if (wb.functionFactory) {
                    FactoryBuilding factoryBuilding = workplace as FactoryBuilding;
                    if (factoryBuilding.ReadyToProduce()) {
                        actions.Add(new ActionWork(this, factoryBuilding));
                        return;
                    }

                    Mats.Type[] missingMats = factoryBuilding.MissingMats();

                    if (missingMats.Length > 0) {
                        for (int i = 0; i < missingMats.Length; i++) {
                            if (missingMats[i] == Mats.Type.rags) {
                                if (Tech.TechUnlocked(Tech.TechType.rags)) {
                                    House ruinedHouseWithRag = SimManager.instance.sim.areas.FindHouseWithRag(factoryBuilding, BuildingManager.instance.blueprints[(int)Building.Type.firingRange].serviceReach, this);
                                    if (ruinedHouseWithRag != null) {
                                        actions.Add(new ActionCollectRag(this, ruinedHouseWithRag));
                                        return;
                                    }
                                }
                            }
                            if (missingMats[i] == Mats.Type.wood) {
                                Point point = SimManager.instance.sim.areas.FindNearestResource(factoryBuilding.point, Mats.Type.wood, MatManager.resourceSearchDistance);
                                if (point != null) {
                                    // The wood amount is the factory's free wood storage capped by
                                    // the unit's free carry capacity. Example: 12 free storage and
                                    // 5 free capacity gather 5.
                                    int amount = Mathf.Clamp(factoryBuilding.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.freeStorage), 0, mats.TotalFreeCapacity());
                                    actions.Add(new ActionGatherResourceFree(this, Mats.Type.wood, point, amount));
                                    actions.Add(new ActionDeliverMats(this, factoryBuilding, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.wood, amount));
                                    return;
                                }
                            }
                        }

                        LogisticTask task = DoLogistics(factoryBuilding, missingMats);
                        if (task != null) {
                            // Both legs are inserted at the head, pickup first, so the haul runs
                            // before anything already queued. The direction says whether the
                            // factory receives or gives the material.
                            if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding) {
                                actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                                actions.Insert(1, new ActionDeliverMats(this, factoryBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                            } else {
                                actions.Insert(0, new ActionDeliverMats(this, factoryBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                                actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                            }
                            return;
                        }
                    }
                }

                if (wb.functionFirstAid) {
                    // A first aid worker looks for patients unless it has no bandage in use, none
                    // carried, and none available in the building.
                    bool needMeds = true;
                    if (bandageHeal <= 0f && mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                        if ((workplace as StorageBuilding).storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.available) == 0) {
                            needMeds = false;
                        }
                    }
                    if (needMeds) {
                        Unit other = SimManager.instance.sim.areas.FindUnitToHeal(workplace.point, wb.serviceReach, this);
                        if (other != null) {
                            actions.Add(new ActionHeal(this, other));
                            return;
                        }
                    }
                }

                if (wb.functionResourceCollector) {
                    StorageBuilding storedMats = workplace as StorageBuilding;
                    if (storedMats.storage.TotalFreeCapacity() > 0) {
                        // Collectors work only while their building has free storage. Buildings
                        // with infinite resources are worked in place; the others send the unit
                        // out gathering.
                        if (wb.infiniteResources) {
                            actions.Add(new ActionWork(this, workplace));
                            return;
                        }
                        actions.Add(new ActionGatherResource(this, workplace));
                        return;
                    }
                }

                if (wb.functionFarm) {
                    FarmBuilding farm = workplace as FarmBuilding;
                    Building[] fields = farm.SupportBuildings();
                    if (fields.Length > 0) {
                        for (int i = 0; i < fields.Length; i++) {
                            FieldBuilding field = fields[i] as FieldBuilding;
                            // A field needs water when it is open, unclaimed (farmerID -1) and its
                            // growth equals -ActionWaterField.wateringTime. Carried water is used
                            // directly. A full inventory is emptied first. Otherwise one water is
                            // fetched from the farm before watering.
                            if (field.status == Building.Status.open && field.farmerID == -1 && field.growth == -ActionWaterField.wateringTime) {
                                if (mats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0) {
                                    actions.Add(new ActionWaterField(this, field));
                                    return;
                                } else if (mats.TotalFreeCapacity() == 0) {
                                    DisposeOfMats();
                                    return;
                                } else if (farm.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0) {
                                    actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.water, 1));
                                    actions.Add(new ActionWaterField(this, field));
                                    return;
                                }
                            }
                            // Harvest needs an open, unclaimed field grown to growTime and free
                            // food storage at the farm. With a full inventory the unit empties it
                            // instead and leaves the harvest for a later call.
                            if (field.status == Building.Status.open && field.farmerID == -1 && farm.storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0 &&
                                    field.growth >= FieldBuilding.growTime) {
                                if (mats.TotalFreeCapacity() == 0) {
                                    DisposeOfMats();
                                    return;
                                } else if (farm.storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0) {
                                    actions.Add(new ActionHarvestField(this, field));
                                    return;
                                }
                            }
                        }
                        // Fields under construction are built only while the farm holds water.
                        if (farm.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0) {
                            for (int i = 0; i < fields.Length; i++) {
                                if (fields[i].status == Building.Status.underConstruction) {
                                    actions.Add(new ActionConstruct(this, fields[i]));
                                    return;
                                }
                            }
                        }
                    }
                }

                // Cannon workers always queue firing; the wall branch below excludes them.
                if (wb.functionCannon) {
                    actions.Add(new ActionFireCannon(this, workplace));
                    return;
                }
                if (wb.functionWall && !wb.functionCannon) {
                    // Wall defenders without a loaded weapon fetch ammo for their ranged weapon
                    // from a storage within range 20, as much as they can carry. Armed defenders
                    // rejoin the worker list if they are missing from it.
                    Mats.Type rangedWeapon = RangedWeaponWithAmmo();
                    if (rangedWeapon == Mats.Type.none) {
                        StorageBuilding sb;
                        if (SimManager.instance.sim.areas.LookForResourceInBuildings(workplace.point, 20, EquipmentManager.WeaponAmmo(RangedWeapon()), out sb)) {
                            int amount = mats.TotalFreeCapacity();
                            actions.Insert(0, new ActionDeliverMats(this, sb, ActionDeliverMats.DeliverDirection.fromBuilding, EquipmentManager.WeaponAmmo(RangedWeapon()), amount));
                            return;
                        }
                    } else if (!workplace.workers.Contains(this)) {
                        workplace.AddWorker(this);
                        return;
                    }
                }
                if (wb.functionLogistics) {
                    StorageBuilding storage = (workplace as StorageBuilding);
                    if (storage.status == Building.Status.open) {

                        // Carried materials are unloaded first, one type per call, starting at
                        // index 1. They go into this storage if it has room, otherwise to another
                        // storage within routeReach, and otherwise they are destroyed.
                        for (int i = 1; i < MatManager.NumOfMatTypes(); i++) {
                            int totalMat = mats.NumOfMats(i, MatContainer.MatAmountParam.stored);
                            if (totalMat > 0) {
                                if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) > 0) {
                                    actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, (Mats.Type)i, totalMat));
                                    return;
                                } else {
                                    StorageBuilding target = SimManager.instance.sim.areas.FindStorageToDeliverMat(storage, (Mats.Type)i, BuildingManager.routeReach);
                                    if (target == null) {
                                        mats.RemoveMats((Mats.Type)i, totalMat);
                                        return;
                                    } else {
                                        actions.Insert(0, new ActionDeliverMats(this, target, ActionDeliverMats.DeliverDirection.toBuilding, (Mats.Type)i, totalMat));
                                        return;
                                    }
                                }
                            }
                        }

                        // Depot tasks carry an amount for each material type, while other tasks
                        // carry one matType and amount. Either way both legs go to the head,
                        // pickup first.
                        LogisticTask task = DoLogistics(storage, null);
                        if (task != null) {
                            if (task.isDepotTask) {
                                if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding) {
                                    actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.amounts));
                                    actions.Insert(1, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, task.amounts));
                                } else {
                                    actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.fromBuilding, task.amounts));
                                    actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.amounts));
                                }
                            } else {
                                if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding) {
                                    actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                                    actions.Insert(1, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                                } else {
                                    actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                                    actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                                }
                            }
                            return;
                        }
                    }
                }

                //if not job barrack guards, barracks guards etc : go to your workplace and stay there
                if (!Select.instance.selectedUnits.Contains(this) && workplace.type != Building.Type.cityHall) {
                    // Selected units and city hall workers stay where they are. Others walk to the
                    // workplace's move point for their movement type, unless already on it, which
                    // clears their queue.
                    Point p = workplace.MovePoint(GetBlueprint().movementType);
                    if (p != null && point != p) {
                        MoveTo(p, ActionMoveTo.MovePriority.low, null, true, true);
                    }
                    
                }

            }
        }

        /// <summary>
        /// One haul proposed by DoLogistics: the other building, the direction relative to it, and
        /// either one material and amount or, for depot tasks, an amount per material type. weight
        /// is the queue priority, and the lowest is dequeued first.
        /// </summary>
        class LogisticTask {
            public StorageBuilding storageBuilding;
            public Mats.Type matType;
            public ActionDeliverMats.DeliverDirection direction;
            public int amount;
            public float weight;
            public bool isDepotTask;

            public int[] amounts;
            public LogisticTask() {
            }

            /// <summary>
            /// Sum of amounts. Only depot tasks set amounts, so it is only valid for them.
            /// </summary>
            public int AllAmounts() {
                int total = 0;
                for (int i = 0; i < amounts.Length; i++) {
                    total += amounts[i];
                }
                return total;
            }

            /// <summary>
            /// Caps the total at toCount by giving each material one more unit per round, never
            /// above its original amount, so the load is spread evenly. Example: amounts 0, 6, 2, 5
            /// with toCount 7 become 0, 3, 2, 2. If toCount exceeds the sum, the rounds stop adding
            /// and the 10000-round guard ends the loop with the amounts unchanged. A toCount of
            /// zero or less sets every amount to 0.
            /// </summary>
            public void LevelAmounts(int toCount) {
                int levelAmounts = 0;
                int levelCheck = 0;
                int[] levelled = new int[amounts.Length];
                while (levelAmounts < toCount) {
                    levelCheck++;
                    if (levelCheck > 10000) {
                        break;
                    }
                    levelAmounts = 0;
                    for (int i = 0; i < levelled.Length; i++) {
                        levelAmounts += levelled[i];
                    }
                    for (int j = 0; j < amounts.Length; j++) {
                        if (levelled[j] < amounts[j]) {
                            levelled[j]++;
                            levelAmounts++;
                        }
                        if (levelAmounts >= toCount) {
                            break;
                        }
                    }
                }
                for (int k = 0; k < amounts.Length; k++) {
                    amounts[k] = levelled[k];
                }
            }

            public override string ToString() {
                return "mat: " + this.matType.ToString() + " dir: " + this.direction.ToString() + " num: " + this.amount.ToString();
            }
        }

        /// <summary>
        /// Weight added per unit of distance in ProcessTask. At 0.1, a distance of 20 adds 2, the
        /// same as the bonus for an empty receiver.
        /// </summary>
        static public float taskDistReduction = 0.1f;

        /// <summary>
        /// Builds a queue of possible hauls for a worker of the given storage and returns one of
        /// the cheapest, or null when none exists. Depots first plan one combined task per
        /// connected building in each direction.
        /// </summary>
        LogisticTask DoLogistics(StorageBuilding storage, Mats.Type[] onlyMats) {
            SimplePriorityQueue<LogisticTask, float> tasks = new SimplePriorityQueue<LogisticTask, float>();

            if (storage.GetBlueprint().functionDepot) {
                // depot sends mats along its outgoing connections
                Dictionary<Point, LogisticTask> outgoingTasks = new Dictionary<Point, LogisticTask>();
                // For each material, the depot's own limit. Their sum caps how much one outgoing
                // trip may carry.
                int[] outgoingLimits = new int[MatManager.NumOfMatTypes()];
                foreach (Connection connection in storage.connections) {
                    int amount = storage.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.stored);
                    if (amount == 0) {
                        continue;
                    }
                    StorageBuilding target = BuildingManager.instance.GetBuilding(connection.toPoint, false) as StorageBuilding;
                    if (target == null || target.status != Building.Status.open) {
                        continue;
                    }
                    // Units with water movement deliver only to ports.
                    if (GetBlueprint().movementType == UnitBlueprint.MovementType.water && target.type != Building.Type.port) {
                        continue;
                    }
                    int targetFree = target.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.freeStorage);
                    if (targetFree == 0) {
                        continue;
                    }
                    // Targets whose free space is no more than what is on its way to them are
                    // skipped, so two carriers do not fill the same gap.
                    if (targetFree <= target.IncomingMats(connection.matType)) {
                        continue;
                    }
                    if (amount > targetFree) {
                        amount = targetFree;
                    }
                    LogisticTask task;
                    if (!outgoingTasks.ContainsKey(connection.toPoint)) {
                        task = new LogisticTask();
                        task.amounts = new int[MatManager.NumOfMatTypes()];
                        task.storageBuilding = target;
                        task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                        task.isDepotTask = true;
                        // Closer targets and targets with more free space get lower weight and are
                        // served first.
                        task.weight = Point.SquareDist(storage.point, connection.toPoint) - targetFree;
                        outgoingTasks.Add(connection.toPoint, task);
                    } else {
                        task = outgoingTasks[connection.toPoint];
                    }
                    if (outgoingLimits[(int)connection.matType] == 0) {
                        outgoingLimits[(int)connection.matType] = storage.storage.GetLimit(connection.matType);
                    }
                    task.amounts[(int)connection.matType] = amount;
                }

                int outgoingLimit = 0;
                foreach (int limit in outgoingLimits) {
                    outgoingLimit += limit;
                }
                int outgoingCapacity = mats.TotalFreeCapacity();
                if (outgoingLimit < outgoingCapacity) {
                    outgoingCapacity = outgoingLimit;
                }
                foreach (LogisticTask task in outgoingTasks.Values) {
                    int targetSpace = 0;
                    for (int i = 0; i < task.amounts.Length; i++) {
                        if (task.amounts[i] > 0) {
                            targetSpace += task.storageBuilding.storage.GetLimit((Mats.Type)i) - task.storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
                        }
                    }
                    int total = task.AllAmounts();
                    // A target is queued only when the planned total would fill the carrier,
                    // capped by the summed depot limits, or fill the target's remaining space.
                    // Smaller trips wait until more has built up.
                    if (total >= outgoingCapacity || total >= targetSpace) {
                        task.LevelAmounts(outgoingCapacity);
                        tasks.Enqueue(task, task.weight);
                    }
                }

                // depot fetches mats along its incoming connections
                Dictionary<Point, LogisticTask> incomingTasks = new Dictionary<Point, LogisticTask>();
                int[] incomingLimits = new int[MatManager.NumOfMatTypes()];
                foreach (Connection connection in storage.inConnections) {
                    int free = storage.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.freeStorage);
                    if (free == 0 || connection.building == null || connection.building.status != Building.Status.open) {
                        continue;
                    }
                    // Space already covered by deliveries on their way to the depot is not
                    // requested again.
                    if (free <= storage.IncomingMats(connection.matType)) {
                        continue;
                    }
                    if (GetBlueprint().movementType == UnitBlueprint.MovementType.water && connection.building.type != Building.Type.port) {
                        continue;
                    }
                    int amount = connection.building.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.stored);
                    if (amount == 0) {
                        continue;
                    }
                    if (amount > free) {
                        amount = free;
                    }
                    LogisticTask task;
                    if (!incomingTasks.ContainsKey(connection.building.point)) {
                        task = new LogisticTask();
                        task.amounts = new int[MatManager.NumOfMatTypes()];
                        task.storageBuilding = connection.building;
                        task.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                        task.isDepotTask = true;
                        task.weight = Point.SquareDist(storage.point, connection.building.point) - free;
                        incomingTasks.Add(connection.building.point, task);
                    } else {
                        task = incomingTasks[connection.building.point];
                    }
                    if (incomingLimits[(int)connection.matType] == 0) {
                        incomingLimits[(int)connection.matType] = connection.building.storage.GetLimit(connection.matType);
                    }
                    task.amounts[(int)connection.matType] = amount;
                }

                int incomingLimit = 0;
                foreach (int limit in incomingLimits) {
                    incomingLimit += limit;
                }
                int incomingCapacity = mats.TotalFreeCapacity();
                if (incomingLimit < incomingCapacity) {
                    incomingCapacity = incomingLimit;
                }
                foreach (LogisticTask task in incomingTasks.Values) {
                    int storageSpace = 0;
                    for (int i = 0; i < task.amounts.Length; i++) {
                        if (task.amounts[i] > 0) {
                            storageSpace += storage.storage.GetLimit((Mats.Type)i) - storage.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
                        }
                    }
                    int total = task.AllAmounts();
                    // The same full-load rule as outgoing trips, measured against the depot's own
                    // free space for the planned materials.
                    if (total >= incomingCapacity || total >= storageSpace) {
                        task.LevelAmounts(incomingCapacity);
                        tasks.Enqueue(task, task.weight);
                    }
                }
            }

            if (tasks.Count == 0) {
                // Scans area cells in a square reaching routeReach plus one area size around the
                // storage, one area per step. Buildings found there are filtered by their real
                // distance.
                for (int x = storage.point.x - BuildingManager.routeReach - Area.areaSize; x <= storage.point.x + BuildingManager.routeReach + Area.areaSize; x += Area.areaSize) {
                    for (int y = storage.point.y - BuildingManager.routeReach - Area.areaSize; y <= storage.point.y + BuildingManager.routeReach + Area.areaSize; y += Area.areaSize) {
                        Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(new Point(x, y));
                        if (area == null || area.buildings == null) {
                            continue;
                        }
                        for (int j = area.buildings.Count - 1; j >= 0; j--) {
                            if (!(area.buildings[j] is StorageBuilding)) {
                                continue;
                            }
                            StorageBuilding candidate = area.buildings[j] as StorageBuilding;
                            if (candidate.point == storage.point) {
                                continue;
                            }
                            // Depots never pair with depots here, and ports pair only with ports.
                            if (candidate.GetBlueprint().functionDepot && storage.GetBlueprint().functionDepot) {
                                continue;
                            }
                            if (storage.type == Building.Type.port && candidate.type != Building.Type.port) {
                                continue;
                            }
                            if (candidate.status != Building.Status.open || candidate.Health() == 0f) {
                                continue;
                            }
                            float dist = Point.Distance(storage.point, candidate.point);
                            if (dist > BuildingManager.routeReach) {
                                continue;
                            }
                            // Every material type from index 1 is compared unless onlyMats narrows
                            // the list.
                            if (onlyMats == null || onlyMats.Length == 0) {
                                for (int i = 1; i < MatManager.NumOfMatTypes(); i++) {
                                    ProcessTask(i, candidate, storage, dist, tasks);
                                }
                            } else {
                                for (int i = 0; i < onlyMats.Length; i++) {
                                    ProcessTask((int)onlyMats[i], candidate, storage, dist, tasks);
                                }
                            }
                        }
                    }
                }
            }

            if (tasks.Count > 0) {
                foreach (LogisticTask task in tasks) {
                    if (task.amount == 0) {
                        int total = 0;
                        for (int i = 0; i < task.amounts.Length; i++) {
                            total += task.amounts[i];
                        }
                        if (total == 0) {
                            Debug.Log("0 in task " + task.matType.ToString());
                        }
                    }
                }
                if (tasks.Count == 1) {
                    return tasks.Dequeue();
                }
                // Rather than always taking the lowest weight, a random number of the best tasks,
                // bounded by 3 and by one less than the task count, is discarded first. This keeps
                // every worker of a building from taking the same haul.
                int skip = SimRandom.Range(0, Mathf.Clamp(3, 0, tasks.Count - 1));
                for (int i = 0; i < skip; i++) {
                    tasks.Dequeue();
                }
                return tasks.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Adds the hauls of one material between the worker's storage and one candidate to tasks.
        /// Both buildings' blueprints must allow the material, and the candidate must have it
        /// enabled. Lower weight is better: distance times taskDistReduction plus a fill term, less
        /// bonuses for empty receivers and large stock.
        /// </summary>
        void ProcessTask(int ii, StorageBuilding candidate, StorageBuilding storage, float dist, SimplePriorityQueue<LogisticTask, float> tasks) {
            Mats.Type i = (Mats.Type)ii;
            if(i == Mats.Type.none) {
                return;
            }
            if (!candidate.GetBlueprint().storageDefaultValues[ii].allowed) { //always call GetBlueprint!!! - scenario loading initilaization issue
                return;
            }
            if (!candidate.storage.enabled[ii]) {
                return;
            }
            if (!storage.GetBlueprint().storageDefaultValues[ii].allowed) {
                return;
            }

            // Fill states are stored amount divided by limit, from 0 when empty to 1 when full.
            int thisStoredMats = storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.stored);
            int thisFreeMats = storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.freeStorage);

            float thisFillState = (float)thisStoredMats / storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.limit);
            bool thisProducesMat = storage.ProducesMat(i);
            bool thisConsumesMat = storage.ConsumesMat(i);

            int candidateStoredMats = candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.stored);
            int candidateFreeMats = candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.freeStorage);
            float candidateFillState = (float)candidateStoredMats / candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.limit);
            bool candidateProducesMat = candidate.ProducesMat(i);
            bool candidateConsumesMat = candidate.ConsumesMat(i);

            // A material disabled in this storage is emptied toward the candidate, using the
            // carrier's whole free capacity and a weight from distance alone.
            if (!storage.storage.enabled[ii]) {
                //User disalowed storing so we empty the local storage
                if (thisStoredMats > 0 && candidateFreeMats > 0) {
                    LogisticTask task = new LogisticTask();
                    task.storageBuilding = candidate;
                    task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                    task.matType = i;
                    task.amount = mats.TotalFreeCapacity();
                    task.weight = dist * taskDistReduction;
                    task.isDepotTask = false;
                    if (task.amount > 0) {
                        tasks.Enqueue(task, task.weight);
                    }
                }
                return;
            }
            // Push from this storage when the candidate consumes the material or this storage
            // produces it, provided this storage does not consume it and the candidate does not
            // produce it.
            if (candidateConsumesMat || thisProducesMat) { // candidate needs it or this makes it
                if (candidateFreeMats > 0) {
                    if (thisStoredMats > 0) { // and candidate has storage free
                        if (!thisConsumesMat && !candidateProducesMat) {
                            // move the mat from this storage to the candidate,
                            // preferring candidates with little of the mat
                            // which are close to the storage this unit is in
                            LogisticTask task = new LogisticTask();
                            task.storageBuilding = candidate;
                            task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                            task.matType = i;
                            // The amount is the smallest of candidate free space, this stock and
                            // carrier free capacity. Example: at distance 20, with this storage
                            // 80% full and the candidate 25% full, the weight is 2 + 0.2 × 0.25 =
                            // 2.05. An empty candidate would give 2 + 0 − 2 = 0, and a stock
                            // larger than a carrier with capacity above 3 takes off 1 more.
                            task.amount = Mathf.Clamp(candidateFreeMats, 0, thisStoredMats);
                            task.amount = Mathf.Clamp(task.amount, 0, mats.TotalFreeCapacity());
                            task.isDepotTask = false;
                            task.weight = (dist * taskDistReduction) + ((1f - thisFillState) * candidateFillState);
                            if (candidateStoredMats == 0) {
                                task.weight -= 2f;
                            }
                            if (mats.capacity > 3) {
                                if(thisStoredMats > mats.capacity) {
                                    task.weight -= 1;
                                }
                            }

                            if(task.amount > 0) {
                                tasks.Enqueue(task, task.weight);
                            }
                        }
                    }
                }


            }
            // Pull from the candidate in the mirrored case, with the roles swapped in the weight.
            if (candidateProducesMat || thisConsumesMat) { // this needs it or candidate makes it
                if (thisFreeMats > 0) {
                    if (candidateStoredMats > 0) { // and this has storage free
                        if (!thisProducesMat && !candidateConsumesMat) {
                            // move the mat from the candidate to this storage,
                            // preferring when this storage has little of the mat
                            // and the candidate is close to it
                            LogisticTask task = new LogisticTask();
                            task.storageBuilding = candidate;
                            task.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                            task.matType = i;
                            task.amount = Mathf.Clamp(thisFreeMats, 0, candidateStoredMats);
                            task.amount = Mathf.Clamp(task.amount, 0, mats.TotalFreeCapacity());
                            task.isDepotTask = false;
                            task.weight = (dist * taskDistReduction) + ((1f - candidateFillState) * thisFillState);
                            if (thisStoredMats == 0) {
                                task.weight -= 2f;
                            }
                            if (mats.capacity > 3) {
                                if (candidateStoredMats > mats.capacity) {
                                    task.weight -= 1;
                                }
                            }
                            if(task.amount > 0) {
                                tasks.Enqueue(task, task.weight);
                            }
                        }
                    }
                }
            }



            // When either building is a plain storage, stock is also balanced: the fuller side by
            // fill state sends half the difference. This happens only if that half is at least
            // half the carrier's capacity rounded up. Example: 30 here, 10 there and capacity 8
            // give 10 to move, above the threshold of 4.
            if (candidate.GetBlueprint().functionStorage || storage.GetBlueprint().functionStorage) {
                //one of them is a storage
                if (candidateFreeMats > 0 && thisStoredMats > 0 && thisFillState > candidateFillState && !candidateProducesMat && !thisConsumesMat) { //this is fuller, so we bring to candidate
                    int amountToTake = (thisStoredMats - candidateStoredMats) / 2;
                    if (amountToTake >= (mats.capacity + 1) / 2) {
                        LogisticTask task = new LogisticTask();
                        task.storageBuilding = candidate;
                        task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                        task.matType = i;
                        task.amount = Mathf.Clamp(amountToTake, 1, mats.TotalFreeCapacity());
                        task.isDepotTask = false;
                        task.weight = (dist * taskDistReduction) + ((1f - thisFillState) * candidateFillState);
                        // A completely full sender and a completely empty receiver each take 2 off
                        // the weight.
                        if (thisFillState >= 1f) {
                            task.weight -= 2f;
                        }
                        if (candidateFillState <= 0f) {
                            task.weight -= 2f;
                        }
                        if(task.amount > 0) {
                            tasks.Enqueue(task, task.weight);
                        }
                    }
                }
                if (thisFreeMats > 0 && candidateStoredMats > 0 && thisFillState < candidateFillState && !candidateConsumesMat && !thisProducesMat) { //candidate is fuller, so we take from candidate
                    int amountToTake = (candidateStoredMats - thisStoredMats) / 2;
                    if (amountToTake >= (mats.capacity + 1) / 2) {
                        LogisticTask task = new LogisticTask();
                        task.storageBuilding = candidate;
                        task.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                        task.matType = i;
                        task.amount = Mathf.Clamp(amountToTake, 1, mats.TotalFreeCapacity());
                        task.isDepotTask = false;
                        task.weight = (dist * taskDistReduction) + ((1f - candidateFillState) * thisFillState);
                        if (thisFillState <= 0f) {
                            task.weight -= 2f;
                        }
                        if (candidateFillState >= 1f) {
                            task.weight -= 2f;
                        }
                        if(task.amount > 0) {
                            tasks.Enqueue(task, task.weight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks at random one material available in the storage that another storage within
        /// routeReach will accept. It queues taking it out and delivering it, both at the head and
        /// sized to free carry capacity. Returns false when no material has a destination.
        /// </summary>
        public bool EmptyStorageBuilding(StorageBuilding storage) { //instant action part
            List<StorageBuilding> possibleTargets = new List<StorageBuilding>();
            List<Mats.Type> possibleTypes = new List<Mats.Type>();

            for (int i = 0; i < MatManager.NumOfMatTypes(); i++) {
                if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.available) != 0) {
                    StorageBuilding targetStorage = SimManager.instance.sim.areas.FindStorageToDeliverMat(storage, (Mats.Type)i, BuildingManager.routeReach);
                    if (targetStorage != null) {
                        possibleTargets.Add(targetStorage);
                        possibleTypes.Add((Mats.Type)i);
                    }
                }
            }
            if (possibleTargets.Count == 0) {
                return false;
            }else {
                int rand = SimRandom.Range(0, possibleTargets.Count);
                actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.fromBuilding, possibleTypes[rand], mats.TotalFreeCapacity()));
                actions.Insert(1, new ActionDeliverMats(this, possibleTargets[rand], ActionDeliverMats.DeliverDirection.toBuilding, possibleTypes[rand], mats.TotalFreeCapacity()));
                return true;
            }
        }

        /// <summary>
        /// The mirror of EmptyStorageBuilding: it covers materials the storage consumes and has
        /// room for, fetched from a supply source within routeReach.
        /// </summary>
        public bool SupplyStorage(StorageBuilding storage) {
            List<StorageBuilding> possibleTargets = new List<StorageBuilding>();
            List<Mats.Type> possibleTypes = new List<Mats.Type>();

            for (int i = 0; i < MatManager.NumOfMatTypes(); i++) {
                if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) != 0 && storage.ConsumesMat((Mats.Type)i)) {
                    StorageBuilding targetStorage = SimManager.instance.sim.areas.FindMaterialSupplySource(storage, (Mats.Type)i, BuildingManager.routeReach);
                    if (targetStorage != null) {
                        possibleTargets.Add(targetStorage);
                        possibleTypes.Add((Mats.Type)i);
                    }
                }
            }
            if (possibleTargets.Count == 0) {
                return false;
            } else {
                int rand = SimRandom.Range(0, possibleTargets.Count);
                actions.Insert(0, new ActionDeliverMats(this, possibleTargets[rand], ActionDeliverMats.DeliverDirection.fromBuilding, possibleTypes[rand], mats.TotalFreeCapacity()));
                actions.Insert(1, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, possibleTypes[rand], mats.TotalFreeCapacity()));
                return true;
            }
        }


        /// <summary>
        /// Sums into an int, so the total can exceed the range of a single ushort.
        /// </summary>
        public static int IntArrayTotal(ushort[] array) {
            int total = 0;
            foreach (ushort i in array) {
                total += i;
            }
            return total;
        }

        /// <summary>
        /// Removes the given action from the queue; null is ignored.
        /// </summary>
        public void CompleteAction(Action action) {
            if (action != null) {
                actions.Remove(action);
            }
            action = null;
        }

        /// <summary>
        /// Queues a move to world coordinates. Dead units and vehicles without a seated driver are
        /// not moved. With clearActions the queue is emptied first, so the requested priority is
        /// used.
        /// </summary>
        public void MoveTo(float destinationX, float destinationZ, ActionMoveTo.MovePriority priority, Action dependsOnIt, bool clearActions, bool avoidEnemy) {
            if (Health() == 0f) {
                return;
            }
            if (!GetBlueprint().isPerson) {
                if (!HasDriver()) {
                    return;
                }
            }
            if (clearActions) {
                ClearActions();
            }
            // Queued behind other orders, the path is found when the move starts (low), not from
            // where the unit stands now.
            actions.Add(new ActionMoveTo(this, destinationX, destinationZ, actions.Count > 0 ? ActionMoveTo.MovePriority.low : priority, dependsOnIt, avoidEnemy));
        }

        /// <summary>
        /// Picks a random spot inside the cell, between x and x + 1 on each axis.
        /// </summary>
        public void MoveTo(Point point, ActionMoveTo.MovePriority priority, Action dependsOnIt, bool clearActions, bool avoidEnemy) {
            MoveTo(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), priority, dependsOnIt, clearActions, avoidEnemy);
        }

        /// <summary>
        /// Centres on the cell and spreads up to half of randomSpread each way. Example: a spread
        /// of 1 covers the whole cell, and 0 gives the exact centre.
        /// </summary>
        public void MoveTo(Point point, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt, bool clearActions, bool avoidEnemy) {
            MoveTo(point.x + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), point.y + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), priority, dependsOnIt, clearActions, avoidEnemy);
        }

        /// <summary>
        /// Puts the move at the head, interrupting the current action, with the given priority.
        /// Unlike MoveTo it does not check health.
        /// </summary>
        public void InsertMoveTo(float destinationX, float destinationZ, ActionMoveTo.MovePriority priority, Action dependsOnIt, bool avoidEnemy) {
            if (!GetBlueprint().isPerson) {
                if (!HasDriver()) {
                    return;
                }
            }
            actions.Insert(0, new ActionMoveTo(this, destinationX, destinationZ, priority, dependsOnIt, avoidEnemy));
        }

        public void InsertMoveTo(Point point, ActionMoveTo.MovePriority priority, Action dependsOnIt, bool avoidEnemy) {
            if (!GetBlueprint().isPerson) {
                if (!HasDriver()) {
                    return;
                }
            }

            actions.Insert(0, new ActionMoveTo(this, point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), priority, dependsOnIt, avoidEnemy));

        }
        public void InsertMoveTo(Point point, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt, bool avoidEnemy) {
            if (!GetBlueprint().isPerson) {
                if (!HasDriver()) {
                    return;
                }
            }
            actions.Insert(0, new ActionMoveTo(this, point.x + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), point.y + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), priority, dependsOnIt, avoidEnemy));
        }

        /// <summary>
        /// Targets a cell around toPoint chosen by Grid.Around8PointPreferNoBugs with fromPoint,
        /// and falls back to toPoint itself when none is found.
        /// </summary>
        public void InsertMoveNextTo(Point fromPoint, Point toPoint, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt, bool avoidEnemy) {
            if (!GetBlueprint().isPerson) {
                if (!HasDriver()) {
                    return;
                }
            }
            Point point = Grid.Around8PointPreferNoBugs(toPoint, fromPoint, GetBlueprint().movementType);
            if (point == null) {
                point = toPoint;
            }
            actions.Insert(0, new ActionMoveTo(this, point.x + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), point.y + 0.5f + ((SimRandom.Value01() - 0.5f) * randomSpread), priority, dependsOnIt, avoidEnemy));
        }

        /// <summary>
        /// Moves to a random neighbouring cell the unit's movement type allows, jittered by up to
        /// 0.25. Nothing happens when no neighbour qualifies.
        /// </summary>
        public void StepOut(bool clearActions) {
            Point p = Grid.Around8PointRandom(point, GetBlueprint().movementType);

            if (p != null) {
                Vector3 worldP = Grid.PointToVec3(p) + SimRandom.RandomVec(0.25f) + Utils.halfVec;
                MoveTo(worldP.x, worldP.z, ActionMoveTo.MovePriority.low, null, clearActions, false);
            }
        }

        public Action CurrentAction() {
            if (actions.Count == 0) {
                return null;
            }
            return actions[0];
        }

        /// <summary>
        /// Returns none for an empty queue or if reading the head throws.
        /// </summary>
        public Action.Type CurrentActionType() {
            try {
                if (actions.Count == 0) {
                    return Action.Type.none;
                }
                return actions[0].type;
            } catch (Exception) {
                return Action.Type.none;
            }
        }

        /// <summary>
        /// Searches the whole queue, not only the head.
        /// </summary>
        public bool ActionTypeScheduled(Action.Type type) {
            foreach (Action a in actions) {
                if (a.type == type) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only calls Complete on matching actions, from the back; the list is not edited here.
        /// </summary>
        public void StopAllActionsOfType(Action.Type type) {
            for (int i = actions.Count - 1; i >= 0; i--) {
                if (actions[i].type == type) {
                    actions[i].Complete();
                }
            }
        }

        /// <summary>
        /// Turns live links into IDs for serialization. A crew member takes its vehicle's cell
        /// through the point property, so it is restored there. If UnitManager no longer knows the
        /// vehicle, -1 is saved. Each queued action prepares itself too.
        /// </summary>
        public void BeforeSave() {
            if (inVehicle != null) {
                _inVehicle = inVehicle.ID;
                Unit vehicle = UnitManager.instance.GetUnit(inVehicle.ID);
                if (vehicle == null) {
                    _inVehicle = -1;
                    Debug.Log("no vehicle on save");
                } else {
                    point = vehicle.point;
                }
            } else {
                _inVehicle = -1;
            }
            this._crew = new List<int>();
            if (crew != null) {
                foreach (Unit c in crew) {
                    _crew.Add(c.ID);
                }

            }
            foreach (Action a in actions) {
                a.BeforeSave();
            }
        }

        /// <summary>
        /// Rebuilds run-time state after loading. It clamps health to the current blueprint,
        /// registers in the area grid with no previous area, drops null actions and rebinds the
        /// rest to this unit. It then restores workplace, crew and vehicle from the saved point and
        /// IDs. UnitManager and BuildingManager must already hold the other loaded objects; missing
        /// ones are logged and skipped.
        /// </summary>
        public void AfterLoad() {
            UnitBlueprint ub = GetBlueprint();
            if (Health() > ub.hitpoints) {
                this._health = ub.hitpoints;
            }
            SimManager.instance.sim.areas.RegisterUnit(this, null);
            mats.AfterLoad();
            for (int i = actions.Count - 1; i >= 0; i--) {
                if (actions[i] == null) {
                    actions.RemoveAt(i);
                } else {
                    actions[i].unit = this;
                    actions[i].AfterLoad();
                }
            }

            if (workPoint != null) {
                Building other = BuildingManager.instance.GetBuilding(workPoint, false);
                if (other != null) {
                    // A building already above its worker capacity is not rejoined.
                    if (other.workers.Count > other.GetBlueprint().workerCapacity) {
                        SetWorkplace(null);
                    } else {
                        SetWorkplace(other);
                    }
                }

            }
            // AddCrew runs the normal boarding checks, so a saved member that no longer qualifies
            // stays out of the crew.
            foreach (int c in _crew) {
                Unit crew = UnitManager.instance.GetUnit(c);
                if (crew == null) {
                    Debug.Log("no crew!");
                } else {
                    AddCrew(crew);
                }
            }
            if (_inVehicle > -1) {
                Unit vehicle = UnitManager.instance.GetUnit(_inVehicle);
                if (vehicle == null) {
                    Debug.Log("no vehicle!");
                } else {
                    this.inVehicle = vehicle;
                }
            }

            // Saved capacity below the blueprint's basic value is raised to it.
            if (mats.capacity < ub.basicCapacity) {
                mats.capacity = ub.basicCapacity;
            }

            // Ranged weapons win: if both kinds are present, the melee ones are removed, and the
            // second check then finds none.
            if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle) || HasEquipment(Mats.Type.granadeLauncher)) {
                _equipment.Remove(Mats.Type.woodenBat);
                _equipment.Remove(Mats.Type.warhammer);
                _equipment.Remove(Mats.Type.shockBaton);
            }
            if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer) || HasEquipment(Mats.Type.shockBaton)) {
                _equipment.Remove(Mats.Type.bow);
                _equipment.Remove(Mats.Type.rifle);
                _equipment.Remove(Mats.Type.granadeLauncher);
            }

            if (ub.isVehicle) {
                if (crew == null || crew.Count == 0) {
                    if (GetWorkplace() != null) { // storage vehicle needs driver!
                        Debug.Log("no storage driver");
                        // A vehicle with a workplace but no crew takes the closest free unit
                        // within 5 as driver, but only if that unit is a housekeeper.
                        Unit nearestFree = SimManager.instance.sim.areas.FindClosestFreeUnit(point, 5);
                        if(nearestFree != null) {
                            if (nearestFree.type == Type.housekeeper) {
                                nearestFree.BoardVehicle(this);
                                Debug.Log("foundo strage driver");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hash and equality both use ID, so different instances with the same ID behave as one
        /// key.
        /// </summary>
        public override int GetHashCode() {
            return ID.GetHashCode();
        }

        /// <summary>
        /// Casting to object avoids calling this operator recursively. Two nulls are equal; one
        /// null against a unit is not.
        /// </summary>
        public static bool operator ==(Unit left, Unit right) {
            if ((object)left == null || (object)right == null) {
                return ((object)left == null) && ((object)right == null);
            }
            return left.ID == right.ID;
        }

        public static bool operator !=(Unit left, Unit right) {
            return !(left == right);
        }

        /// <summary>
        /// Builds a localized status line: idle when there is neither an action nor a workplace,
        /// otherwise each queued action's text separated by commas. A second line shows loaded
        /// rounds for each held ranged weapon.
        /// </summary>
        public string InfoText() {
            int healthPercent = Mathf.FloorToInt(Health());
            string text;
            if (CurrentAction() == null && GetWorkplace() == null) {
                text = Localize.Translate("Activity: idle");
            } else {
                text = Localize.Translate("Activity: ");
                for (int i = 0; i < actions.Count; i++) {
                    if (i == 0) {
                        text += actions[i].InfoText();
                    } else {
                        text = text + "," + actions[i].InfoText();
                    }
                }
            }
            text += "\n";
            if (HasEquipment(Mats.Type.bow)) {
                text += string.Format("{0} {1} ", Localize.Translate("Arrows:"), arrows);
            }
            if (HasEquipment(Mats.Type.rifle)) {
                text += string.Format("{0} {1} ", Localize.Translate("Bullets:"), bullets);
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                text += string.Format("{0} {1} ", Localize.Translate("Granades:"), granades);
            }

            return text;
        }

        public Mats.Type[] EquipmentToArray() {
            return _equipment.ToArray();
        }

        /// <summary>
        /// Recreates the list if it is null, so every equipment check can rely on it.
        /// </summary>
        public bool HasEquipment(Mats.Type equipment) {
            if(_equipment == null) {
                _equipment = new List<Mats.Type>();
            }

            return _equipment.Contains(equipment);
        }

        /// <summary>
        /// Adds an item that the blueprint allows and the unit lacks, and returns false otherwise.
        /// A backpack sets carry capacity from the first equipment blueprint, and elite armour
        /// replaces veteran armour. A melee weapon removes all ranged weapons, and a ranged weapon
        /// removes all melee ones. Carry limits are then reopened and the unit spawner refreshed.
        /// </summary>
        public bool AddEquipment(Mats.Type equipment) {
            if (HasEquipment(equipment)) {
                return false;
            }

            if (!GetBlueprint().equipable.Contains(equipment)) {
                return false;
            }
            _equipment.Add(equipment);
            if (equipment == Mats.Type.backpack) {
                mats.capacity = EquipmentManager.instance.blueprints[0].carryCapacity;
            }

            if (equipment == Mats.Type.eliteArmor ) {
                if (_equipment.Contains(Mats.Type.veteranArmor)) {
                    _equipment.Remove(Mats.Type.veteranArmor);
                }
            }
            switch (equipment) {
                case Mats.Type.woodenBat:
                    _equipment.Remove(Mats.Type.bow);
                    _equipment.Remove(Mats.Type.rifle);
                    _equipment.Remove(Mats.Type.granadeLauncher);
                    break;
                case Mats.Type.warhammer:
                    _equipment.Remove(Mats.Type.bow);
                    _equipment.Remove(Mats.Type.rifle);
                    _equipment.Remove(Mats.Type.granadeLauncher);
                    break;
                case Mats.Type.shockBaton:
                    _equipment.Remove(Mats.Type.bow);
                    _equipment.Remove(Mats.Type.rifle);
                    _equipment.Remove(Mats.Type.granadeLauncher);
                    break;
            }
            switch (equipment) {
                case Mats.Type.bow:
                    _equipment.Remove(Mats.Type.woodenBat);
                    _equipment.Remove(Mats.Type.warhammer);
                    _equipment.Remove(Mats.Type.shockBaton);
                    break;
                case Mats.Type.rifle:
                    _equipment.Remove(Mats.Type.woodenBat);
                    _equipment.Remove(Mats.Type.warhammer);
                    _equipment.Remove(Mats.Type.shockBaton);
                    break;
                case Mats.Type.granadeLauncher:
                    _equipment.Remove(Mats.Type.woodenBat);
                    _equipment.Remove(Mats.Type.warhammer);
                    _equipment.Remove(Mats.Type.shockBaton);
                    break;
            }

            mats.MaxAllLimits();

            Ground.instance.unitSpawner.UpdateEquipment(this);
            return true;
        }

        /// <summary>
        /// The unit spawner is refreshed only when something was actually removed.
        /// </summary>
        public void RemoveEquipment(Mats.Type equipment) {
            if (HasEquipment(equipment)) {
                _equipment.Remove(equipment);
                Ground.instance.unitSpawner.UpdateEquipment(this);
            }
        }

        /// <summary>
        /// True for an allowed item the unit lacks whose required tech, if any, is unlocked.
        /// Veteran armour is refused once elite armour is worn.
        /// </summary>
        public bool CanEquip(Mats.Type type) {
            if (!GetBlueprint().equipable.Contains(type)) {
                return false;
            }
            if (_equipment.Contains(type)) {
                return false;
            }

            if (MatManager.instance.blueprints[(int)type].dependsOnTech != Tech.TechType.none) {
                if (!Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[(int)type].dependsOnTech)) {
                    return false;
                }
            }

            if(type == Mats.Type.veteranArmor) {
                if (_equipment.Contains(Mats.Type.eliteArmor)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The same checks as CanEquip, plus it refuses downgrades. Shock baton outranks warhammer,
        /// which outranks wooden bat; grenade launcher outranks rifle, which outranks bow. Example:
        /// a unit holding a rifle should take a grenade launcher but not a bow.
        /// </summary>
        public bool ShouldEquip(Mats.Type type) {
            if (!GetBlueprint().equipable.Contains(type)) {
                return false;
            }
            if (_equipment.Contains(type)) {
                return false;
            }

            if (MatManager.instance.blueprints[(int)type].dependsOnTech != Tech.TechType.none) {
                if (!Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[(int)type].dependsOnTech)) {
                    return false;
                }
            }

            if(type == Mats.Type.veteranArmor) {
                if (_equipment.Contains(Mats.Type.eliteArmor)) {
                    return false;
                }
            }
            switch (type) {
                case Mats.Type.woodenBat:
                    if (_equipment.Contains(Mats.Type.shockBaton) || _equipment.Contains(Mats.Type.warhammer)) {
                        return false;
                    }
                    break;
                case Mats.Type.warhammer:
                    if (_equipment.Contains(Mats.Type.shockBaton)) {
                        return false;
                    }
                    break;
                case Mats.Type.bow:
                    if (_equipment.Contains(Mats.Type.rifle) || _equipment.Contains(Mats.Type.granadeLauncher)) {
                        return false;
                    }
                    break;
                case Mats.Type.rifle:
                    if (_equipment.Contains(Mats.Type.granadeLauncher)) {
                        return false;
                    }
                    break;
            }

            return true;
        }

        public int EquipmentCount() {
            return _equipment.Count;
        }

        /// <summary>
        /// 0 means no armour, 1 veteran and 2 elite; elite wins if both are present.
        /// </summary>
        public int ArmorEquipmentIndex() {
            if (_equipment.Contains(Mats.Type.eliteArmor)) {
                return 2;
            } else if (_equipment.Contains(Mats.Type.veteranArmor)) {
                return 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Vehicles deal no melee damage. Other units add the best melee weapon's damage to
        /// basicDamage, ranked shock baton, warhammer, wooden bat, so only one weapon counts.
        /// </summary>
        public float MeleeDamage() {
            if (GetBlueprint().isVehicle) {
                return 0f;
            }

            float damage = GetBlueprint().basicDamage;

            if (HasEquipment(Mats.Type.shockBaton)) {
                damage += EquipmentManager.instance.GetBlueprint(Mats.Type.shockBaton).meleeDamage;
            } else if (HasEquipment(Mats.Type.warhammer)) {
                damage += EquipmentManager.instance.GetBlueprint(Mats.Type.warhammer).meleeDamage;
            } else if (HasEquipment(Mats.Type.woodenBat)) {
                damage += EquipmentManager.instance.GetBlueprint(Mats.Type.woodenBat).meleeDamage;
            }

            return damage;
        }

        /// <summary>
        /// With considerAmmo, the highest-ranked held weapon that is loaded gives basicDamage plus
        /// its rangedDamage. Without it, ammo is ignored. If no own weapon applies, the crew's
        /// values are summed, so a vehicle's firepower is its crew's. Example: two members at 3 and
        /// 5 give 8.
        /// </summary>
        public float RangedDamage(bool considerAmmo) { // aka firepower

            if (considerAmmo) {
                if (HasEquipment(Mats.Type.granadeLauncher)) {
                    if (granades > 0) {
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedDamage;
                    }
                }
                if (HasEquipment(Mats.Type.rifle)) {
                    if (bullets > 0) {
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedDamage;
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (arrows > 0) {
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedDamage;
                    }
                }

                if (crew != null) { //Driver but unseated  + defensive cannons
                    if (crew.Count > 0) {
                        float dmg = 0;
                        foreach (Unit u in crew) {
                            float crewDmc = u.RangedDamage(considerAmmo);
                            dmg += crewDmc;
                        }
                        if (dmg > 0f) {
                            return dmg;
                        }
                    }
                }

            } else {
                if (HasEquipment(Mats.Type.granadeLauncher)) {
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedDamage;
                }
                if (HasEquipment(Mats.Type.rifle)) {
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedDamage;
                }
                if (HasEquipment(Mats.Type.bow)) {
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedDamage;
                }

                if (crew != null) { //Driver but unseated  + defensive cannons
                    if (crew.Count > 0) {
                        float dmg = 0;
                        foreach (Unit u in crew) {
                            float crewDmc = u.RangedDamage(considerAmmo);
                            dmg += crewDmc;
                        }
                        if (dmg > 0f) {
                            return dmg;
                        }
                    }
                }
            }

            return 0f;
        }

        public bool MeleeOrRangedFighter(bool considerAmmo) {
            if (RangedDamage(considerAmmo) > 0f) {
                return true;
            }
            if (MeleeDamage() > 0f) {
                return true;
            }
            return false;
        }
        public bool IsRanged() {
            if (HasEquipment(Mats.Type.bow)) {
                return true;
            }
            if (HasEquipment(Mats.Type.rifle)) {
                return true;
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                return true;
            }
            return false;
        }

        public bool IsMelee() {
            if (HasEquipment(Mats.Type.woodenBat)) {
                return true;
            }
            if (HasEquipment(Mats.Type.warhammer)) {
                return true;
            }
            if (HasEquipment(Mats.Type.shockBaton)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Range of the highest-ranked held ranged weapon plus the blueprint's extraRange, and 3
        /// more at a wall. Example: extraRange 1 at a wall with a rifle of range 6 gives 10.
        /// Without a weapon, the result is the longest range in the crew, each member using its own
        /// bonuses.
        /// </summary>
        public int RangedRange() {
            int bonus = GetBlueprint().extraRange;
            Building wp = GetWorkplace();
            if (wp != null) {
                if (wp.GetBlueprint().functionWall) {
                    bonus += 3;
                }
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                return EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedRange + bonus;
            }
            if (HasEquipment(Mats.Type.rifle)) {
                return EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedRange + bonus;
            }
            if (HasEquipment(Mats.Type.bow)) {
                return EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedRange + bonus;
            }

            if (crew != null) {
                if (crew.Count > 0) {
                    int longestRange = 0;
                    foreach (Unit u in crew) {
                        int range = u.RangedRange();
                        if (range > longestRange) {
                            longestRange = range;
                        }
                    }
                    if (longestRange > 0) {
                        return longestRange;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Ranks held weapons regardless of ammo. LookForAmmo and wall workers use it to decide
        /// which ammo to seek.
        /// </summary>
        public Mats.Type RangedWeapon() {
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                return Mats.Type.granadeLauncher;
            }
            if (HasEquipment(Mats.Type.rifle)) {
                return Mats.Type.rifle;
            }
            if (HasEquipment(Mats.Type.bow)) {
                return Mats.Type.bow;
            }
            return Mats.Type.none;
        }

        public Mats.Type RangedWeaponWithAmmo() {
            if (HasEquipment(Mats.Type.granadeLauncher) && granades > 0) {
                return Mats.Type.granadeLauncher;
            }
            if (HasEquipment(Mats.Type.rifle) && bullets > 0) {
                return Mats.Type.rifle;
            }
            if (HasEquipment(Mats.Type.bow) && arrows > 0) {
                return Mats.Type.bow;
            }
            return Mats.Type.none;
        }

        public Mats.Type MeleeWeapon() {
            if (HasEquipment(Mats.Type.shockBaton)) {
                return Mats.Type.shockBaton;
            }
            if (HasEquipment(Mats.Type.warhammer)) {
                return Mats.Type.warhammer;
            }
            if (HasEquipment(Mats.Type.woodenBat)) {
                return Mats.Type.woodenBat;
            }
            return Mats.Type.none;
        }

        /// <summary>
        /// Adds several parts to basicArmor: the workplace's armour when standing on it, or else
        /// that of any building on the cell, plus the best body armour and the best melee weapon's
        /// defense. Seated crew also add the vehicle's whole Armor. Example: basic 1, building 2
        /// and veteran armour 1 give 4, so 10 damage in Hurt removes 2.5.
        /// </summary>
        public float Armor() {
            float defense = GetBlueprint().basicArmor;
            if (workplace != null && point == workplace.point) {
                defense += workplace.GetBlueprint().armor;
            } else {
                Building localBuilding = BuildingManager.instance.GetBuilding(point, true);
                if (localBuilding != null) {
                    defense += localBuilding.GetBlueprint().armor;
                }
            }

            if (HasEquipment(Mats.Type.eliteArmor)) {
                defense += EquipmentManager.instance.GetBlueprint(Mats.Type.eliteArmor).defense;
            } else if (HasEquipment(Mats.Type.veteranArmor)) {
                defense += EquipmentManager.instance.GetBlueprint(Mats.Type.veteranArmor).defense;
            }
            if (HasEquipment(Mats.Type.shockBaton)) {
                defense += EquipmentManager.instance.GetBlueprint(Mats.Type.shockBaton).defense;
            } else if (HasEquipment(Mats.Type.warhammer)) {
                defense += EquipmentManager.instance.GetBlueprint(Mats.Type.warhammer).defense;
            } else if (HasEquipment(Mats.Type.woodenBat)) {
                defense += EquipmentManager.instance.GetBlueprint(Mats.Type.woodenBat).defense;
            }
            if (IsSeatedCrew()) {
                defense += inVehicle.Armor();
            }
            return defense;
        }

        public float Speed() {
            return GetBlueprint().speed;
        }

        /// <summary>
        /// Destroys everything carried without delivering it.
        /// </summary>
        public void DisposeOfMats() {
            mats.DestroyAllMats();
        }

        /// <summary>
        /// Delivers the whole carried amount of one material to a deposit within range 20, at the
        /// head of the queue. Without a deposit the material is destroyed.
        /// </summary>
        public void DisposeOfMats(Mats.Type matType) {
            int mat = mats.NumOfMats(matType, MatContainer.MatAmountParam.stored);
            if (mat == 0) {
                return;
            }

            StorageBuilding storage = SimManager.instance.sim.areas.LookForMatDeposit(point, 20, matType, mat);
            if (storage != null) {
                actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, matType, mat));
                return;
            }

            mats.DestroyMatsOfType(matType);

        }

        /// <summary>
        /// Melee and ranged accept persons only; melee means melee damage with no ranged damage.
        /// Soldier covers recruits and veterans but not elites.
        /// </summary>
        public bool Filter(UnitFilter filter, bool considerAmmo) {
            float rangedDamage = RangedDamage(considerAmmo);
            float meleeDamage = MeleeDamage();
            switch (filter) {
                case UnitFilter.military:
                    return !GetBlueprint().isNonMilitary;
                case UnitFilter.melee:
                    if (!GetBlueprint().isPerson) {
                        return false;
                    }
                    return meleeDamage > 0f && rangedDamage == 0f;
                case UnitFilter.ranged:
                    if (!GetBlueprint().isPerson) {
                        return false;
                    }
                    return rangedDamage > 0f;
                case UnitFilter.nonMilitary:
                    return GetBlueprint().isNonMilitary;
                case UnitFilter.housekeeper:
                    return type == Type.housekeeper;
                case UnitFilter.soldier:
                    return type == Type.recruit || type == Type.veteran;
                case UnitFilter.vehicle:
                    return GetBlueprint().isVehicle;
                case UnitFilter.recruit:
                    return type == Type.recruit;
                case UnitFilter.veteran:
                    return type == Type.veteran;
                case UnitFilter.elite:
                    return type == Type.elite;
                default:
                    Debug.LogError("not implemented");
                    return false;
            }
        }

        /// <summary>
        /// Every filter must pass; an empty array passes.
        /// </summary>
        public bool Filter(UnitFilter[] filters, bool considerAmmo) {
            bool ok = true;
            for (int i = 0; i < filters.Length; i++) {
                if (!Filter(filters[i], considerAmmo)) {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// 1 for a living unit, plus 1 each for veteran type, veteran armour and a wooden bat, plus
        /// 2 for a rifle or else 1 for a bow. Dead units count 0. Example: a veteran with a rifle
        /// and veteran armour scores 5.
        /// </summary>
        public int GetMilitaryStrength() { // to build thingy
            if (Health() == 0f) {
                return 0;
            }
            int strength = 1;
            if (type == Type.veteran) {
                strength++;
            }
            if (HasEquipment(Mats.Type.veteranArmor)) {
                strength++;
            }
            if (HasEquipment(Mats.Type.rifle)) {
                strength += 2;
            } else if (HasEquipment(Mats.Type.bow)) {
                strength += 1;
            }
            if (HasEquipment(Mats.Type.woodenBat)) {
                strength++;
            }
            return strength;
        }

        /// <summary>
        /// Only the highest-ranked ranged weapon is checked: it is out when it has no loaded rounds
        /// and no stored magazines. When RangedDamage ignoring ammo is zero, the result is false.
        /// </summary>
        public bool OutOfAmmo() { //doesnt really counts melee (as if we had 4 xbows and had 1 leftover)
            if (RangedDamage(false) == 0f) {
                return false;
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                if (granades == 0) {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            } else if (HasEquipment(Mats.Type.rifle)) {
                if (bullets == 0) {
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            } else if (HasEquipment(Mats.Type.bow)) {
                if (arrows == 0) {
                    if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// False when the blueprint lists no readySupplies, otherwise true when none of them is
        /// stored.
        /// </summary>
        public bool NoSupplies() {
            UnitBlueprint blueprint = GetBlueprint();
            if (blueprint.readySupplies.Count == 0) {
                return false;
            }
            for (int i = 0; i < blueprint.readySupplies.Count; i++) {
                if (mats.NumOfMats(blueprint.readySupplies[i], MatContainer.MatAmountParam.stored) > 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Queues at most one trip and returns after the first one found. Body armour comes first
        /// for elites and veterans, then weapon upgrades, then a backpack, ammunition and bandages
        /// for persons. Ranged units use firing ranges and melee units fitting stations. The cart,
        /// truck, baloon, tank, mech and gunboat types then restock from any storage.
        /// </summary>
        public void Resupply() {
            if (type == Type.elite) {
                if (!HasEquipment(Mats.Type.eliteArmor)) {
                    if (IsRanged()) {
                        if (ResupplyRanged(Mats.Type.eliteArmor)) {
                            return;
                        }
                    }
                    if (IsMelee()) {
                        if (ResupplyMelee(Mats.Type.eliteArmor)) {
                            return;
                        }
                    }
                }

                if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle)) {
                    if (!HasEquipment(Mats.Type.granadeLauncher)) {
                        if (ResupplyRanged(Mats.Type.granadeLauncher)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (!HasEquipment(Mats.Type.rifle)) {
                        if (ResupplyRanged(Mats.Type.rifle)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer)) {
                    if (!HasEquipment(Mats.Type.shockBaton)) {
                        if (ResupplyMelee(Mats.Type.shockBaton)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat)) {
                    if (!HasEquipment(Mats.Type.warhammer)) {
                        if (ResupplyMelee(Mats.Type.warhammer)) {
                            return;
                        }
                    }
                }
            }

            if (type == Type.veteran) {
                if (!HasEquipment(Mats.Type.veteranArmor)) {
                    if (IsRanged()) {
                        if (ResupplyRanged(Mats.Type.veteranArmor)) {
                            return;
                        }
                    }
                    if (IsMelee()) {
                        if (ResupplyMelee(Mats.Type.veteranArmor)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (!HasEquipment(Mats.Type.rifle)) {
                        if (ResupplyRanged(Mats.Type.rifle)) {
                            return;
                        }

                    }
                }
                if (HasEquipment(Mats.Type.woodenBat)) {
                    if (!HasEquipment(Mats.Type.warhammer)) {
                        if (ResupplyMelee(Mats.Type.warhammer)) {
                            return;
                        }
                    }
                }
            }

            if (GetBlueprint().isPerson) {
                if (!HasEquipment(Mats.Type.backpack)) {
                    if (IsRanged()) {
                        if (ResupplyRanged(Mats.Type.backpack)) {
                            return;
                        }
                    }
                    if (IsMelee()) {
                        if (ResupplyMelee(Mats.Type.backpack)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.granadeLauncher)) {
                    // Ammunition is sought when the weapon is empty or no spare magazine is
                    // carried.
                    if (granades == 0 || mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        if (ResupplyRanged(Mats.Type.explosives)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.rifle)) {
                    if (bullets == 0 || mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        if (ResupplyRanged(Mats.Type.ammoBox)) {
                            return;
                        }
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (arrows == 0 || mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0) {
                        if (ResupplyRanged(Mats.Type.quiver)) {
                            return;
                        }
                    }
                }
                if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                    if (IsRanged()) {
                        if (ResupplyRanged(Mats.Type.bandage)) {
                            return;
                        }
                    }
                    if (IsMelee()) {
                        if (ResupplyMelee(Mats.Type.bandage)) {
                            return;
                        }
                    }
                }
            }
            // These vehicle types restock only while they have free capacity, one missing supply
            // type per call.
            if (type == Type.cart || type == Type.truck || type == Type.baloon) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.bandage)) {
                            return;
                        }
                    }
                    if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.quiver)) {
                            return;
                        }
                    }
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.ammoBox)) {
                            return;
                        }
                    }
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.explosives)) {
                            return;
                        }
                    }
                }
            }
            if (type == Type.tank) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.explosives)) {
                            return;
                        }
                    }
                }
            }
            if (type == Type.mech) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.ammoBox)) {
                            return;
                        }
                    }
                }
            }
            if (type == Type.gunboat) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        if (Resupply(Mats.Type.explosives)) {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the material in storages within range 50. It queues taking the amounts
        /// ReadySupplyMats offers this unit at the head, with a move to a random neighbouring cell
        /// placed right after it.
        /// </summary>
        public bool Resupply(Mats.Type type) { //looks at any storage, no need for upgraded weapon
            StorageBuilding sb;
            if (SimManager.instance.sim.areas.LookForResourceInBuildings(point, 50, type, out sb)) {
                int[] supplies = sb.ReadySupplyMats(this);
                ActionDeliverMats action = new ActionDeliverMats(this, sb, ActionDeliverMats.DeliverDirection.fromBuilding, supplies);
                actions.Insert(0, action);
                Point p = Grid.Around8PointRandom(sb.point, GetBlueprint().movementType);
                if (p != null) {
                    actions.Insert(1, new ActionMoveTo(this, p, ActionMoveTo.MovePriority.low, null, true));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first firing range within range 30, in the order FindClosestBuildingsInRange
        /// returns, that has the material available. It queues equipping there, followed by a move
        /// next to the building.
        /// </summary>
        public bool ResupplyRanged(Mats.Type type) {
            List<Building> firingRanges = BuildingManager.instance.FindClosestBuildingsInRange(point, 30, Building.Type.firingRange);
            foreach (Building building in firingRanges) {
                if ((building as StorageBuilding).storage.NumOfMats(type, MatContainer.MatAmountParam.available) > 0) {
                    actions.Insert(0, new ActionEquip(this, building));
                    Point aroundPoint = Grid.Around8PointRandom(building.point, GetBlueprint().movementType);
                    if (aroundPoint != null) {
                        actions.Insert(1, new ActionMoveTo(this, aroundPoint, ActionMoveTo.MovePriority.low, null, true));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as ResupplyRanged, but with fitting stations.
        /// </summary>
        public bool ResupplyMelee(Mats.Type type) {
            List<Building> fittingStations = BuildingManager.instance.FindClosestBuildingsInRange(point, 30, Building.Type.fittingStation);
            foreach (Building building in fittingStations) {
                if ((building as StorageBuilding).storage.NumOfMats(type, MatContainer.MatAmountParam.available) > 0) {
                    actions.Insert(0, new ActionEquip(this, building));
                    Point aroundPoint = Grid.Around8PointRandom(building.point, GetBlueprint().movementType);
                    if (aroundPoint != null) {
                        actions.Insert(1, new ActionMoveTo(this, aroundPoint, ActionMoveTo.MovePriority.low, null, true));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirrors the conditions of Resupply without searching for buildings, so it can be true
        /// while Resupply finds nothing to queue.
        /// </summary>
        public bool Resupplyable() {
            if (type == Type.elite) {
                if (!HasEquipment(Mats.Type.eliteArmor)) {
                    if (IsRanged()) {
                        return true;
                    }
                    if (IsMelee()) {
                        return true;
                    }
                }

                if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle)) {
                    if (!HasEquipment(Mats.Type.granadeLauncher)) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (!HasEquipment(Mats.Type.rifle)) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer)) {
                    if (!HasEquipment(Mats.Type.shockBaton)) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat)) {
                    if (!HasEquipment(Mats.Type.warhammer)) {
                        return true;
                    }
                }
            }

            if (type == Type.veteran) {
                if (!HasEquipment(Mats.Type.veteranArmor)) {
                    if (IsRanged()) {
                        return true;
                    }
                    if (IsMelee()) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (!HasEquipment(Mats.Type.rifle)) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat)) {
                    if (!HasEquipment(Mats.Type.warhammer)) {
                        return true;
                    }
                }
            }

            if (GetBlueprint().isPerson) {
                if (!HasEquipment(Mats.Type.backpack)) {
                    if (IsRanged()) {
                        return true;
                    }
                    if (IsMelee()) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.granadeLauncher)) {
                    if (granades == 0 || mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.rifle)) {
                    if (bullets == 0 || mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow)) {
                    if (arrows == 0 || mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
                if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                    if (IsRanged()) {
                        return true;
                    }
                    if (IsMelee()) {
                        return true;
                    }
                }
            }
            if (type == Type.cart || type == Type.truck || type == Type.baloon) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                    if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            }
            if (type == Type.tank) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            }
            if (type == Type.mech) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            }
            if (type == Type.gunboat) {
                if (mats.TotalFreeCapacity() > 0) {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the chain of rally points from the building at the target. Each open building is
        /// visited, and its rallyPoint leads to the next. The chain stops at a closed building, an
        /// empty cell, a building already visited, or a building whose rally point is itself.
        /// Without any building this is a plain move. Example: A points to B and B to an empty cell
        /// C, so the unit moves to A, B, then C.
        /// </summary>
        public void RallyTo(Point point, bool clearActions) {
            List<Building> rallyPoints = new List<Building>();
            Building rallyBuilding = BuildingManager.instance.GetBuilding(point, true);
            while (rallyBuilding != null) {
                if (rallyBuilding.status != Building.Status.open || rallyPoints.Contains(rallyBuilding)) {
                    break;
                }
                rallyPoints.Add(rallyBuilding);
                if (rallyBuilding.rallyPoint != rallyBuilding.point) {
                    rallyBuilding = BuildingManager.instance.GetBuilding(rallyBuilding.rallyPoint, true);
                } else {
                    rallyBuilding = null;
                }
            }
            if (rallyPoints.Count == 0) {
                MoveTo(point, ActionMoveTo.MovePriority.low, 1f, null, clearActions, true);
                return;
            }
            for (int i = 0; i < rallyPoints.Count; i++) {
                actions.Add(new ActionMoveTo(this, rallyPoints[i].point.x + SimRandom.Value01(), rallyPoints[i].point.y + SimRandom.Value01(), ActionMoveTo.MovePriority.low, null, true));
                // At fitting buildings, persons equip and vehicles with readySupplies load them.
                if (rallyPoints[i].GetBlueprint().functionFitting) {

                    if (GetBlueprint().isPerson) {
                        actions.Add(new ActionEquip(this, rallyPoints[i]));
                    }
                    if (GetBlueprint().isVehicle) {
                        if (GetBlueprint().readySupplies.Count > 0) {
                            StorageBuilding sb = rallyPoints[i] as StorageBuilding;
                            int[] supplies = sb.ReadySupplyMats(this);
                            actions.Add(new ActionDeliverMats(this, sb, ActionDeliverMats.DeliverDirection.fromBuilding, supplies));
                        }
                    }
                }
                // Persons at a vehicle factory pick up a vehicle, and the rest of the chain is
                // dropped.
                if (rallyPoints[i].GetBlueprint().functionVehicleFactory) {
                    if (GetBlueprint().isPerson) {
                        actions.Add(new ActionPickupVehicle(this, rallyPoints[i]));
                        return;
                    }
                }


                // A port whose rally point holds another port queues a transfer.
                if (rallyPoints[i].type == Building.Type.port) {
                    Building other = BuildingManager.instance.GetBuilding(rallyPoints[i].rallyPoint, false);
                    if (other != null) {
                        if(other.type == Building.Type.port) {
                            actions.Add(new ActionTransfer(this, rallyPoints[i]));
                        }
                    } 
                }


                // The last building's own rally point, if it lies elsewhere, becomes the final
                // move.
                if (i == rallyPoints.Count - 1) {
                    if (rallyPoints[i].point != rallyPoints[i].rallyPoint) {
                        actions.Add(new ActionMoveTo(this, rallyPoints[i].rallyPoint.x + SimRandom.Value01(), rallyPoints[i].rallyPoint.y + SimRandom.Value01(), ActionMoveTo.MovePriority.low, null, true));
                    }
                }
            }
        }

        /// <summary>
        /// A vehicle counts when its seated driver is a housekeeper.
        /// </summary>
        public bool IsHousekeeper() {
            if (type == Type.housekeeper) {
                return true;
            }
            if (GetBlueprint().isVehicle) {
                if (HasDriver()) {
                    if (crew[0].type == Type.housekeeper) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Elites are not counted.
        /// </summary>
        public bool IsSoldier() {
            return (type == Type.recruit || type == Type.veteran);
        }

        /// <summary>
        /// Point being fired at: the target of a ranged fight, the ranged target of a giant fight,
        /// or, for a drive action, the giant's point if set and else the ranged point. Null
        /// otherwise.
        /// </summary>
        public Point ShootTarget() {
            Point point = null;
            Action nextAction = CurrentAction();
            if (nextAction != null) {
                if (nextAction.type == Action.Type.fightRanged) {
                    point = (nextAction as ActionFightRanged).target;
                }
                if (nextAction.type == Action.Type.drive) {
                    ActionDrive driveAction = (nextAction as ActionDrive);
                    if (driveAction.rangedTarget != null) {
                        point = driveAction.rangedTarget;
                    }
                    if (driveAction.giantTarget != null) {
                        point = driveAction.giantTarget.point;
                    }
                }
                if (nextAction.type == Action.Type.fightGiant) {
                    point = (nextAction as ActionFightGiant).rangedTarget;
                }
            }
            return point;
        }

        /// <summary>
        /// Frees carry space when LookForAmmo finds the inventory full. It removes up to a full
        /// load of the first stored material that is not a supply, counting from index 1. Failing
        /// that, it removes single ammunition items depending on the held weapon, and finally one
        /// bandage. Returns false when nothing was removed.
        /// </summary>
        public bool GetRidOfOneJunkItem() { // 0 is none (not used)
            for (int i = 1; i < MatManager.instance.blueprints.Length; i++) {
                if (!MatManager.instance.blueprints[i].isSupply) {
                    if (mats.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0) {
                        mats.RemoveMats((Mats.Type)i, this.mats.capacity);
                        return true;
                    }
                }
            }
            if (HasEquipment(Mats.Type.bow)) {
                if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.quiver, 1);
                    return true;
                }
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.quiver, 1);
                    return true;
                }
            }
            if (HasEquipment(Mats.Type.rifle)) {
                if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.quiver, 1);
                    return true;
                }
            }
            if (HasEquipment(Mats.Type.granadeLauncher)) {
                if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) > 0) {
                    mats.RemoveMats(Mats.Type.ammoBox, 1);
                    return true;
                }
            }
            if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0) {
                mats.RemoveMats(Mats.Type.bandage, 1);
                return true;
            }
            return false;
        }
    }
}
