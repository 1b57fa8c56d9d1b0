/*
 * Moves and animates the scene object of one simulated unit. Each frame, Update derives a target
 * from the unit's current action through WorldPos and QueuLinePos, or takes it from a work
 * position, hospital bed, vehicle seat or hiding spot. It then turns and accelerates the transform
 * toward that target, using two planes laid through the unit, and updates the carried mat box,
 * weapon parenting, flight height and trigger collider. DoAnimations and AnimatorSet run last and
 * pick the animation. OnTriggerStay runs between frames and sets the steering and
 * blockedDestination flags, which the next Update reads and then clears, so a collision pushes the
 * steering aside for one frame at a time.
 */
using UnityEngine;
using Brinetor;

namespace Brinetor
{
    /// <summary>
    /// Attached to each unit's scene object beside a UnitObject. It reads the simulated unit's
    /// actions and positions and writes only to this transform, its children, the pooled mat box
    /// and some UnitObject flags, apart from the flagpole moves in OnTriggerStay.
    /// </summary>
    public class UnitObjectMove : MonoBehaviour
    {
        /// <summary>
        /// Turn rate in degrees per second of simulated time, used in Update's own steering toward
        /// the target.
        /// </summary>
        public static float rotationSpeed = 200;

        public Transform flyObject;
        public UnitObject unitObject;
        /// <summary>
        /// Current forward speed in world units per second. It is ramped by UnitManager's
        /// Acceleration and capped at twice the blueprint speed before the transform is translated.
        /// </summary>
        float speed;
        public Animator animator;
        public GameObject box;
        public Transform boxHolder;
        public Collider triggerCollider;

        bool activeBox = false;

        //point handling
        Plane frontal;
        /// <summary>
        /// The signed distance to this plane, whose normal is transform.right, tells which side the
        /// target lies on: positive to the right, negative to the left. OnTriggerStay also reads it
        /// to pick a side for evasion.
        /// </summary>
        Plane sagital;
        /// <summary>
        /// Rebuilt right after a turn so that Update can see whether the target switched sides,
        /// meaning the turn overshot.
        /// </summary>
        Plane newSagital;
        /// <summary>
        /// World point the unit walks to, recomputed every Update. Vector3.zero means there is no
        /// target, and everything after the action checks is skipped.
        /// </summary>
        Vector3 target;
        /// <summary>
        /// Per-object random offset, 0.25 to 0.75 on x and z, added to tile positions so that units
        /// on the same tile spread out instead of meeting at one point.
        /// </summary>
        Vector3 targetVariation;
        /// <summary>
        /// Compared each frame with the patch's edge situation. On a change the unit jumps to its
        /// target instead of walking across the shift.
        /// </summary>
        public Patch.EdgeSituation lastEdgeSituation;
        /// <summary>
        /// Current height of flyObject for air units. It moves by one DeltaTime per frame toward
        /// the biome or building flyover height.
        /// </summary>
        float flyOver;
        /// <summary>
        /// Applied to the underline every frame so the underline keeps a fixed orientation while
        /// the unit turns.
        /// </summary>
        public Quaternion hBarRot;
        /// <summary>
        /// Set by OnTriggerStay while the unit pushes against a non-unit collider. It makes the
        /// next Update skip its own steering and speed change, and Update clears it again.
        /// </summary>
        bool steering;//mit allem muss nicht neu berechnet werden

        /// <summary>
        /// Set when the unit should not advance: by OnTriggerStay when it stops near its target,
        /// and by Update under dontRunInEnemy. While it is set, the next Update leaves speed
        /// unchanged and does not translate.
        /// </summary>
        bool blockedDestination;

        /// <summary>
        /// Local offsets for the mat box under boxHolder. Persons carry it in front, or at the
        /// backpack position when they have a backpack, and boxScale shrinks it for them.
        /// </summary>
        public static Vector3 boxLocalPos = new Vector3(0.0013f, 0.0156f, 0.05778f);
        public static Vector3 backpackLocalPos = new Vector3(0, 0.0322f, -0.0447f);
        public static Vector3 boxScale = new Vector3(0.6f, 0.6f, 0.6f);
        public static Vector3 shoulderLocalPos = new Vector3(-0.0184f, 0f, 0f);

        /// <summary>
        /// Turn rate used when steering off a wall-like collider in OnTriggerStay, twice the normal
        /// rotationSpeed.
        /// </summary>
        static float steerRotationSpeed = 400;

        /// <summary>
        /// OnTriggerStay adds one to the triggers count per contact per physics step, and Update
        /// removes one per frame. Once the count reaches this limit the trigger collider is
        /// switched off, and it comes back on after enough frames pass without contacts. For
        /// example, three overlapping colliders over three physics steps add nine.
        /// </summary>
        static int triggerLimit = 8;
        int triggers;
        //animation
        float realAnimSpeed;
        /// <summary>
        /// AnimatorSet writes the animator parameter only when the requested type differs from this
        /// one.
        /// </summary>
        AnimType lastAnim;
        /// <summary>
        /// Seconds during which AnimatorSet ignores new requests. Melee sets it to 3 and shooting
        /// sets it to 1. While it is positive, weapons are not stowed and OnTriggerStay does not
        /// push the unit forward.
        /// </summary>
        float dontChangeAnim; //if true no animation overwriting

        /// <summary>
        /// Each value is mapped to an integer animIndex in AnimatorSet. The value unknown never
        /// matches a requested type, so setting lastAnim to it forces the next write.
        /// </summary>
        enum AnimType
        {
            unknown,
            stand,
            run,
            runWithBox,
            work,
            melee,
            die,
            shootArrow,
            lieInBed,
            fireRifle,
            launchGranade,
        }

        /// <summary>
        /// The offset is chosen once per object and reused for every tile the unit visits.
        /// </summary>
        void Awake()
        {
            //maybe there is a better point close to the center
            targetVariation = new Vector3(Random.Range(0.25f, 0.75f), 0f, Random.Range(0.25f, 0.75f));
        }


        /// <summary>
        /// Runs in this order: compute the target, apply action-specific overrides and early exits,
        /// seat the unit in a vehicle, steer and accelerate, handle box and weapons, translate, set
        /// flight height, update the trigger collider, then animate.
        /// </summary>
        void Update()
        {
            // Until a simulated unit is assigned there is nothing to follow.
            if (unitObject.unit == null)
            {
                return;
            }
            // The patch's offset for this unit's worldX is added so that the target matches the
            // patch's current edge situation.
            Vector3 envOffset = Ground.instance.patch.EdgeSituationAddVector(unitObject.unit.worldX);
            target = WorldPos(targetVariation) + envOffset;//this doesnt change
            // When the edge situation changes, the unit is placed at the new target directly,
            // because walking there would cross the whole shift.
            if (Ground.instance.patch.edgeSituation != lastEdgeSituation)
            {
                lastEdgeSituation = Ground.instance.patch.edgeSituation;
                transform.position = target;
            }

            // Only the first queued action drives the visuals. It stays null when the queue is
            // empty.
            Action action = null;
            if (unitObject.unit.actions.Count > 0)
            {
                action = unitObject.unit.actions[0];
            }

            // A worker standing on its workplace's tile with no action, or with a work, ranged,
            // giant-fight or cannon action, goes to its own work position on the building object.
            // That position is chosen by its worker index.
            if (unitObject.unit.GetWorkplace() != null)
            {
                Building work = unitObject.unit.GetWorkplace();//worker is on same tile
                if (unitObject.unit.point == work.point && (action == null || action.type == Action.Type.work
                    || action.type == Action.Type.fightRanged || action.type == Action.Type.fightGiant
                    || action.type == Action.Type.fireCannon))
                {
                    BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(work);
                    if (buildingObject != null)
                    {
                        int worker = work.WorkerIndex(unitObject.unit);
                        // WorkerIndex can return -1, and the building object may have fewer work
                        // positions than workers. In both cases the normal target is kept.
                        if (worker > -1 && worker < buildingObject.workPositions.Length)
                        {
                            target = buildingObject.workPositions[worker].position;
                            // A raised work position is not walked to: the unit is placed there at
                            // once.
                            if (target.y > 0.01f)
                            {
                                transform.position = target;
                            }
                        }
                    }
                }
                else
                {//maybe still better no for LOD, and test y pos
                    // In every other case the height is forced back to 0. This also pulls a unit
                    // down after it leaves a raised work position.
                    if (transform.position.y != 0)
                    {
                        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                    }
                }
            }
            else
            {//maybe still better no for LOD, and test y pos
                if (transform.position.y != 0)
                {
                    transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                }
            }

            if (action != null)
            {
                PlaySounds(action);

                // A dying unit returns before the box, weapon and trigger updates and is animated
                // with empty hands.
                if (action.type == Action.Type.die)
                {
                    // A dying unit stands still and its animation stops.
                    speed = 0;
                    realAnimSpeed = 0f;
                    DoAnimations(action, false);
                    return;
                }

                if (action.type == Action.Type.inHospital)
                {
                    // Once assigned a bed, the unit targets that bed, found by its bed number
                    // among the children of the building object's first child. Within 0.05 of the
                    // bed it turns to face along the bed's right axis.
                    ActionInHospital a = action as ActionInHospital;
                    if (!a.isWaiting)
                    {
                        BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(a.buildingPoint);
                        if (buildingObject != null)
                        {
                            int bed = (a.building as HospitalBuilding).BedNumber(unitObject.unit);
                            if (bed > -1)
                            {
                                Transform bedPos = buildingObject.transform.GetChild(0).GetChild(bed);
                                target = bedPos.position;
                                if (Vector3.Distance(transform.position, target) < 0.05f)
                                {
                                    OrientTo(bedPos.position + bedPos.right);
                                }
                            }
                        }
                    }
                }

                // While the unit waits on the shuttle ramp it is moved far below the ground and
                // Update returns, so it is neither seen nor steered.
                if (action.type == Action.Type.boardSpaceShuttle)
                {
                    if ((unitObject.unit.actions[0] as ActionBoardSpaceShuttle).waitingOnRamp)
                    {//only a visibility problem so shuttle starts
                        transform.position = new Vector3(unitObject.unit.worldX, -1000, unitObject.unit.worldZ);
                        return;
                    }
                }

                // A unit driving a space shuttle is hidden the same way for as long as the drive
                // lasts.
                if (action.type == Action.Type.drive && (unitObject.unit.actions[0] as ActionDrive).actionUnit.type == Unit.Type.spaceShuttle)
                {//sember bug sichtbar!
                    transform.position = new Vector3(unitObject.unit.worldX, -1000, unitObject.unit.worldZ);
                    return;
                }
            }

            if (target == Vector3.zero)
            {
                return;
            }

            bool inFront = false;
            bool activeVehicle = false;
            // Crew seated in a vehicle with a crew list, other than a shuttle, copies the position
            // of the vehicle's seat matching its crew index and the vehicle's rotation. It then
            // skips steering and translation.
            if (unitObject.unit.IsSeatedCrew() && unitObject.unit.inVehicle.crew != null && unitObject.unit.inVehicle.type != Unit.Type.spaceShuttle)
            {
                UnitObject vehicleObject = UnitManager.instance.GetUnitObject(unitObject.unit.inVehicle);
                int seat = unitObject.unit.inVehicle.crew.IndexOf(unitObject.unit);
                if (vehicleObject != null && seat >= 0)
                {
                    transform.position = vehicleObject.driverSeats[seat].position;
                    transform.rotation = vehicleObject.transform.rotation;
                    activeVehicle = true;
                }
            }

            // The selector is hidden while the unit sits in a vehicle. The flag is written only on
            // a change.
            bool activeSelectorObject = !activeVehicle;
            if (unitObject.activeSelectorObject != activeSelectorObject)
            {
                unitObject.selectorObject.SetActive(activeSelectorObject);
                unitObject.activeSelectorObject = activeSelectorObject;
            }

            //target and facing in plane coordinates
            frontal.SetNormalAndPosition(transform.forward, transform.position);
            sagital.SetNormalAndPosition(transform.right, transform.position);

            // Steering and acceleration run only when OnTriggerStay has not taken over, the
            // destination is not blocked, and the unit is not seated. Otherwise speed keeps its
            // value and inFront stays false, so the unit does not move this frame.
            if (!steering && !blockedDestination && !activeVehicle)
            {
                // The value named angle is the signed lateral distance of the target from the
                // unit's forward line, not an angle.
                float angle = sagital.GetDistanceToPoint(target);
                inFront = frontal.GetSide(target);
                float distance = Vector3.Distance(transform.position, target);

                if (inFront)
                {
                    float maxSpeed;
                    // The arrival radius grows with unit speed. At Speed 2 the unit stops
                    // accelerating once within 0.1.
                    if (distance > 0.05f * unitObject.unit.Speed())
                    {
                        // The square root is the distance along the forward axis. It is less than
                        // the full distance whenever there is a lateral offset. With no offset the
                        // unit simply looks straight at the target.
                        if (Mathf.Sqrt(distance * distance - angle * angle) < distance)
                        {
                            // A target on the left turns the unit left. If the rebuilt plane then
                            // shows the target on the right, the turn went past it, so the unit
                            // snaps to LookAt.
                            if (angle <= 0)
                            {
                                Turn(-SimManager.DeltaTime * rotationSpeed);
                                newSagital.SetNormalAndPosition(transform.right, transform.position);
                                if (newSagital.GetDistanceToPoint(target) >= 0)
                                {
                                    transform.LookAt(target);
                                }
                            }
                            if (angle >= 0)
                            {
                                Turn(SimManager.DeltaTime * rotationSpeed);
                                newSagital.SetNormalAndPosition(transform.right, transform.position);
                                if (newSagital.GetDistanceToPoint(target) <= 0)
                                {
                                    transform.LookAt(target);
                                }
                            }
                        }
                        else
                        {
                            transform.LookAt(target);//multiply with how close to destination?
                        }

                        // The distance factor slows the unit near the target and speeds it up when
                        // it lags. Distance 0.1 gives 0.53, distance 0.33 gives about 1, and
                        // distance 1.33 gives 2.
                        float lookPen = 1f;
                        if (distance < 0.33f)
                        {
                            lookPen = 0.33f + distance * 2f;
                        }
                        else
                        {
                            lookPen = 1f + (distance - 0.33f);
                        }

                        float unitSpeed = unitObject.unit.Speed();
                        // A move order with a positive limitSpeed replaces the unit's own speed.
                        if (unitObject.unit.CurrentActionType() == Action.Type.moveTo)
                        {
                            ActionMoveTo moveAction = unitObject.unit.CurrentAction() as ActionMoveTo;
                            if (moveAction.limitSpeed > 0f)
                            {
                                unitSpeed = moveAction.limitSpeed;
                            }
                        }

                        // The cap is speed times the catch-up factor for the current game speed,
                        // divided by the move cost of the current tile, times the distance factor.
                        // For example, speed 1, factor 1, cost 2 and distance 0.1 give 0.265.
                        maxSpeed = unitSpeed * UnitManager.instance.unitMoveCatchUp[(int)SimManager.instance.gameSpeed] / Grid.MoveCost(unitObject.unit.point) * lookPen;
                    }
                    else
                    {
                        maxSpeed = 0f;
                    }

                    // Speed moves toward the cap by one acceleration step per frame. When it is
                    // within one step, it is set to the cap exactly so it does not oscillate
                    // around it.
                    if (Mathf.Abs(speed - maxSpeed) > SimManager.DeltaTime * UnitManager.instance.Acceleration())
                    {
                        if (speed < maxSpeed)
                        {
                            speed += SimManager.DeltaTime * UnitManager.instance.Acceleration();
                        }
                        else
                        {
                            speed -= SimManager.DeltaTime * UnitManager.instance.Acceleration();
                        }
                    }
                    else
                    {
                        speed = maxSpeed;
                    }
                }
                else //need turning
                {
                    // With the target behind, the unit turns in place while more than 0.05 away
                    // and slows down. If a step takes speed below zero, a later frame sets it to
                    // 0.
                    if (distance > 0.05f)
                    {
                        if (angle <= 0)
                        {
                            Turn(-SimManager.DeltaTime * rotationSpeed);
                        }
                        if (angle >= 0)
                        {
                            Turn(SimManager.DeltaTime * rotationSpeed);
                        }
                    }
                    //decerate without feet contact
                    if (speed > 0)
                    {
                        speed -= UnitManager.instance.Acceleration() * SimManager.DeltaTime;
                    }
                    else
                    {
                        speed = 0f;
                    }
                }
            }

            // Both flags hold for a single frame. OnTriggerStay has to set them again on every
            // physics step in which contact persists.
            steering = false;
            blockedDestination = false;
            UnitBlueprint unitBlueprint = unitObject.unit.GetBlueprint();

            // Any stored mats count as full hands. This decides the box and the run-with-box
            // animation.
            bool handsFull = unitObject.unit.mats.TotalNumOfMats() != 0;
            //mats box
            if (handsFull)
            {
                // The box is requested from the pool only when hands become full and no box
                // exists. Persons get the scaled box in front or at the backpack. Other units get
                // it at the holder origin with scale one.
                if (box == null)
                {
                    Vector3 boxPosition = Vector3.zero;
                    Vector3 boxLocalScale = Vector3.one;
                    if (unitBlueprint.isPerson)
                    {
                        if (unitObject.unit.HasEquipment(Mats.Type.backpack))
                        {
                            boxPosition = backpackLocalPos;
                        }
                        else
                        {
                            boxPosition = boxLocalPos;
                        }
                        boxLocalScale = boxScale;
                    }
                    box = MatManager.instance.matBoxPool.Request(boxHolder, boxPosition);
                    box.transform.localScale = boxLocalScale;
                    box.transform.localRotation = Quaternion.identity;

                    int matIndex = unitObject.unit.mats.IndexOfFirstMatInStorage();
                    // The sprite on the box's second child is replaced by the mat's icon only for
                    // an index above zero.
                    if (matIndex > 0)
                    {
                        box.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = MatManager.instance.blueprints[matIndex].icon;
                    }
                    unitObject.activeBox = box.activeSelf;
                }
            }
            else
            {
                // The scale is reset before the box goes back to the pool, because persons shrink
                // it.
                if (box != null)
                {
                    box.transform.localScale = Vector3.one;
                    MatManager.instance.matBoxPool.Return(box);
                }
                box = null;
                unitObject.activeBox = false;
            }

            if (unitBlueprint.movementType == UnitBlueprint.MovementType.ground)
            {
                // Ground units that are moving or in melee are also nudged apart by SideStep.
                if (action != null && (action.type == Action.Type.moveTo || action.type == Action.Type.fightMelee))
                {//avoid standing right in the middle of another guy
                    SideStep();
                }
            }

            //dynamic weapon held in lands
            Mats.Type meleeWeapon = unitObject.unit.MeleeWeapon();
            // The melee weapon goes to the right hand during fightMelee. Otherwise it goes back to
            // backpackMaster, but only once the animation lock has run out, so it stays in hand
            // until the melee animation finishes. The parent check keeps it from being reparented
            // every frame.
            if (meleeWeapon != Mats.Type.none && unitObject.weaponMelee != null)
            {
                if (action != null && action.type == Action.Type.fightMelee)
                {
                    if (unitObject.weaponMelee.transform.parent != unitObject.rightHand)
                    {
                        unitObject.weaponMelee.transform.SetParent(unitObject.rightHand, false);
                        unitObject.weaponMelee.transform.localRotation = EquipmentManager.instance.GetBlueprint(meleeWeapon).equipedRot;
                        unitObject.weaponMelee.transform.localPosition = EquipmentManager.instance.GetBlueprint(meleeWeapon).equipedPos;
                    }
                }
                else
                {
                    if (dontChangeAnim <= 0f && unitObject.weaponMelee.transform.parent != unitObject.backpackMaster)
                    {
                        unitObject.weaponMelee.transform.SetParent(unitObject.backpackMaster, false);
                        unitObject.weaponMelee.transform.localRotation = EquipmentManager.instance.GetBlueprint(meleeWeapon).stowedRot;
                        unitObject.weaponMelee.transform.localPosition = EquipmentManager.instance.GetBlueprint(meleeWeapon).stowedPos;
                    }
                }
            }

            Mats.Type rangedWeapon = unitObject.unit.RangedWeaponWithAmmo();
            // A ranged weapon with ammo is held in the left hand while there is a shoot target,
            // and the unit faces that target. A front-carried box is hidden so it does not cover
            // the weapon.
            if (rangedWeapon != Mats.Type.none && unitObject.weaponRanged != null)
            {
                Point shootTarget = unitObject.unit.ShootTarget();
                if (shootTarget != null)
                {
                    if (unitObject.weaponRanged.transform.parent != unitObject.leftHand)
                    {
                        unitObject.weaponRanged.transform.SetParent(unitObject.leftHand, false);
                        unitObject.weaponRanged.transform.localRotation = EquipmentManager.instance.GetBlueprint(rangedWeapon).equipedRot;
                        unitObject.weaponRanged.transform.localPosition = EquipmentManager.instance.GetBlueprint(rangedWeapon).equipedPos;
                    }
                    OrientTo(Grid.PointToVec3(shootTarget));
                    if (box != null && !unitObject.unit.HasEquipment(Mats.Type.backpack) && unitObject.activeBox)
                    {
                        box.SetActive(false);
                        unitObject.activeBox = false;
                    }
                }
                else
                {
                    // Without a target, the weapon is stowed on shoulderMaster once the lock
                    // expires, and a hidden box is shown again.
                    if (unitObject.weaponRanged != null && dontChangeAnim <= 0f && unitObject.weaponRanged.transform.parent != unitObject.shoulderMaster)
                    {
                        unitObject.weaponRanged.transform.SetParent(unitObject.shoulderMaster, false);
                        unitObject.weaponRanged.transform.localRotation = EquipmentManager.instance.GetBlueprint(rangedWeapon).stowedRot;
                        unitObject.weaponRanged.transform.localPosition = EquipmentManager.instance.GetBlueprint(rangedWeapon).stowedPos;
                    }
                    if (box != null && !unitObject.activeBox)
                    {
                        box.SetActive(true);
                        unitObject.activeBox = true;
                    }
                }
            }

            //tower units
            if (unitObject.unit.type == Unit.Type.tank || unitObject.unit.type == Unit.Type.mech || unitObject.unit.type == Unit.Type.gunboat)
            {
                Point shootTarget = unitObject.unit.ShootTarget();
                if (shootTarget != null)
                {
                    OrientTo(Grid.PointToVec3(shootTarget));
                }
            }

            //mat box is hidden
            if (box != null && unitBlueprint.isPerson && !unitObject.unit.HasEquipment(Mats.Type.backpack))
            {
                bool setActive = !UnitManager.instance.hideBoxActivities.Contains(unitObject.unit.CurrentActionType());
                if (unitObject.activeBox != setActive)
                {
                    box.SetActive(setActive);
                    unitObject.activeBox = setActive;
                }
            }

            // The unit moves along its forward axis only when it is not seated, has positive
            // speed, has the target ahead and is alive. The final cap is twice the blueprint
            // speed.
            if (!activeVehicle && speed > 0 && inFront && unitObject.unit.Health() > 0f)
            {
                if (speed > unitBlueprint.speed * 2f)
                {
                    speed = unitBlueprint.speed * 2f;
                }
                transform.Translate(0, 0, SimManager.DeltaTime * speed, Space.Self);
                realAnimSpeed = speed;
                // Under dontRunInEnemy the step is still taken, but the run animation stops and
                // the next Update skips steering. With inFront false that frame, the unit then
                // stands still.
                if (unitObject.unit.CurrentActionType() == Action.Type.moveTo && (unitObject.unit.CurrentAction() as ActionMoveTo).dontRunInEnemy)
                {
                    realAnimSpeed = 0f;
                    blockedDestination = true;
                }
            }
            else
            {
                realAnimSpeed = 0;
            }

            // Air units other than rockets and shuttles rise or sink toward a target height. It
            // comes from the biome, and is 0.8 over any building. Within 0.1 of the target height
            // both adjustments apply and cancel, which leaves a dead band. For example, flyOver
            // 0.75 against a height of 0.8 gets both -dt and +dt.
            if (unitObject.unit.GetBlueprint().movementType == UnitBlueprint.MovementType.air && unitObject.unit.type != Unit.Type.rocket && unitObject.unit.type != Unit.Type.spaceShuttle)
            {
                float flyoverHeight = 0f;
                Biome biome = Grid.instance.GetBiome(unitObject.unit.point);
                if (biome != null)
                {
                    flyoverHeight = biome.flyoverHeight;
                }
                if (BuildingManager.instance.GetBuilding(unitObject.unit.point, false) != null)
                {
                    flyoverHeight = 0.8f;
                }
                if (flyOver + 0.1f > flyoverHeight)
                {
                    flyOver -= SimManager.DeltaTime;
                }
                if (flyOver - 0.1f < flyoverHeight)
                {
                    flyOver += SimManager.DeltaTime;
                }

                flyObject.localPosition = new Vector3(0, flyOver, 0);
            }

            unitObject.underline.transform.rotation = hBarRot;

            // One stored contact is removed per frame.
            if (triggerCollider != null)
            {//if trigger in between
                if (triggers > 0)
                {
                    triggers--;
                }
                // The collider is switched off while the contact count is at its limit, and also
                // while the unit is inside a vehicle.
                triggerCollider.enabled = triggers < triggerLimit && unitObject.unit.inVehicle == null;//already during move to still not inVehicle
            }
            // Animation is chosen last so that it sees this frame's realAnimSpeed and handsFull.
            DoAnimations(action, handsFull);
        }

        /// <summary>
        /// Seated crew keep the vehicle's rotation. For everyone else the target is flattened so
        /// the unit only turns about the vertical axis.
        /// </summary>
        void OrientTo(Vector3 vec)
        {
            if (unitObject.unit.IsSeatedCrew())
            {
                return;
            }
            // The target is brought to the unit's own height so the unit only yaws, also on a
            // raised work position.
            transform.LookAt(new Vector3(vec.x, transform.position.y, vec.z), Vector3.up);
        }

        /// <summary>
        /// Finds colliders on layer 10 that touch a small sphere cast down from the unit's
        /// position. The horizontal vectors pointing away from up to five of them are added up,
        /// capped at length 0.1, and applied per second of simulated time. For example, one
        /// neighbour 0.02 to the east moves the unit west by 0.02 times DeltaTime.
        /// </summary>
        void SideStep()
        {
            RaycastHit[] hits = Physics.SphereCastAll(new Ray(transform.position, Vector3.down), 0.03f, 0.01f, 1 << 10);
            if (hits.Length > 1)
            {//at least one is not the unit itself
                int neighbours = 0;
                Vector3 evasion = Vector3.zero;//from all others moving in this direction
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider.gameObject != gameObject)
                    {//should ignore self
                        neighbours++;
                        Vector3 other = transform.position - hit.transform.position;
                        other[1] = 0f;//only two dimensional
                        evasion += other;
                        // The loop stops after the fifth neighbour is counted.
                        if (neighbours > 4)
                        {
                            break;
                        }
                    }
                }
                if (evasion.magnitude > 0.1f)
                {
                    evasion.Normalize();
                    evasion *= 0.1f;
                }
                transform.Translate(evasion * SimManager.DeltaTime, Space.World);
            }
        }

        /// <summary>
        /// Turns the transform about its up axis by the given number of degrees. Negative values
        /// turn left.
        /// </summary>
        void Turn(float angle)
        {
            transform.Rotate(transform.up, angle);
        }

        //for trigger collider
        void OnTriggerStay(Collider other)
        {
            // The count goes up before any early return, so every contact adds to the collider
            // limit, forest contacts included.
            triggers++;

            if (other.CompareTag("Forest"))
            {
                return;
            }

            // Contacts only affect units under a moveTo action that are still alive.
            if (unitObject.unit.CurrentActionType() != Action.Type.moveTo)
            {
                return;
            }

            if (unitObject.unit.Health() == 0f)
            {//already dead not blocking path
                return;
            }

            // Seated crew are never evaded. Non-unit colliders are ignored for water units.
            UnitObject otherUnit = other.GetComponent<UnitObject>();
            bool otherIsUnit = false;
            if (otherUnit != null)
            {
                if (otherUnit.unit.IsSeatedCrew())
                {
                    return;
                }
                otherIsUnit = true;
            }
            else if (unitObject.unit.GetBlueprint().movementType == UnitBlueprint.MovementType.water)
            {
                return;
            }

            // With no current action, a unit in a city biome takes the house flagpole position as
            // its world position. Within 0.5 of the target it stops and blocks its destination for
            // the next frame.
            if (unitObject.unit.CurrentAction() == null)//for military to enter house
            {
                Biome biome = Grid.instance.GetBiome(unitObject.unit.point);
                if (biome != null && biome.type == Biome.BiomeType.city)
                {
                    HouseObject house = Ground.instance.environs.GetHouse(unitObject.unit.point);
                    if (house != null)
                    {
                        unitObject.unit.worldX = house.flagpole.transform.position.x;
                        unitObject.unit.worldZ = house.flagpole.transform.position.z;
                    }
                }
                if (Vector3.Distance(transform.position, target) < 0.5f)
                {
                    speed = 0;
                    blockedDestination = true;
                    return;
                }
            }
            else if (unitObject.unit.CurrentAction().type == Action.Type.liberate)
            {
                HouseObject house = Ground.instance.environs.GetHouse(unitObject.unit.point);
                if (house != null)
                {
                    unitObject.unit.worldX = house.flagpole.transform.position.x;
                    unitObject.unit.worldZ = house.flagpole.transform.position.z;
                }
            }
            else if (unitObject.unit.CurrentAction().type == Action.Type.die)
            {
                return;
            }
            else if (unitObject.unit.CurrentAction().type == Action.Type.inHospital)
            {
                return;
            }
            // The closest point on the other collider decides on which side of the planes the
            // contact lies.
            Vector3 sidePoint = other.ClosestPoint(transform.position);

            // Another unit is evaded by sliding sideways, at 0.1 units per second, away from the
            // side the contact is on.
            if (otherIsUnit)
            {//other is moving in the world need to evade
                if (sagital.GetSide(sidePoint))
                {
                    transform.Translate(-SimManager.DeltaTime * 0.1f, 0f, 0f, Space.Self);
                }
                else
                {
                    transform.Translate(SimManager.DeltaTime * 0.1f, 0f, 0f, Space.Self);
                }
            }
            else
            {//steering by hitting otherObject like a wall
                // Any other collider is treated as a wall. A contact ahead turns the unit away
                // from that side at steerRotationSpeed, and Update's own steering is skipped for
                // the next frame.
                steering = true;
                if (frontal.GetSide(sidePoint))
                {
                    if (sagital.GetSide(sidePoint))
                    {
                        Turn(-SimManager.DeltaTime * steerRotationSpeed);
                    }
                    else
                    {
                        Turn(SimManager.DeltaTime * steerRotationSpeed);
                    }
                }
                //dont want to get stuck in buildings, slow down
                if (speed < unitObject.unit.Speed() * 0.9f)
                {
                    speed += SimManager.DeltaTime * UnitManager.instance.Acceleration();
                }
                else
                {
                    speed -= SimManager.DeltaTime * UnitManager.instance.Acceleration();
                }

                // The forward push is skipped while an animation lock is running.
                if (dontChangeAnim <= 0f)
                {
                    transform.Translate(0, 0, SimManager.DeltaTime * speed, Space.Self);
                }
            }
        }

        /// <summary>
        /// Chooses the animation state and animator speed. Nothing is animated at graphics detail 0
        /// or for units that are neither persons nor mechs. Crumpled and shot meshes freeze the
        /// animator, and so does pause.
        /// </summary>
        void DoAnimations(Action action, bool handsFull)
        {
            if (Settings.instance.gameSettings.graphicsDetail == 0)
            {
                return;
            }

            if (!unitObject.unit.GetBlueprint().isPerson && unitObject.unit.type != Unit.Type.mech)
            {
                return;
            }

            if (unitObject.showingMesh == UnitObject.ShowingMesh.crumpled ||
                unitObject.showingMesh == UnitObject.ShowingMesh.shot)
            {
                animator.speed = 0;
                return;
            }

            // The animator speed is the game-speed factor times the action factor. Running fast at
            // realAnimSpeed 0.4 gives 3 × 0.8 = 2.4.
            float speedFromGameSpeed = 1f;
            float speedFromActionState = 1f;

            // Game speeds not listed here keep the factor 1.
            switch (SimManager.instance.gameSpeed)
            {
                case SimManager.GameSpeed.pause:
                    animator.speed = 0;
                    return;
                case SimManager.GameSpeed.normal:
                    speedFromGameSpeed = 1f;
                    break;
                case SimManager.GameSpeed.fast:
                    speedFromGameSpeed = 3f;
                    break;
            }

            // A mech runs only under a moveTo action.
            if (unitObject.unit.type == Unit.Type.mech)
            {
                if (action != null && action.type == Action.Type.moveTo)
                {
                    AnimatorSet(AnimType.run);
                }
                else
                {
                    AnimatorSet(AnimType.stand);
                }
            }
            else if (unitObject.unit.IsSeatedCrew())
            {
                // Seated crew are animated from the vehicle type, and on carts from the vehicle's
                // own move order.
                switch (unitObject.unit.inVehicle.type)
                {
                    case Unit.Type.cart:
                        if (unitObject.unit.inVehicle.CurrentActionType() == Action.Type.moveTo)
                        {
                            if ((unitObject.unit.inVehicle.CurrentAction() as ActionMoveTo).dontRunInEnemy)
                            {
                                AnimatorSet(AnimType.stand);
                            }
                            else
                            {
                                AnimatorSet(AnimType.run);
                            }
                        }
                        else
                        {
                            AnimatorSet(AnimType.stand);
                        }
                        break;
                    case Unit.Type.raft:
                    case Unit.Type.truck:
                    case Unit.Type.barge:
                    case Unit.Type.zeppelin:
                        if (unitObject.unit.CurrentAction().type == Action.Type.drive)
                        {
                            ActionDrive driveAction = unitObject.unit.CurrentAction() as ActionDrive;
                            if (driveAction.rangedTarget != null || driveAction.giantTarget != null)
                            {
                                // Only bow, rifle and grenade launcher have shooting animations.
                                // Any other weapon leaves the current animation unchanged.
                                Mats.Type weapon = unitObject.unit.ActiveRangedWeapon();
                                if (weapon == Mats.Type.bow)
                                {
                                    AnimatorSet(AnimType.shootArrow);
                                }
                                if (weapon == Mats.Type.rifle)
                                {
                                    AnimatorSet(AnimType.fireRifle);
                                }
                                if (weapon == Mats.Type.granadeLauncher)
                                {
                                    AnimatorSet(AnimType.launchGranade);
                                }
                            }
                            else
                            {
                                AnimatorSet(AnimType.stand);
                            }
                        }
                        else
                        {
                            AnimatorSet(AnimType.stand);
                        }
                        break;
                    case Unit.Type.baloon:
                    case Unit.Type.tank:
                    case Unit.Type.nuke:
                    case Unit.Type.spaceShuttle:
                    case Unit.Type.mech:
                    case Unit.Type.gunboat:
                        AnimatorSet(AnimType.stand);
                        break;
                    default:
                        print("todo");
                        break;
                }
            }
            else if (realAnimSpeed > 0.1f)
            {
                if (handsFull)
                {
                    if (unitObject.unit.HasEquipment(Mats.Type.backpack))
                    {
                        AnimatorSet(AnimType.run);
                    }
                    else
                    {
                        AnimatorSet(AnimType.runWithBox);
                    }
                }
                else
                {
                    AnimatorSet(AnimType.run);
                }
                // Running animation speed grows with movement speed.
                speedFromActionState = realAnimSpeed * 2;
            }
            else if (action == null)
            {
                AnimatorSet(AnimType.stand);
            }
            else
            {
                // Action types in the first group make no AnimatorSet call, so whatever animation
                // was playing continues.
                switch (action.type)
                {
                    case Action.Type.deliverMats:
                    case Action.Type._available:
                    case Action.Type.supplyHouse:
                    case Action.Type.supplyAmmo:
                    case Action.Type.drive:
                    case Action.Type.none:
                    case Action.Type.pickupVehicle:
                    case Action.Type.deploy:
                    case Action.Type.follow:
                        break;
                    case Action.Type.moveTo:
                    case Action.Type.equip:
                    case Action.Type.transfer:
                    case Action.Type.getHealing:
                    case Action.Type.boardSpaceShuttle:
                        AnimatorSet(AnimType.stand);
                        break;
                    case Action.Type.liberate:
                    case Action.Type.construct: //unit arrived. stand up working
                    case Action.Type.work:
                    case Action.Type.collectRag:
                    case Action.Type.heal:
                    case Action.Type.gatherResource:
                    case Action.Type.gatherResourceFree:
                    case Action.Type.waterField:
                    case Action.Type.harvestField:
                    case Action.Type.fireCannon:
                    case Action.Type.foundBuilding:
                        AnimatorSet(AnimType.work);
                        break;
                    case Action.Type.fightMelee:
                        AnimatorSet(AnimType.melee);
                        break;
                    case Action.Type.fightGiant:
                        if ((action as ActionFightGiant).meleeOrRanged)
                        {
                            AnimatorSet(AnimType.melee);
                        }
                        else
                        {
                            Mats.Type weapon = unitObject.unit.ActiveRangedWeapon();
                            if (weapon == Mats.Type.bow)
                            {
                                AnimatorSet(AnimType.shootArrow);
                            }
                            if (weapon == Mats.Type.rifle)
                            {
                                AnimatorSet(AnimType.fireRifle);
                            }
                            if (weapon == Mats.Type.granadeLauncher)
                            {
                                AnimatorSet(AnimType.launchGranade);
                            }
                        }
                        break;
                    case Action.Type.fightRanged:
                        Mats.Type weaponFightRanged = unitObject.unit.ActiveRangedWeapon();
                        if (weaponFightRanged == Mats.Type.bow)
                        {
                            AnimatorSet(AnimType.shootArrow);
                        }
                        if (weaponFightRanged == Mats.Type.rifle)
                        {
                            AnimatorSet(AnimType.fireRifle);
                        }
                        if (weaponFightRanged == Mats.Type.granadeLauncher)
                        {
                            AnimatorSet(AnimType.launchGranade);
                        }
                        break;
                    case Action.Type.inHospital:
                        ActionInHospital actionInHospital = action as ActionInHospital;
                        if (actionInHospital.isWaiting)
                        {
                            AnimatorSet(AnimType.stand);
                        }
                        else
                        {
                            AnimatorSet(AnimType.lieInBed);
                        }
                        break;
                    case Action.Type.die:
                        AnimatorSet(AnimType.die);
                        break;
                    default:
                        Debug.Log("missing implementation " + action.type);
                        break;
                }
            }

            if (animator != null)
            {
                animator.speed = speedFromGameSpeed * speedFromActionState;
            }
        }

        /// <summary>
        /// Makes the next AnimatorSet call write animIndex even if the requested type is unchanged.
        /// </summary>
        public void SetUnknownAnimation()
        {
            lastAnim = AnimType.unknown;
        }

        /// <summary>
        /// While a lock is running, each request is dropped and the lock is reduced by the real
        /// frame time, not the simulated time. The lock therefore only counts down on frames where
        /// DoAnimations gets as far as a request.
        /// </summary>
        void AnimatorSet(AnimType animType)
        {
            if (dontChangeAnim > 0f)
            {
                dontChangeAnim -= Time.deltaTime;
                return;
            }

            if (lastAnim != animType)
            {
                int animIndex = 0;
                switch (animType)
                {
                    case AnimType.stand:
                        animIndex = 0;
                        break;
                    case AnimType.run:
                        animIndex = 1;
                        break;
                    case AnimType.runWithBox:
                        animIndex = 2;
                        break;
                    case AnimType.work:
                        animIndex = 3;
                        break;
                    // Melee and death pick one of two variants by unit ID parity: ID 7 gives melee
                    // 5, ID 8 gives 4. Melee also locks the animation for 3 seconds.
                    case AnimType.melee:
                        if (unitObject.unit.ID % 2 == 0)
                        {
                            animIndex = 4;
                        }
                        else
                        {
                            animIndex = 5;
                        }
                        dontChangeAnim = 3;
                        break;
                    case AnimType.die:
                        if (unitObject.unit.ID % 2 == 0)
                        {
                            animIndex = 6;
                        }
                        else
                        {
                            animIndex = 7;
                        }

                        break;
                    case AnimType.shootArrow:
                        dontChangeAnim = 1;
                        animIndex = 8;
                        break;
                    case AnimType.lieInBed:
                        animIndex = 9;
                        break;
                    case AnimType.fireRifle:
                        animIndex = 10;
                        dontChangeAnim = 1;
                        break;
                    case AnimType.launchGranade:
                        animIndex = 11;
                        dontChangeAnim = 1;
                        break;
                    default:
                        Debug.Log("not implemented");
                        break;
                }
                // The animator switches clips through the integer parameter animIndex.
                animator.SetInteger("animIndex", animIndex);
                lastAnim = animType;
            }
        }

        /// <summary>
        /// Plays a sound every frame while the action's playingSound flag is set: hammering for
        /// construction and cutting for resource gathering. Other action types play nothing.
        /// </summary>
        void PlaySounds(Action action)
        {
            if (!action.playingSound)
            {
                return;
            }

            if (action.type == Action.Type.construct)
            {
                Sound.instance.PlaySoundEffect(Sound.SoundType.hammerBuilding, transform.position);
            }
            else if (action.type == Action.Type.gatherResource)
            {//building can control sounds!?
                Sound.instance.PlaySoundEffect(Sound.SoundType.cuttingTree, transform.position);
            }
        }

        /// <summary>
        /// Returns where the unit should stand for its current action, with the variation offset
        /// added in most cases. Some branches turn the unit as a side effect. With no action, or no
        /// case that fits, it falls back to the unit's worldX and worldZ at height 0.
        /// </summary>
        public Vector3 WorldPos(Vector3 variation)
        {
            Action.Type currentActionType = unitObject.unit.CurrentActionType();

            if (currentActionType == Action.Type.none)
            {
                return new Vector3(unitObject.unit.worldX, 0f, unitObject.unit.worldZ);
            }

            if (currentActionType == Action.Type.moveTo || currentActionType == Action.Type.follow)
            {
                ActionMoveTo moveToAction = unitObject.unit.actions[0] as ActionMoveTo;
                if (moveToAction == null)
                {
                    return new Vector3(unitObject.unit.worldX, 0f, unitObject.unit.worldZ);
                }

                // A unit still on its comingFrom point after its first path step targets the
                // previous path point.
                if (moveToAction.comingFrom == unitObject.unit.point && moveToAction.pathIndex > 0)
                {
                    return Grid.PointToVec3(moveToAction.path[moveToAction.pathIndex - 1]) + variation;
                }

                // Units that hold back, attack-move or have no path stay on their current tile.
                if (moveToAction.dontRunInEnemy || moveToAction.attackMove || moveToAction.path == null)
                {
                    return Grid.PointToVec3(unitObject.unit.point) + variation;//animation should be?
                }
                // A path shorter than two points, or one not yet started, targets the exact
                // destination coordinates.
                if (moveToAction.path.Count < 2 || moveToAction.pathIndex < 1)
                {
                    return new Vector3(moveToAction.destinationX, 0f, moveToAction.destinationZ);
                }
                

                //look back if there is a gate
                Point from = moveToAction.path[moveToAction.pathIndex - 1];
                Vector3 fromVec = Grid.PointToVec3(from);
                Building fromBuilding = BuildingManager.instance.GetBuilding(from, false);
                if (fromBuilding != null)
                {
                    if (fromBuilding.GetBlueprint().functionBridge ||
                        fromBuilding.type == Building.Type.palisadeGate ||
                        fromBuilding.type == Building.Type.concreteGate)
                    {
                        return fromVec + Utils.halfVec;
                    }
                }

                // The target slides between two path points: progress 0 gives the next point, 1
                // gives the previous one. At progress 0.25 from x 0 to x 1, the target is x 0.75.
                Vector3 to = Grid.PointToVec3(moveToAction.path[moveToAction.pathIndex]);
                return to + (fromVec - to) * moveToAction.progress + variation;
            }

            // Ranged fighters, and melee fighters away from the mother ship's point, stand on
            // their own tile.
            if (currentActionType == Action.Type.fightRanged || (currentActionType == Action.Type.fightMelee && unitObject.unit.point != SimManager.instance.sim.simData.motherPoint))
            {
                return Grid.PointToVec3(unitObject.unit.point) + variation;
            }

            // On the building's own tile, the builder stands at the point's x and y, used as x and
            // z, plus the variation. From a nearby tile, where SquareDist is below 3, it stops 0.3
            // from the building toward itself, offset by halfVec.
            if (currentActionType == Action.Type.construct)
            {
                ActionConstruct a = unitObject.unit.actions[0] as ActionConstruct;
                //is building?
                if (a.buildingPoint == unitObject.unit.point)
                {
                    return new Vector3(a.buildingPoint.x + targetVariation.x, 0f, a.buildingPoint.y + targetVariation.z);
                }
                //stop next to house
                if (Point.SquareDist(a.buildingPoint, unitObject.unit.point) < 3)
                {
                    Vector3 houseVec = Grid.PointToVec3(a.buildingPoint);
                    Vector3 unitVec = Grid.PointToVec3(unitObject.unit.point);
                    return houseVec + (unitVec - houseVec).normalized * 0.3f + Utils.halfVec;
                }
            }

            if (currentActionType == Action.Type.liberate)
            {
                HouseObject house = Ground.instance.environs.GetHouse(unitObject.unit.point);
                if (house != null)
                {
                    return house.flagpole.transform.position;
                }
            }

            // A healer stands 0.1 from the patient, on the side toward the centre of its own tile,
            // at height 0.
            if (currentActionType == Action.Type.heal)
            {
                ActionHeal actionHeal = unitObject.unit.actions[0] as ActionHeal;
                if (actionHeal != null && actionHeal.actionUnit != null)
                {
                    UnitObject healee = UnitManager.instance.GetUnitObject(actionHeal.actionUnit);
                    if (healee != null)
                    {
                        Vector3 healeePos = Grid.PointToVec3(unitObject.unit.point) + Utils.halfVec;
                        Vector3 healPos = healee.transform.position + (healeePos - healee.transform.position).normalized * 0.1f;
                        healPos.y = 0f;
                        return healPos;
                    }
                }
            }

            // Giant fighters always face the giant. Melee fighters stand 0.5 from it in a
            // direction that comes from their variation.
            if (currentActionType == Action.Type.fightGiant)
            {
                ActionFightGiant actionFightGiant = unitObject.unit.actions[0] as ActionFightGiant;
                if (actionFightGiant != null)
                {
                    GiantObject giantObject = Ground.instance.enemySpawner.GetGiantObject(actionFightGiant.giantID);
                    if (giantObject != null)
                    {
                        OrientTo(giantObject.transform.position);
                        if (actionFightGiant.meleeOrRanged)
                        {
                            return giantObject.transform.position + (variation - Utils.halfVec).normalized * 0.5f;
                        }
                    }
                }
            }
            // Melee against the mother ship places units 1.5 from its point, spread by their
            // variation.
            if (SimManager.instance.sim.simData.motherPoint != null && currentActionType == Action.Type.fightMelee && unitObject.unit.point == SimManager.instance.sim.simData.motherPoint)
            {//fight motherShip
                Vector3 motherPos = Grid.PointToVec3(SimManager.instance.sim.simData.motherPoint);
                OrientTo(motherPos);
                return motherPos + (variation - Utils.halfVec).normalized * 1.5f;
            }

            // Queuing actions, equipping or transferring or waiting for hospital, line units up on
            // their tile.
            bool isQueuing = false;
            if (currentActionType == Action.Type.equip || currentActionType == Action.Type.transfer)
            {
                isQueuing = true;
            }
            if (currentActionType == Action.Type.inHospital && (unitObject.unit.actions[0] as ActionInHospital).isWaiting)
            {
                isQueuing = true;
            }

            if (isQueuing)
            {
                Unit[] unitsOnTile = UnitManager.instance.UnitsOnTile(unitObject.unit.point, false);
                int myIndexInQueue = -1;
                // The queue index counts from the end of the tile's unit array. With 4 units, the
                // one at array position 1 gets 3. Found indices run from 1 to the array length.
                for (int i = 0; i < unitsOnTile.Length; i++)
                {
                    if (unitObject.unit.ID == unitsOnTile[i].ID)
                    {
                        myIndexInQueue = unitsOnTile.Length - i;
                        break;
                    }
                }
                if (myIndexInQueue > -1)
                {
                    return QueuLinePos(myIndexInQueue);
                }
            }

            return new Vector3(unitObject.unit.worldX, 0f, unitObject.unit.worldZ);
        }

        /// <summary>
        /// Lays queue slots in rows of 15, spaced 0.07 apart along the direction of the first
        /// neighbouring point returned for this movement type. Each row is shifted 0.2 to the side,
        /// and odd rows run back, forming a snake. Index 3 is 0.21 along row 0. Index 17 is in row
        /// 1, at 0.91 along and 0.2 to the side.
        /// </summary>
        Vector3 QueuLinePos(int index)
        {
            Point direction = Grid.Around8PointFirst(unitObject.unit.point, unitObject.unit.GetBlueprint().movementType);
            if (direction == null)//should be standing on a point with no exit
            {
                return new Vector3(unitObject.unit.worldX, 0f, unitObject.unit.worldZ);
            }
            Vector3 unitVec = Grid.PointToVec3(unitObject.unit.point);
            //unit is always on tiles near center for persons, but the queu is parallel to targeted direction
            Vector3 lineDirection = (Grid.PointToVec3(direction) - unitVec).normalized;
            // Crossing with up gives the horizontal perpendicular used to offset rows.
            Vector3 lineSideDirection = Vector3.Cross(lineDirection, Vector3.up) * 0.2f;
            //put persons in the middle
            Vector3 middlePos = unitVec + Utils.halfVec + lineDirection * 0.5f;
            if (index / 15 % 2 == 0)//line number
            {
                middlePos = middlePos + lineDirection * 0.07f * (index % 15) + lineSideDirection * (index / 15);
            }
            else
            {
                middlePos = middlePos + lineDirection * 0.07f * 15 - lineDirection * 0.07f * (index % 15) + lineSideDirection * (index / 15);
            }
            return new Vector3(middlePos.x, 0f, middlePos.z);//y not needed because y comes from tile position
        }
    }
}
