/*
 * Turns the player's mouse and keyboard input into orders for the selected units, and answers tile
 * and area questions about units for the rest of the game. Each frame, once the sim is loaded,
 * Update handles group hotkeys and right-drag line or spray formations, then calls GroundInteract.
 * GroundInteract works out which context command applies to whatever is under the mouse; on a
 * click it carries that command out, otherwise it only sets the cursor and hint text. Several
 * commands can apply at once: they are counted into multiOptions, and the one whose count equals
 * multiOptionsSelected is active, with Tab cycling through them. Plain moves go through SendUnits,
 * which scatters units around the target and may give them one shared long path. The query helpers
 * scan only the Area that contains the given point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brinetor
{
    public class UnitManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference set in Awake. Other scripts and lambdas inside this class (for
        /// example the wounded filter in GroundInteract) reach the manager through it, so it must
        /// be set before any of them run.
        /// </summary>
        public static UnitManager instance;
        public SimManager simManager;
        public UnitSpawner unitSpawner;
        /// <summary>
        /// Indexed by (int)Unit.Type throughout, for example blueprints[(int)unit.type]. The array
        /// order must therefore match the Unit.Type enum exactly.
        /// </summary>
        public UnitBlueprint[] blueprints;
        public Sprite noWorkerIcon;
        public Sprite blockedWorkerIcon;
        public float[] unitMoveCatchUp;
        /// <summary>
        /// One entry per game speed. Acceleration() indexes it with (int)simManager.gameSpeed, so
        /// the array needs an entry for every speed value.
        /// </summary>
        public float[] acceleration;

        /// <summary>
        /// The biome lists below are the whole passability table for CanMoveOver. A biome counts as
        /// walkable, swimmable or flood-passable only if it appears in the matching list.
        /// </summary>
        [Header("Movement types")]
        public List<Biome.BiomeType> groundMovement;
        public List<Biome.BiomeType> waterMovement;
        public List<Biome.BiomeType> airMovement;
        public List<Biome.BiomeType> constructionFloodMovement;
        public List<Action.Type> hideBoxActivities;


        /// <summary>
        /// Returns the acceleration for the current game speed. A speed with no array entry throws
        /// an index error.
        /// </summary>
        public float Acceleration()
        {
            return acceleration[(int)simManager.gameSpeed];
        }

        /// <summary>
        /// Decides whether a unit of the given movement type may stand on the tile. A null point,
        /// or a tile with no biome, is never passable. Ground units need a listed biome or a bridge
        /// on the tile. Water units depend on the biome list alone. Air units pass any tile that
        /// has a biome. The construction flood needs a listed biome and a tile that is either free
        /// of buildings or holds a road or bridge.
        /// </summary>
        public bool CanMoveOver(UnitBlueprint.MovementType movementType, Point point)
        {
            if (point == null)
                return false;
            Biome biome = Grid.instance.GetBiome(point);
            if (biome == null)
                return false;

            switch (movementType)
            {
                case UnitBlueprint.MovementType.ground:
                    if (groundMovement.Contains(biome.type))
                        return true;
                    // A bridge makes an otherwise impassable biome (such as open water) walkable
                    // for ground units. The lookup runs only after the biome check has failed.
                    Building groundBuilding = BuildingManager.instance.GetBuilding(point, false);
                    if (groundBuilding != null && groundBuilding.GetBlueprint().functionBridge)
                        return true;
                    return false;

                case UnitBlueprint.MovementType.water:
                    return waterMovement.Contains(biome.type);

                case UnitBlueprint.MovementType.air:
                    return true;

                case UnitBlueprint.MovementType.constructionFlood:
                    if (!constructionFloodMovement.Contains(biome.type))
                        return false;
                    Building constructionBuilding = BuildingManager.instance.GetBuilding(point, false);
                    // Any building that is neither a road nor a bridge blocks the construction
                    // flood, even on a listed biome.
                    if (constructionBuilding != null && !constructionBuilding.GetBlueprint().functionRoad && !constructionBuilding.GetBlueprint().functionBridge)
                        return false;
                    return true;
            }
            print("todo");
            return false;
        }

        void Awake()
        {
            // Awake runs before any Start method, so other components can already use
            // UnitManager.instance during their own setup.
            instance = this;
        }

        void Update()
        {
            // Nothing here works until the simulation has finished loading, including the
            // formation cooldown countdown below.
            if (!simManager.SimIsLoaded())
                return;

            // The countdown uses real frame time. While it stays above zero, SendUnits ignores
            // every call, so for 0.75 s after GoToLineFormation no plain group move can overwrite
            // the formation orders.
            if (dontClusterLine > 0f)
            {
                dontClusterLine -= Time.deltaTime;
            }

            // Group hotkeys are handled before the selection check, so a saved group can be
            // recalled even when nothing is selected.
            GroupSelections();

            // suspendCommand is a static one-shot flag set from elsewhere. It skips command
            // handling for exactly one frame and then clears itself. Group hotkeys have already
            // run on that frame.
            if (suspendCommand)
            {
                suspendCommand = false;
                return;
            }

            // Commands need at least one selected unit, the ground or orbital view, and no open
            // menu window. Otherwise the frame stops here, before any cursor or hint is changed.
            if (Select.instance.selectedUnits.Count == 0)
                return;

            if (GameManager.instance.gameView != GameManager.GameView.ground && GameManager.instance.gameView != GameManager.GameView.orbital)
                return;

            if (UI.instance.AnyMenuWindowOpened())
                return;

            // On button press, three things are recorded: the screen position (for the
            // click-versus-drag test), the world point where a line formation starts, and a fresh
            // spray path seeded with the current 2D ground point.
            if (Settings.MouseCommandKeyDown())
            {
                screenDownVec = Input.mousePosition;
                rmbDown = Ground.instance.groundCam.GetMouseVector();

                sprayVecs.Clear();
                sprayVecs.Add(Ground.instance.groundCam.GetMouseVector2());
            }

            // Formation previews exist only in ground view with more than one unit selected, while
            // the command button is held.
            if (GameManager.instance.gameView == GameManager.GameView.ground && Select.instance.selectedUnits.Count > 1)
            {
                if (Settings.MouseCommandKeyPressed())
                {
                    // Alt (either side) switches the drag to a straight line formation. The
                    // preview appears only after the mouse has moved farther on screen than
                    // Utils.MinMouseDragPixels().
                    if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
                    {
                        if (Vector3.Distance(Input.mousePosition, screenDownVec) > Utils.MinMouseDragPixels())
                            GroundMarks.instance.ShowUnitsInLine(rmbDown, Ground.instance.groundCam.GetMouseVector());
                    }
                    else
                    {
                        // Without Alt, the drag is sampled as a spray path. A new sample is taken
                        // only once the mouse is at least minSprayDist from the last stored
                        // sample.
                        float dist = Vector2.Distance(Ground.instance.groundCam.GetMouseVector2(), sprayVecs[sprayVecs.Count - 1]);
                        if (dist >= minSprayDist)
                        {
                            Vector2 prev = sprayVecs[sprayVecs.Count - 1];
                            Vector2 curr = Ground.instance.groundCam.GetMouseVector2();

                            // An exact match adds the mouse point itself. Any larger distance is
                            // filled with evenly spaced points instead, so the path keeps a
                            // constant spacing.
                            if (dist == minSprayDist)
                                sprayVecs.Add(curr);
                            else
                            {
                                // Example: with minSprayDist 0.4 and a distance of 1.0, steps is
                                // 2. Points are added at 0.4 and 0.8 along the direction of
                                // travel. The remaining 0.2 is carried over, because the next
                                // frame measures from the last added point rather than from the
                                // mouse.
                                int steps = Mathf.FloorToInt(dist / minSprayDist);
                                Vector2 forward = curr - prev;
                                forward.Normalize();
                                forward *= minSprayDist;
                                for (int i = 0; i < steps; i++)
                                    sprayVecs.Add(sprayVecs[sprayVecs.Count - 1] + forward);
                            }
                            // The centre of the selection is passed as the side the units come
                            // from. SprayOfUnits uses it to decide which side of the path the
                            // extra ranks and the preview arrow go on.
                            Point center = Select.instance.CenterOfSelectedUnits();
                            GroundMarks.instance.ShowSprayVecs(SprayOfUnits(sprayVecs, new Vector2(center.x, center.y), out Vector2[] arrow), arrow);
                        }
                    }
                }
            }

            Point point = GameManager.instance.PointUnderMouse();

            // Runs every frame with clicked false so that the cursor and the hint text always
            // describe the command a click would give.
            GroundInteract(point, false);
            if (Settings.MouseCommandKeyUp())
            {
                // A release within the drag threshold counts as a click: the selected context
                // command is carried out. screenDownVec is reset so the stored press position is
                // not reused.
                if (Vector3.Distance(Input.mousePosition, screenDownVec) < Utils.MinMouseDragPixels())
                {
                    screenDownVec = Vector3.zero;
                    GroundInteract(point, true);
                }
                else
                {
                    // A real drag with several units in ground view becomes a formation order.
                    // With Alt held it is a straight line from the press point; otherwise it is
                    // the sampled spray path.
                    if (GameManager.instance.gameView == GameManager.GameView.ground && Select.instance.selectedUnits.Count > 1)
                    {
                        if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
                        {
                            GroundMarks.instance.Clear();
                            Vector2[][] line = LineOfUnits(rmbDown, Ground.instance.groundCam.GetMouseVector());
                            GoToLineFormation(line);
                            Sound.instance.PlayUnitConfirmation();
                        }
                        else
                        {
                            GroundMarks.instance.Clear();
                            Point center = Select.instance.CenterOfSelectedUnits();
                            // SprayOfUnits returns null when fewer than two points were sampled. A
                            // drag that never covered minSprayDist on the ground therefore issues
                            // no order and plays no sound.
                            Vector2[][] s = SprayOfUnits(sprayVecs, new Vector2(center.x, center.y), out Vector2[] arrow);
                            if (s != null)
                            {
                                GoToLineFormation(s);
                                Sound.instance.PlayUnitConfirmation();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the selected units to the formation slots in line: index 0 is melee, 1 is ranged
        /// and 2 is vehicles. Each slot takes the nearest unit of its class that can stand on the
        /// slot's tile. Leftover units then share the tiles already taken. Afterwards the group
        /// speed may be capped, and the orders are marked as attack moves if enemies are near any
        /// target.
        /// </summary>
        void GoToLineFormation(Vector2[][] line)
        {
            // Starts the cooldown that makes SendUnits ignore calls for the next 0.75 s, so the
            // individual slot orders are not replaced straight away.
            dontClusterLine = 0.75f;
            List<Unit>[] selLine = new List<Unit>[3];

            Vector3 mouseVector = Ground.instance.groundCam.GetMouseVector();

            
            // Works on a copy of the selection, so other code changing the selection cannot
            // disturb the loops below.
            List<Unit> selected = new List<Unit>(Select.instance.selectedUnits);

            // Units that match none of the three filters receive no order. The sort only matters
            // for ties: slots take the strictly nearest unit, so among equally distant units the
            // earlier one in this order (lower damage, or lower type) wins.
            selLine[0] = selected.FindAll(x => x.Filter(Unit.UnitFilter.melee, false)).OrderBy(x => x.MeleeDamage()).ToList();
            selLine[1] = selected.FindAll(x => x.Filter(Unit.UnitFilter.ranged, false)).OrderBy(x => x.RangedDamage(true)).ToList();
            selLine[2] = selected.FindAll(x => x.Filter(Unit.UnitFilter.vehicle, false)).OrderBy(x => x.type).ToList();

            bool attackMove = false;

            for (int i = 0; i < 3; i++)
            {
                List<Point> starts = new List<Point>();
                // Each slot position is processed in order. Every slot uses up at most one unit.
                for (int j = 0; j < line[i].Length; j++)
                {
                    // Sentinel distance. A unit 100000 or more world units from the slot can never
                    // be chosen.
                    float minDist = 100000f;
                    Unit minDistUnit = null;
                    // The slot's tile is found by flooring its world position. Passability is
                    // checked on that tile, not on the exact point.
                    Point point = new Point(Mathf.FloorToInt(line[i][j].x), Mathf.FloorToInt(line[i][j].y));
                    for (int k = 0; k < selLine[i].Count; k++)
                    {
                        // Only units that can move over the slot's tile compete for it. A water
                        // slot, for example, is never given to a ground unit.
                        if (CanMoveOver(selLine[i][k].GetBlueprint().movementType, point))
                        {
                            float dist = Vector2.Distance(line[i][j], new Vector2(selLine[i][k].worldX, selLine[i][k].worldZ));
                            if (dist < minDist)
                            {
                                minDistUnit = selLine[i][k];
                                minDist = dist;
                            }
                        }
                    }

                    // A slot that no remaining unit can reach is skipped and does not enter
                    // starts. Its would-be unit stays in the pool for the leftover pass.
                    if (minDistUnit != null)
                    {
                        // Clears any recorded heal-return origin before the manual move, the same
                        // step every move order in this class takes.
                        RemoveHealReturn(minDistUnit);

                        minDistUnit.MoveTo(line[i][j].x, line[i][j].y, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), minDistUnit.stance == Unit.Stance.defensive);
                        // Once one target tile has enemies around it, the flag stays set and
                        // EnemyPresentAround is not called again.
                        if (!attackMove && simManager.sim.horde.EnemyPresentAround(point))
                            attackMove = true;
                        // Removing the chosen unit makes sure no unit gets two slots.
                        selLine[i].Remove(minDistUnit);
                        starts.Add(point);
                    }
                }


                // Leftover units, when there are more units than reachable slots, are sent
                // round-robin to the filled slot tiles with a 0.5 radius. Example: 5 units and 3
                // filled slots put 3 on their slots and send the other 2 to starts[0] and
                // starts[1]. If no slot was filled, leftovers get no order.
                if (starts.Count > 0)
                {
                    int k = 0;
                    for (int j = 0; j < selLine[i].Count; j++)
                    {
                        RemoveHealReturn(selLine[i][j]);

                        selLine[i][j].MoveTo(starts[k], ActionMoveTo.MovePriority.high, 0.5f, null, !Settings.ShiftPressed(), selLine[i][j].stance == Unit.Stance.defensive);
                        if (!attackMove && simManager.sim.horde.EnemyPresentAround(starts[k]))
                            attackMove = true;

                        k++;
                        if (k >= starts.Count)
                            k = 0;
                    }
                }
            }

            // Optional group speed cap. It is the lowest Speed() among non-water selected units,
            // starting from 100. Water units neither lower the cap nor receive it.
            if (Settings.instance.gameSettings.limitGroupSpeed)
            {
                float limitSpeed = 100f;
                foreach (Unit u in selected)
                {
                    if (u.GetBlueprint().movementType != UnitBlueprint.MovementType.water && limitSpeed > u.Speed())
                        limitSpeed = u.Speed();
                }

                foreach (Unit u in selected)
                {
                    // The cap is written onto whichever move is currently active for each unit,
                    // which is the move just ordered unless Shift queued it behind other actions.
                    if (u.GetBlueprint().movementType != UnitBlueprint.MovementType.water && u.CurrentActionType() == Action.Type.moveTo)
                        (u.CurrentAction() as ActionMoveTo).limitSpeed = limitSpeed;
                }
            }
            
            // Attack mode is applied to the whole selection, not only to the units that were sent
            // near the enemy.
            if (attackMove)
            {
                foreach (Unit u in selected)
                {
                    if (u.CurrentActionType() == Action.Type.moveTo)
                        (u.CurrentAction() as ActionMoveTo).attackMove = true;
                }
            }
        }

        /// <summary>
        /// Zeroes originX on the first getHealing action in the unit's list and stops there.
        /// ActionGetHealing is created with the unit's world position as origin (see the heal
        /// command in GroundInteract), and every manual move order calls this method first.
        /// </summary>
        void RemoveHealReturn(Unit unit)
        {
            foreach (Action action in unit.actions)
            {
                if (action.type == Action.Type.getHealing)
                {
                    (action as ActionGetHealing).originX = 0f;
                    return;
                }
            }
        }

        /// <summary>
        /// Works out the context command for the tile and objects under the mouse. Each command
        /// whose conditions hold adds one to multiOptions. Only the command whose number equals
        /// multiOptionsSelected sets the hint and cursor, and on a click it acts and returns. The
        /// order of the checks fixes the numbering. A click that matches no active command falls
        /// through to a plain move at the end.
        /// </summary>
        void GroundInteract(Point point, bool clicked)
        {
            // With no tile under the mouse the method returns before multiOptions is reset, so the
            // previous count and the Tab selection are kept.
            if (point == null)
                return;

            Biome biome = Grid.instance.GetBiome(point);

            // The list is copied because several commands call RemoveUnitFromSelection while
            // iterating.
            List<Unit> selected = new List<Unit>(Select.instance.selectedUnits);

            // Clicks are ignored while the first selected unit is seated crew. Hover feedback is
            // still computed.
            if (clicked && selected.Count > 0 && selected[0].IsSeatedCrew())
                return;

            // Both are reset on every call. multiOption collects the hint text, and an empty
            // string means no hint is shown at the end.
            multiOptions = 0;
            string multiOption = "";

            EnemyObject giantOb = Select.instance.EnemyUnderMouse();
            // A living giant under the mouse offers a fight command to every melee or ranged
            // fighter in the selection. The command sets only the cursor, with no hint text.
            if (giantOb != null && giantOb.isGiant && (giantOb as GiantObject).giant.Health() > 0f)
            {
                List<Unit> fighters = selected.FindAll(x => x.MeleeOrRangedFighter(true));

                if (fighters.Count > 0)
                {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected)
                    {
                        GameCursor.instance.ForceCursor(GameCursor.CursorType.melee);
                        if (clicked)
                        {
                            for (int i = 0; i < fighters.Count; i++)
                            {
                                // Each fighter's queue is replaced by a follow action and then a
                                // fight action, both aimed at the giant's ID.
                                fighters[i].ClearActions();
                                fighters[i].actions.Add(new ActionFollow(fighters[i], (giantOb as GiantObject).giant.ID));
                                fighters[i].actions.Add(new ActionFightGiant(fighters[i], (giantOb as GiantObject).giant.ID));
                            }
                            Sound.instance.PlayUnitConfirmation(fighters);
                            return;
                        }
                    }
                }
            }

            Unit hoverUnit = Select.instance.UnitUnderMouse();
            if (hoverUnit != null)
            {
                UnitBlueprint hoverBlueprint = hoverUnit.GetBlueprint();

                if (hoverBlueprint.isVehicle)
                {
                    // A vehicle can heal only if it has bandage healing left or stored bandages,
                    // and only while it is idle (no current action).
                    if (hoverUnit.bandageHeal > 0f || hoverUnit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0)
                    {
                        if (hoverUnit.CurrentActionType() == Action.Type.none)
                        {
                            // A unit counts as wounded when it is a person more than 5 hit points
                            // below its blueprint maximum that can move onto the vehicle's tile.
                            // Example: with 100 hit points, health 96 is left out and 94 is
                            // included.
                            List<Unit> wunded = selected.FindAll(x => x.Health() < x.GetBlueprint().hitpoints - 5f).FindAll(x => instance.CanMoveOver(x.GetBlueprint().movementType, hoverUnit.point)).FindAll(x => x.GetBlueprint().isPerson);
                            if (wunded.Count > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    multiOption = Localize.Translate("Heal at {0}", hoverBlueprint.TranslatedNameSingular());
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                                    if (clicked)
                                    {
                                        for (int i = 0; i < wunded.Count; i++)
                                        {
                                            wunded[i].ClearActions();
                                            // The unit's current world position is stored as the
                                            // heal origin. This is the originX that
                                            // RemoveHealReturn later clears.
                                            wunded[i].actions.Add(new ActionGetHealing(wunded[i], hoverUnit, wunded[i].worldX, wunded[i].worldZ));
                                        }
                                        Sound.instance.PlayUnitConfirmation(wunded);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }


                // Ground vehicles with free crew slots can be driven or boarded by selected units
                // of the driver or passenger types listed in the blueprint.
                if (hoverBlueprint.movementType == UnitBlueprint.MovementType.ground)
                {
                    int freeSeats = hoverUnit.FreeCrewSlots();
                    if (freeSeats > 0)
                    {
                        // The second OrderBy is stable and replaces the first as the main key.
                        // Drivers are therefore ranked by jobApplicationWeight, and ties are
                        // broken by distance to the vehicle.
                        List<Unit> drivers = selected.FindAll(x => hoverUnit.GetBlueprint().driverTypes.Contains(x.type)).FindAll(x => x.CanBoardVehicle(hoverUnit)).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();

                        List<Unit> passangers = selected.FindAll(x => hoverUnit.GetBlueprint().passangerTypes.Contains(x.type)).FindAll(x => x.CanBoardVehicle(hoverUnit)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();

                        // The option appears if the vehicle lacks a driver and a driver is
                        // available, or if any passenger is available. The label reads Drive when
                        // exactly one seat is free, and Board otherwise.
                        if ((!hoverUnit.HasDriver() && drivers.Count > 0) || passangers.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                if (freeSeats == 1)
                                    multiOption = Localize.Translate("Drive {0}", hoverBlueprint.TranslatedNameSingular());
                                else
                                    multiOption = Localize.Translate("Board {0}", hoverBlueprint.TranslatedNameSingular());
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                if (clicked)
                                {
                                    if (drivers.Count > 0)
                                        Sound.instance.PlayUnitConfirmation(drivers);
                                    else if (passangers.Count > 0)
                                        Sound.instance.PlayUnitConfirmation(passangers);

                                    // Only the best driver is sent, and it leaves the selection.
                                    // Passengers board only when no driver is needed.
                                    if (!hoverUnit.HasDriver() && drivers.Count > 0)
                                    {
                                        drivers[0].MoveTo(hoverUnit.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), drivers[0].stance == Unit.Stance.defensive);
                                        drivers[0].BoardVehicle(hoverUnit);
                                        Select.instance.RemoveUnitFromSelection(drivers[0]);
                                    }
                                    else
                                    {
                                        // Passengers fill the hovered vehicle and other same-type
                                        // vehicles whose squared distance is within 15. These are
                                        // found only in the Area that holds the hovered vehicle.
                                        Unit[] allVehicles = new List<Unit>(UnitsCloseToTile(hoverUnit.point, 15, false, hoverUnit.type)).ToArray();

                                        for (int i = 0; i < allVehicles.Length; i++)
                                        {
                                            // Each pass removes the first passenger, whether it
                                            // boards or is dropped for failing CanBoardVehicle, so
                                            // the loop always ends. A dropped passenger is not
                                            // offered to the later vehicles.
                                            while (allVehicles[i].FreeCrewSlots() > 0 && passangers.Count > 0)
                                            {
                                                if (!passangers[0].CanBoardVehicle(allVehicles[i]))
                                                    passangers.RemoveAt(0);
                                                else
                                                {
                                                    passangers[0].MoveTo(allVehicles[i].point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), passangers[0].stance == Unit.Stance.defensive);
                                                    passangers[0].BoardVehicle(allVehicles[i]);
                                                    Select.instance.RemoveUnitFromSelection(passangers[0]);
                                                    passangers.RemoveAt(0);
                                                }
                                            }
                                        }
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }

                // Boats are boarded from the shore. The boat moves to a shore tile, and the
                // passengers walk to the water tile beside it and then drive.
                if (hoverBlueprint.movementType == UnitBlueprint.MovementType.water && hoverUnit.FreeCrewSlots() > 0)
                {
                    // Passengers are ranked by gimmeSpace, largest first, with distance as the
                    // tie-breaker. Nukes are left out.
                    List<Unit> passengers = selected.FindAll(x => hoverBlueprint.passangerTypes.Contains(x.type)).FindAll(x => x.CanBoardVehicle(hoverUnit)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).OrderByDescending(x => x.GetBlueprint().gimmeSpace).ToList();

                    if (passengers.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            Unit[] allVehicles = new List<Unit>(UnitsCloseToTile(hoverUnit.point, 15, false, hoverUnit.type)).ToArray();

                            multiOption = Localize.Translate("Board {0}", hoverBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                            if (clicked)
                            {
                                Sound.instance.PlayUnitConfirmation(passengers);
                                // Each pass drops the first vehicle with Skip(1), so the loop ends
                                // after at most one pass per vehicle. The counter adds a hard cap
                                // of 1000 passes.
                                int safety = 0;
                                while (allVehicles.Length > 0 && passengers.Count > 0)
                                {
                                    safety++;
                                    if (safety > 1000)
                                        break;

                                    // FindShore supplies a land tile for the boat and the adjacent
                                    // water tile for the passengers. If it fails, that boat is
                                    // skipped and its passengers stay in the list for the next
                                    // boat.
                                    if (Utils.FindShore(allVehicles[0].point, passengers[0].point, out Point shore, out Point inWater))
                                    {
                                        // The boat's order always passes true here, whatever the
                                        // Shift state.
                                        allVehicles[0].MoveTo(shore, ActionMoveTo.MovePriority.high, null, true, allVehicles[0].stance == Unit.Stance.defensive);
                                        while (allVehicles[0].FreeCrewSlots() > 0 && passengers.Count() > 0)
                                        {
                                            if (!passengers[0].CanBoardVehicle(allVehicles[0]))
                                                passengers.RemoveAt(0);
                                            else
                                            {
                                                // Holding Shift keeps a passenger's existing actions
                                                // and adds boarding after them.
                                                if (!Settings.ShiftPressed())
                                                    passengers[0].ClearActions();

                                                // The drive action is created first so the inserted
                                                // move can name it as its follow-up. The same object
                                                // is then appended to the queue.
                                                ActionDrive actionDrive = new ActionDrive(passengers[0], allVehicles[0]);
                                                passengers[0].InsertMoveTo(inWater, ActionMoveTo.MovePriority.high, actionDrive, passengers[0].stance == Unit.Stance.defensive);
                                                passengers[0].BoardVehicle(allVehicles[0]);
                                                passengers[0].actions.Add(actionDrive);
                                                Select.instance.RemoveUnitFromSelection(passengers[0]);
                                                passengers.RemoveAt(0);
                                            }
                                        }
                                    }

                                    allVehicles = allVehicles.Skip(1).ToArray();
                                }
                                return;
                            }
                        }
                    }
                }

                // Air vehicles follow the ground boarding rules, except that pilots are ranked by
                // the position of their type in driverTypes (first listed wins), with distance
                // breaking ties.
                if (hoverBlueprint.movementType == UnitBlueprint.MovementType.air)
                {
                    int freeSeats = hoverUnit.FreeCrewSlots();
                    if (freeSeats > 0)
                    {
                        List<Unit> pilots = selected.FindAll(x => hoverUnit.GetBlueprint().driverTypes.Contains(x.type)).FindAll(x => x.CanBoardVehicle(hoverUnit)).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).OrderBy(x => hoverUnit.GetBlueprint().driverTypes.IndexOf(x.type)).ToList();

                        // As with boats, air passengers are ranked by gimmeSpace, largest first,
                        // and then by distance.
                        List<Unit> passangers = selected.FindAll(x => hoverUnit.GetBlueprint().passangerTypes.Contains(x.type)).FindAll(x => x.CanBoardVehicle(hoverUnit)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).OrderByDescending(x => x.GetBlueprint().gimmeSpace).ToList();

                        if ((!hoverUnit.HasDriver() && pilots.Count > 0) || passangers.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                if (freeSeats == 1)
                                    multiOption = Localize.Translate("Pilot {0}", hoverBlueprint.TranslatedNameSingular());
                                else
                                    multiOption = Localize.Translate("Board {0}", hoverBlueprint.TranslatedNameSingular());
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                if (clicked)
                                {
                                    if (pilots.Count > 0)
                                        Sound.instance.PlayUnitConfirmation(pilots);
                                    else if (passangers.Count > 0)
                                        Sound.instance.PlayUnitConfirmation(passangers);

                                    if (!hoverUnit.HasDriver() && pilots.Count > 0)
                                    {
                                        pilots[0].MoveTo(hoverUnit.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), pilots[0].stance == Unit.Stance.defensive);
                                        pilots[0].BoardVehicle(hoverUnit);
                                        Select.instance.RemoveUnitFromSelection(pilots[0]);
                                    }
                                    else
                                    {
                                        Unit[] allVehicles = new List<Unit>(UnitsCloseToTile(hoverUnit.point, 15, false, hoverUnit.type)).ToArray();

                                        for (int i = 0; i < allVehicles.Length; i++)
                                        {
                                            while (allVehicles[i].FreeCrewSlots() > 0 && passangers.Count > 0)
                                            {
                                                if (!passangers[0].CanBoardVehicle(allVehicles[i]))
                                                    passangers.RemoveAt(0);
                                                else
                                                {
                                                    passangers[0].MoveTo(allVehicles[i].point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), passangers[0].stance == Unit.Stance.defensive);
                                                    passangers[0].BoardVehicle(allVehicles[i]);
                                                    Select.instance.RemoveUnitFromSelection(passangers[0]);
                                                    passangers.RemoveAt(0);
                                                }
                                            }
                                        }
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }

                // A selected vehicle can pick up the hovered unit if the unit has no workplace and
                // the vehicle has a driver, a free seat, accepts the hovered type as passenger and
                // does not move on water. Candidates are sorted nearest first.
                if (hoverUnit.GetWorkplace() == null)
                {
                    List<Unit> trucks = selected.FindAll(x => x.GetBlueprint().isVehicle).FindAll(x => x.HasDriver()).FindAll(x => x.FreeCrewSlots() > 0).FindAll(x => x.GetBlueprint().passangerTypes.Contains(hoverUnit.type)).FindAll(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water).OrderBy(x => Point.SquareDist(hoverUnit.point, x.point)).ToList();
                    if (trucks.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            // The first truck that the hovered unit can board sets the hint, and
                            // on a click it is the only truck sent. Later trucks only repeat the
                            // same hint.
                            for (int i = 0; i < trucks.Count; i++)
                            {
                                if (hoverUnit.CanBoardVehicle(trucks[i]))
                                {

                                    multiOption = Localize.Translate("Pick up {0}", hoverBlueprint.TranslatedNameSingular());
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                    if (clicked)
                                    {
                                        trucks[i].MoveTo(hoverUnit.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), trucks[i].stance == Unit.Stance.defensive);
                                        // The hovered unit's own queue is replaced by a drive
                                        // action toward the truck, while the truck moves to the
                                        // unit's tile.
                                        hoverUnit.ClearActions();
                                        hoverUnit.actions.Add(new ActionDrive(hoverUnit, trucks[i]));
                                        Sound.instance.PlayUnitConfirmation(new List<Unit>() { trucks[i] });
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Offered on a city tile that is less than 100 liberated, once the liberateHouse tech
            // is unlocked. Every non-water, non-nuke unit in the selection joins.
            if (biome != null && biome.type == Biome.BiomeType.city && BuildingManager.instance.Liberation(point) < 100f && Tech.TechUnlocked(Tech.TechType.liberateHouse))
            {
                List<Unit> liberators = selected.Where(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water).Where(x => x.type != Unit.Type.nuke).ToList();
                if (liberators.Count > 0)
                {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected)
                    {
                        // With enemies on the tile the option still counts and can be clicked, but
                        // it shows no hint text.
                        if (!simManager.sim.horde.EnemyPresent(point))
                            multiOption = Localize.Translate("Repair house");
                        if (clicked)
                        {
                            foreach (Unit liberator in liberators)
                            {
                                if (!Settings.ShiftPressed())
                                    liberator.ClearActions();
                                ActionLiberate actionLiberate = new ActionLiberate(liberator, point);
                                // Each liberator gets a move whose follow-up is the liberate
                                // action, then the liberate action itself. Shift keeps earlier
                                // actions queued in front.
                                liberator.actions.Add(new ActionMoveTo(liberator, point, ActionMoveTo.MovePriority.high, actionLiberate, false, true));
                                liberator.actions.Add(actionLiberate);
                            }
                            Sound.instance.PlayUnitConfirmation();
                            return;
                        }
                    }
                }
            }

            Building building = BuildingManager.instance.GetBuilding(point, false);
            if (building != null)
            {
                BuildingBlueprint buildingBlueprint = building.GetBlueprint();

                // An enemy on the building's tile makes a plain move the building's first option.
                // No hint or cursor is set for it. In ground view the exact mouse point is used;
                // otherwise the tile with a random offset.
                if (simManager.sim.horde.EnemyPresent(point))
                {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected)
                    {
                        if (clicked)
                        {
                            if (GameManager.instance.gameView == GameManager.GameView.ground)
                                SendSelectedUnitsTo(Ground.instance.groundCam.GetMouseVector().x, Ground.instance.groundCam.GetMouseVector().z);
                            else
                                SendSelectedUnitsTo(point);
                            Sound.instance.PlayUnitConfirmation();
                            return;
                        }
                    }
                }
                // Job assignment needs a free job and at least one selected unit that does not
                // already work there.
                if (building.HasFreeJob() && selected.Except(building.workers).Count() > 0)
                {
                    building.CheckWorkers();

                    List<Unit> concreteWorkers;
                    // Walls without cannons take persons with ranged damage, nearest first.
                    // Storage buildings take anyone AcceptsWorker allows. Everything else takes
                    // persons. In the last two cases units are ranked by jobApplicationWeight,
                    // with distance breaking ties.
                    if (buildingBlueprint.functionWall && !buildingBlueprint.functionCannon)
                        concreteWorkers = selected.Where(x => x.GetBlueprint().isPerson).Where(x => x.RangedDamage(true) > 0f).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                    else if (buildingBlueprint.functionStorage)
                        concreteWorkers = selected.Where(x => building.AcceptsWorker(x)).OrderBy(x => Point.SquareDist(building.point, x.point)).OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();
                    else
                        concreteWorkers = selected.Where(x => x.GetBlueprint().isPerson).OrderBy(x => Point.SquareDist(building.point, x.point)).OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();

                    if (concreteWorkers.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            if (buildingBlueprint.functionWall)
                                multiOption = Localize.Translate("Post in {0}", buildingBlueprint.TranslatedNameSingular());
                            else
                                multiOption = Localize.Translate("Assign job in {0}", buildingBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                            if (clicked)
                            {
                                Sound.instance.PlayUnitConfirmation(concreteWorkers);
                                for (int i = 0; i < concreteWorkers.Count; i++)
                                {
                                    // Assignment stops taking effect once HasFreeJob turns false.
                                    // Later candidates are skipped and keep their current orders.
                                    if (building.HasFreeJob())
                                    {
                                        Unit worker = concreteWorkers[i];
                                        // At a depot, a non-vehicle worker boards the closest free
                                        // cart found within 100. The cart receives the workplace,
                                        // and the worker leaves the selection without a workplace
                                        // of its own.
                                        if (buildingBlueprint.functionDepot && !worker.GetBlueprint().isVehicle)
                                        {
                                            Unit cart = simManager.sim.areas.FindClosestFreeVehicle(building.point, 100, Unit.Type.cart);
                                            if (cart != null)
                                            {
                                                worker.BoardVehicle(cart);

                                                cart.SetWorkplace(building);
                                                Select.instance.RemoveUnitFromSelection(worker);
                                                continue;
                                            }
                                        }

                                        // A regular worker's queue is rebuilt. Factories add a
                                        // work action. Resource collectors add either work
                                        // (infinite resources) or gathering. Then a move to the
                                        // building tile is inserted in front.
                                        worker.ClearActions();
                                        worker.SetWorkplace(building);
                                        if (buildingBlueprint.functionFactory)
                                            worker.actions.Add(new ActionWork(worker, building));
                                        if (buildingBlueprint.functionResourceCollector)
                                        {
                                            if (buildingBlueprint.infiniteResources)
                                                worker.actions.Add(new ActionWork(worker, building));
                                            else
                                                worker.actions.Add(new ActionGatherResource(worker, building));
                                        }
                                        worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                        // When only one worker was sent, it stays selected.
                                        if (concreteWorkers.Count > 1)
                                            Select.instance.RemoveUnitFromSelection(worker);
                                    }
                                }
                                return;
                            }
                        }
                    }
                }

                // An open fitting station offers up to two options: equipping units without a
                // ranged weapon, and retraining units that carry one. Both are counted separately,
                // so both can show up in the Tab cycle.
                if (buildingBlueprint.type == Building.Type.fittingStation)
                {
                    if (building.status == Building.Status.open)
                    {
                        StorageBuilding fittingStation = building as StorageBuilding;

                        bool fittingMore = false;
                        List<Unit> allConcreteWorkers = new List<Unit>();
                        // Per-material totals for the hint. Each eligible unit adds 1 for every
                        // material it could take. Example: three units that could each take a
                        // woodenBat make the total 3, and the hint lists 3 with the plural name.
                        int[] fittingMats = new int[MatManager.NumOfMatTypes()];
                        for (int i = selected.Count - 1; i >= 0; i--)
                        {
                            Unit unit = selected[i];
                            if (CanEquipFrom(unit, fittingStation, out int[] amounts) && unit.RangedWeapon() == Mats.Type.none)
                            {
                                for (int j = 0; j < amounts.Length; j++)
                                    fittingMats[j] += amounts[j];

                                fittingMore = true;
                            }
                        }

                        if (fittingMore)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                string option = "";
                                // The training line is shown only if one of the melee weapon
                                // materials is among the items that would be handed out.
                                if (fittingMats[(int)Mats.Type.woodenBat] > 0 || fittingMats[(int)Mats.Type.warhammer] > 0 || fittingMats[(int)Mats.Type.shockBaton] > 0)
                                    option += Localize.Translate("Train in melee combat in {0}", buildingBlueprint.TranslatedNameSingular()) + "\n";
                                option += Localize.Translate("Get equipment:");

                                for (int j = 0; j < fittingMats.Length; j++)
                                {
                                    if (fittingMats[j] == 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNameSingular();
                                    else if (fittingMats[j] > 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNamePlural();
                                }

                                multiOption = option;
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    for (int i = selected.Count - 1; i >= 0; i--)
                                    {
                                        Unit unit = selected[i];
                                        if (CanEquipFrom(unit, fittingStation, out int[] amounts) && unit.RangedWeapon() == Mats.Type.none)
                                        {
                                            fittingMore = true;
                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, fittingStation));
                                            // The queue was just cleared, so actions[0] is the
                                            // equip action. The move inserted before it uses a
                                            // 0.45 radius around the station tile.
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0], unit.stance == Unit.Stance.defensive);
                                            allConcreteWorkers.Add(unit);
                                        }
                                    }
                                    Sound.instance.PlayUnitConfirmation(allConcreteWorkers);
                                    return;
                                }
                            }
                        }

                        //ranged
                        bool fittingMoreRanged = false;
                        // The second option needs fresh totals, so the list and counts are rebuilt
                        // for units that already have a ranged weapon.
                        allConcreteWorkers.Clear();
                        fittingMats = new int[MatManager.NumOfMatTypes()];
                        for (int i = selected.Count - 1; i >= 0; i--)
                        {
                            Unit unit = selected[i];
                            if (CanEquipFrom(unit, fittingStation, out int[] amounts) && unit.RangedWeapon() != Mats.Type.none)
                            {
                                for (int j = 0; j < amounts.Length; j++)
                                    fittingMats[j] += amounts[j];

                                fittingMoreRanged = true;
                            }
                        }

                        if (fittingMoreRanged)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                string option = "";
                                if (fittingMats[(int)Mats.Type.woodenBat] > 0 || fittingMats[(int)Mats.Type.warhammer] > 0 || fittingMats[(int)Mats.Type.shockBaton] > 0)
                                    option += Localize.Translate("Retrain in melee combat in {0}", buildingBlueprint.TranslatedNameSingular()) + "\n";
                                option += Localize.Translate("Get equipment:");

                                for (int j = 0; j < fittingMats.Length; j++)
                                {
                                    if (fittingMats[j] == 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNameSingular();
                                    else if (fittingMats[j] > 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNamePlural();
                                }

                                multiOption = option;
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    for (int i = selected.Count - 1; i >= 0; i--)
                                    {
                                        Unit unit = selected[i];
                                        if (CanEquipFrom(unit, fittingStation, out int[] amounts) && unit.RangedWeapon() != Mats.Type.none)
                                        {
                                            for (int j = 0; j < amounts.Length; j++)
                                                fittingMats[j] += amounts[j];

                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, fittingStation));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0], unit.stance == Unit.Stance.defensive);
                                            allConcreteWorkers.Add(unit);
                                        }
                                    }
                                    Sound.instance.PlayUnitConfirmation(allConcreteWorkers);
                                    return;
                                }
                            }
                        }
                    }
                }

                // A firing range mirrors the fitting station with the weapon roles swapped. Units
                // without a melee weapon train in ranged combat, and units with one retrain.
                if (buildingBlueprint.type == Building.Type.firingRange)
                {
                    if (building.status == Building.Status.open)
                    {
                        StorageBuilding firingRange = building as StorageBuilding;

                        bool fittingMore = false;
                        List<Unit> allConcreteWorkers = new List<Unit>();
                        int[] fittingMats = new int[MatManager.NumOfMatTypes()];
                        for (int i = selected.Count - 1; i >= 0; i--)
                        {
                            Unit unit = selected[i];
                            if (CanEquipFrom(unit, firingRange, out int[] amounts) && unit.MeleeWeapon() == Mats.Type.none)
                            {
                                for (int j = 0; j < amounts.Length; j++)
                                    fittingMats[j] += amounts[j];

                                fittingMore = true;
                            }
                        }

                        if (fittingMore)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                string option = "";
                                // The training line appears only if a bow, rifle or grenade
                                // launcher would be handed out.
                                if (fittingMats[(int)Mats.Type.bow] > 0 || fittingMats[(int)Mats.Type.rifle] > 0 || fittingMats[(int)Mats.Type.granadeLauncher] > 0)
                                    option += Localize.Translate("Train in ranged combat in {0}", buildingBlueprint.TranslatedNameSingular()) + "\n";
                                option += Localize.Translate("Get equipment:");

                                for (int j = 0; j < fittingMats.Length; j++)
                                {
                                    if (fittingMats[j] == 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNameSingular();
                                    else if (fittingMats[j] > 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNamePlural();
                                }

                                multiOption = option;
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    for (int i = selected.Count - 1; i >= 0; i--)
                                    {
                                        Unit unit = selected[i];
                                        if (CanEquipFrom(unit, firingRange, out int[] amounts) && unit.MeleeWeapon() == Mats.Type.none)
                                        {
                                            for (int j = 0; j < amounts.Length; j++)
                                                fittingMats[j] += amounts[j];

                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, firingRange));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0], unit.stance == Unit.Stance.defensive);
                                            allConcreteWorkers.Add(unit);
                                        }
                                    }
                                    Sound.instance.PlayUnitConfirmation(allConcreteWorkers);
                                    return;
                                }
                            }
                        }

                        bool fittingMoreRanged = false;
                        allConcreteWorkers.Clear();
                        fittingMats = new int[MatManager.NumOfMatTypes()];
                        for (int i = selected.Count - 1; i >= 0; i--)
                        {
                            Unit unit = selected[i];
                            if (CanEquipFrom(unit, firingRange, out int[] amounts) && unit.MeleeWeapon() != Mats.Type.none)
                            {
                                for (int j = 0; j < amounts.Length; j++)
                                    fittingMats[j] += amounts[j];

                                fittingMoreRanged = true;
                            }
                        }

                        if (fittingMoreRanged)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                string option = "";
                                if (fittingMats[(int)Mats.Type.bow] > 0 || fittingMats[(int)Mats.Type.rifle] > 0 || fittingMats[(int)Mats.Type.granadeLauncher] > 0)
                                    option += Localize.Translate("Retrain in ranged combat in {0}", buildingBlueprint.TranslatedNameSingular()) + "\n";
                                option += Localize.Translate("Get equipment:");

                                for (int j = 0; j < fittingMats.Length; j++)
                                {
                                    if (fittingMats[j] == 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNameSingular();
                                    else if (fittingMats[j] > 1)
                                        option += "\n " + fittingMats[j] + " " + MatManager.instance.blueprints[j].TranslatedNamePlural();
                                }

                                multiOption = option;
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    for (int i = selected.Count - 1; i >= 0; i--)
                                    {
                                        Unit unit = selected[i];
                                        if (CanEquipFrom(unit, firingRange, out int[] amounts) && unit.MeleeWeapon() != Mats.Type.none)
                                        {
                                            for (int j = 0; j < amounts.Length; j++)
                                                fittingMats[j] += amounts[j];

                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, firingRange));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0], unit.stance == Unit.Stance.defensive);
                                            if (selected.Count > 1)
                                                allConcreteWorkers.Add(unit);
                                        }
                                    }
                                    Sound.instance.PlayUnitConfirmation(allConcreteWorkers);
                                    return;
                                }
                            }
                        }
                    }
                }

                // Housekeepers can replace recruits or veterans working in any non-wall building.
                if (!building.GetBlueprint().functionWall)
                {
                    if (building.workers.Any(unit => unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran))
                    {
                        if (selected.Any(unit => unit.type == Unit.Type.housekeeper) && selected.Except(building.workers).Count() > 0)
                        {
                            building.CheckWorkers();
                            List<Unit> housekeepers = selected.Where(unit => unit.type == Unit.Type.housekeeper).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                            if (housekeepers.Count() > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    multiOption = Localize.Translate("Replace soldiers with housekeepers");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked)
                                    {
                                        Sound.instance.PlayUnitConfirmation(housekeepers);
                                        for (int i = 0; i < housekeepers.Count(); i++)
                                        {
                                            if (building.workers.Any(x => x.type == Unit.Type.recruit || x.type == Unit.Type.veteran))
                                            {
                                                // Each housekeeper tries to remove a veteran first,
                                                // then a recruit. Thanks to short-circuit evaluation
                                                // at most one soldier leaves per housekeeper, and
                                                // the housekeeper takes the job only if a removal
                                                // succeeded.
                                                if (building.RemoveWorkerOfType(Unit.Type.veteran, housekeepers[i].point) || building.RemoveWorkerOfType(Unit.Type.recruit, housekeepers[i].point))
                                                {
                                                    Unit worker = housekeepers[i];
                                                    worker.ClearActions();
                                                    worker.SetWorkplace(building);
                                                    if (buildingBlueprint.functionFactory)
                                                        worker.actions.Add(new ActionWork(worker, building));
                                                    if (buildingBlueprint.functionResourceCollector)
                                                    {
                                                        if (buildingBlueprint.infiniteResources)
                                                            worker.actions.Add(new ActionWork(worker, building));
                                                        else
                                                            worker.actions.Add(new ActionGatherResource(worker, building));
                                                    }
                                                    worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                    if (housekeepers.Count > 1)
                                                        Select.instance.RemoveUnitFromSelection(worker);
                                                }
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // In a cannon building, soldiers can replace housekeepers. They are ordered by the
                // numeric value of their type, not by distance.
                if (buildingBlueprint.functionCannon)
                {
                    if (building.workers.Any(unit => unit.type == Unit.Type.housekeeper))
                    {
                        if (selected.Any(unit => unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran || unit.type == Unit.Type.elite) && selected.Except(building.workers).Count() > 0)
                        {
                            building.CheckWorkers();
                            List<Unit> soldiers = selected.Where(unit => unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran || unit.type == Unit.Type.elite).OrderBy(x => (int)x.type).ToList();
                            if (soldiers.Count() > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    multiOption = Localize.Translate("Replace workers with soldiers");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked)
                                    {
                                        Sound.instance.PlayUnitConfirmation(soldiers);
                                        for (int i = 0; i < soldiers.Count(); i++)
                                        {
                                            if (building.workers.Any(x => x.type == Unit.Type.housekeeper) && building.RemoveWorkerOfType(Unit.Type.housekeeper, soldiers[i].point))
                                            {
                                                Unit worker = soldiers[i];
                                                worker.ClearActions();
                                                worker.SetWorkplace(building);
                                                worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                if (soldiers.Count > 1)
                                                    Select.instance.RemoveUnitFromSelection(worker);
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // A wall without a cannon accepts only ranged soldiers as replacements for
                // housekeepers.
                if (buildingBlueprint.functionWall && !buildingBlueprint.functionCannon)
                {
                    if (building.workers.Any(unit => unit.type == Unit.Type.housekeeper))
                    {
                        if (selected.Any(unit => unit.IsRanged() && (unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran || unit.type == Unit.Type.elite)) && selected.Except(building.workers).Count() > 0)
                        {
                            building.CheckWorkers();
                            List<Unit> soldiers = selected.Where(unit => unit.IsRanged() && (unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran || unit.type == Unit.Type.elite)).OrderBy(x => (int)x.type).ToList();
                            if (soldiers.Count() > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    multiOption = Localize.Translate("Replace workers with soldiers");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked)
                                    {
                                        Sound.instance.PlayUnitConfirmation(soldiers);
                                        for (int i = 0; i < soldiers.Count(); i++)
                                        {
                                            if (building.workers.Any(x => x.type == Unit.Type.housekeeper) && building.RemoveWorkerOfType(Unit.Type.housekeeper, soldiers[i].point))
                                            {
                                                Unit worker = soldiers[i];
                                                worker.ClearActions();
                                                worker.SetWorkplace(building);
                                                worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                if (soldiers.Count > 1)
                                                    Select.instance.RemoveUnitFromSelection(worker);
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // Carts can replace person workers in storage or construction office buildings
                // that allow carts.
                if (buildingBlueprint.functionStorage || buildingBlueprint.functionConstructionOffice)
                {
                    if (buildingBlueprint.allowedWorkers.Contains(Unit.Type.cart))
                    {
                        if (building.workers.Any(unit => unit.GetBlueprint().isPerson))
                        {
                            if (selected.Any(unit => unit.type == Unit.Type.cart) && selected.Except(building.workers).Count() > 0)
                            {
                                building.CheckWorkers();
                                List<Unit> carts = selected.Where(unit => unit.type == Unit.Type.cart).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                                if (carts.Count() > 0)
                                {
                                    multiOptions++;
                                    if (multiOptions == multiOptionsSelected)
                                    {
                                        multiOption = Localize.Translate("Replace workers with carts");
                                        GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                        if (clicked)
                                        {
                                            Sound.instance.PlayUnitConfirmation(carts);
                                            for (int i = 0; i < carts.Count(); i++)
                                            {
                                                // Removal tries elite, then veteran, recruit and
                                                // housekeeper, one removal per cart. A cart that
                                                // frees no slot keeps its current orders.
                                                if (building.workers.Any(x => x.GetBlueprint().isPerson) && (building.RemoveWorkerOfType(Unit.Type.elite, carts[i].point) || building.RemoveWorkerOfType(Unit.Type.veteran, carts[i].point) || building.RemoveWorkerOfType(Unit.Type.recruit, carts[i].point) || building.RemoveWorkerOfType(Unit.Type.housekeeper, carts[i].point)))
                                                {
                                                    Unit worker = carts[i];
                                                    worker.ClearActions();
                                                    worker.SetWorkplace(building);
                                                    worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                    if (carts.Count > 1)
                                                        Select.instance.RemoveUnitFromSelection(worker);
                                                }
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Trucks replace persons or carts, trying elite, veteran, recruit, housekeeper and
                // finally cart, one removal per truck.
                if (buildingBlueprint.functionStorage || buildingBlueprint.functionConstructionOffice)
                {
                    if (buildingBlueprint.allowedWorkers.Contains(Unit.Type.truck))
                    {
                        if (building.workers.Any(unit => (unit.GetBlueprint().isPerson || unit.type == Unit.Type.cart)))
                        {
                            if (selected.Any(unit => unit.type == Unit.Type.truck) && selected.Except(building.workers).Count() > 0)
                            {
                                building.CheckWorkers();
                                List<Unit> trucks = selected.Where(unit => unit.type == Unit.Type.truck).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                                if (trucks.Count() > 0)
                                {
                                    multiOptions++;
                                    if (multiOptions == multiOptionsSelected)
                                    {
                                        multiOption = Localize.Translate("Replace workers with trucks");
                                        GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                        if (clicked)
                                        {
                                            Sound.instance.PlayUnitConfirmation(trucks);
                                            for (int i = 0; i < trucks.Count(); i++)
                                            {
                                                if (building.workers.Any(x => x.GetBlueprint().isPerson || x.type == Unit.Type.cart) && (building.RemoveWorkerOfType(Unit.Type.elite, trucks[i].point) || building.RemoveWorkerOfType(Unit.Type.veteran, trucks[i].point) || building.RemoveWorkerOfType(Unit.Type.recruit, trucks[i].point) || building.RemoveWorkerOfType(Unit.Type.housekeeper, trucks[i].point) || building.RemoveWorkerOfType(Unit.Type.cart, trucks[i].point)))
                                                {
                                                    Unit worker = trucks[i];
                                                    worker.ClearActions();
                                                    worker.SetWorkplace(building);
                                                    worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                    if (trucks.Count > 1)
                                                        Select.instance.RemoveUnitFromSelection(worker);
                                                }
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // At a port, barges replace rafts one for one.
                if (building.type == Building.Type.port)
                {
                    if (building.workers.Any(unit => unit.type == Unit.Type.raft))
                    {
                        if (selected.Any(unit => unit.type == Unit.Type.barge) && selected.Except(building.workers).Count() > 0)
                        {
                            building.CheckWorkers();
                            List<Unit> barges = selected.Where(unit => unit.type == Unit.Type.barge).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                            if (barges.Count() > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    multiOption = Localize.Translate("Replace rafts with barges");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked)
                                    {
                                        Sound.instance.PlayUnitConfirmation(barges);
                                        for (int i = 0; i < barges.Count(); i++)
                                        {
                                            if (building.workers.Any(x => x.type == Unit.Type.raft) && building.RemoveWorkerOfType(Unit.Type.raft, barges[i].point))
                                            {
                                                Unit worker = barges[i];
                                                worker.ClearActions();
                                                worker.SetWorkplace(building);
                                                worker.InsertMoveTo(point, ActionMoveTo.MovePriority.high, null, worker.stance == Unit.Stance.defensive);
                                                if (barges.Count > 1)
                                                    Select.instance.RemoveUnitFromSelection(worker);
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // An open port whose rally point differs from its own tile sends every selected
                // non-housekeeper to it through RallyTo.
                if (buildingBlueprint.type == Building.Type.port && building.rallyPoint != building.point && building.status == Building.Status.open)
                {
                    List<Unit> workers = selected.Where(x => x.type != Unit.Type.housekeeper).ToList();
                    if (workers.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            multiOption = Localize.Translate("Go to ship transfer");
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                            if (clicked)
                            {
                                foreach (Unit worker in workers)
                                {
                                    worker.RallyTo(building.point, !Settings.ShiftPressed());
                                }
                                Sound.instance.PlayUnitConfirmation(workers);
                                return;
                            }
                        }
                    }
                }

                if (buildingBlueprint.functionHospital && building.status == Building.Status.open)
                {
                    // Persons below 80% of their blueprint hit points qualify, weakest first.
                    // Example: with 100 hit points, health 79 qualifies and 80 does not.
                    List<Unit> wounded = selected.Where(x => x.GetBlueprint().isPerson).Where(x => x.Health() < x.GetBlueprint().hitpoints * 0.8f).OrderBy(x => x.Health()).ToList();

                    if (wounded.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            HospitalBuilding hospital = building as HospitalBuilding;
                            multiOption = Localize.Translate("Get medical treatment in {0}", buildingBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                            if (clicked)
                            {
                                for (int i = 0; i < wounded.Count; i++)
                                {
                                    wounded[i].ClearActions();
                                    wounded[i].actions.Add(new ActionInHospital(wounded[i], hospital));
                                    // Patients leave the selection only when more than one unit
                                    // was selected.
                                    if (selected.Count > 1)
                                        Select.instance.RemoveUnitFromSelection(wounded[i]);
                                }
                                Sound.instance.PlayUnitConfirmation(wounded);
                                return;
                            }
                        }
                    }
                }

                //install nuke
                if (buildingBlueprint.type == Building.Type.launchPad && building.status == Building.Status.open)
                {
                    LaunchPadBuilding launchPad = building as LaunchPadBuilding;
                    if (launchPad.NukeStatus() == LaunchPadBuilding.LaunchStatus.none)
                    {
                        List<Unit> nukers = selected.Where(x => x.NukeInCargo() != null).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (nukers.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Install nuke");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                if (clicked)
                                {
                                    nukers[0].MoveTo(building.point, ActionMoveTo.MovePriority.high, null, true, nukers[0].stance == Unit.Stance.defensive);
                                    launchPad.nukeOnThaWay = nukers[0].NukeInCargo();
                                    Sound.instance.PlayUnitConfirmation();
                                    return;
                                }
                            }
                        }
                    }
                }

                //board space shuttle
                if (buildingBlueprint.type == Building.Type.spaceShuttleRamp && building.status == Building.Status.open)
                {
                    // Shuttle passenger types come from the spaceShuttle blueprint. Units carrying
                    // a nuke are excluded.
                    LaunchPadBuilding shuttleRamp = building as LaunchPadBuilding;
                    if (shuttleRamp.OcupiedSpace() < LaunchPadBuilding.passangerCapacity)
                    {
                        List<Unit.Type> ptypes = blueprints[(int)Unit.Type.spaceShuttle].passangerTypes;
                        List<Unit> passangers = selected.Where(x => ptypes.Contains(x.type)).Where(x => x.NukeInCargo() == null).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (passangers.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Board space shuttle");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                if (clicked)
                                {
                                    int space = shuttleRamp.OcupiedSpace();
                                    for (int i = 0; i < passangers.Count; i++)
                                    {
                                        // Capacity is checked before each unit is added, so the
                                        // last unit admitted can take the total past
                                        // passangerCapacity. Example: capacity 10 and 8 occupied
                                        // admits a unit of size 3, reaching 11.
                                        if (space >= LaunchPadBuilding.passangerCapacity)
                                            break;
                                        passangers[i].ClearActions();
                                        // Boarding passengers drop their workplace before the
                                        // board action is queued.
                                        passangers[i].SetWorkplace(null);
                                        passangers[i].actions.Add(new ActionBoardSpaceShuttle(passangers[i], building));
                                        space += shuttleRamp.SpaceOfUnit(passangers[i]);
                                        Select.instance.RemoveUnitFromSelection(passangers[i]);
                                    }
                                    Sound.instance.PlayUnitConfirmation();
                                    return;
                                }
                            }
                        }
                    }
                }

                //pick up supplies from buildings
                if (building is StorageBuilding)
                {
                    if (building.status == Building.Status.open)
                    {
                        StorageBuilding storageBuilding = building as StorageBuilding;
                        // A unit qualifies if it has more than 1 free capacity, the building has
                        // supplies ready for it, and it has no delivery scheduled yet.
                        List<Unit> load = selected.Where(x => x.mats.TotalFreeCapacity() > 1).Where(x => storageBuilding.HasReadySuplies(x)).Where(x => !x.ActionTypeScheduled(Action.Type.deliverMats)).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (load.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Pick up supplies from {0}", storageBuilding.GetBlueprint().TranslatedNameSingular());
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    // Tracks the available supply materials still unclaimed, so
                                    // units are dispatched only until the stock is covered.
                                    int[] neededMats = new int[MatManager.NumOfMatTypes()];
                                    for (int i = 0; i < neededMats.Length; i++)
                                    {
                                        if (MatManager.instance.blueprints[i].isSupply)
                                            neededMats[i] = storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.available);
                                    }

                                    Sound.instance.PlayUnitConfirmation(load);
                                    for (int i = 0; i < load.Count; i++)
                                    {
                                        load[i].ClearActions();
                                        int[] supplies = storageBuilding.ReadySupplyMats(load[i]);

                                        for (int j = 0; j < supplies.Length; j++)
                                        {
                                            // Each unit's share is subtracted, floored at zero.
                                            // Example: with 10 needed, a unit taking 4 leaves 6,
                                            // and a unit taking 8 next leaves 0.
                                            if (neededMats[j] > supplies[j])
                                                neededMats[j] -= supplies[j];
                                            else
                                                neededMats[j] = 0;
                                        }

                                        // A copy of the unit's current tile, used as the place to
                                        // return to after loading.
                                        Point homeBase = new Point(load[i].point.x, load[i].point.y);

                                        // Water units load at the building's water move point. If
                                        // the building has none, the unit is left with the empty
                                        // queue from the earlier clear.
                                        if (load[i].GetBlueprint().movementType == UnitBlueprint.MovementType.water)
                                        {
                                            Point shore = storageBuilding.MovePoint(UnitBlueprint.MovementType.water);
                                            if (shore != null)
                                            {
                                                load[i].ClearActions();
                                                load[i].actions.Add(new ActionMoveTo(load[i], shore, ActionMoveTo.MovePriority.high, null, load[i].stance == Unit.Stance.defensive));
                                                load[i].actions.Add(new ActionDeliverMats(load[i], storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, supplies));
                                                load[i].actions.Add(new ActionMoveTo(load[i], homeBase, ActionMoveTo.MovePriority.high, null, load[i].stance == Unit.Stance.defensive));
                                            }
                                        }
                                        else
                                        {
                                            ActionDeliverMats actionDeliverMats = new ActionDeliverMats(load[i], storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, supplies);
                                            load[i].actions.Add(actionDeliverMats);
                                            load[i].InsertMoveTo(storageBuilding.point, ActionMoveTo.MovePriority.high, actionDeliverMats, load[i].stance == Unit.Stance.defensive);
                                            load[i].actions.Add(new ActionMoveTo(load[i], homeBase, ActionMoveTo.MovePriority.high, null, load[i].stance == Unit.Stance.defensive));
                                        }

                                        bool allZero = true;
                                        for (int j = 0; j < neededMats.Length; j++)
                                        {
                                            if (neededMats[j] > 0)
                                            {
                                                allZero = false;
                                                break;
                                            }
                                        }

                                        // Once every material is covered, the remaining units are
                                        // left untouched, keeping their earlier orders.
                                        if (allZero)
                                            break;
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }

                // An open vehicle factory offers pick-up of stored vehicles to drivers, and return
                // of vehicles it produces.
                if (buildingBlueprint.functionVehicleFactory)
                {
                    if (building.status == Building.Status.open)
                    {
                        FactoryBuilding garage = building as FactoryBuilding;
                        Unit.Type[] vehicleTypes = garage.VehiclesStored();
                        if (vehicleTypes.Length > 0)
                        {
                            // Candidates are persons not in a vehicle that can drive at least one
                            // stored type. They are sorted farthest first, so the backward loop
                            // below dispatches the nearest first.
                            List<Unit> drivers = selected.Where(x => x.GetBlueprint().isPerson).Where(x => VehiclesDrivenBy(vehicleTypes, x)).Where(x => x.inVehicle == null).OrderByDescending(x => Point.SquareDist(building.point, x.point)).ToList();
                            if (drivers.Count > 0)
                            {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected)
                                {
                                    int preferred = -1;
                                    // Vehicle types are scanned from last to first. A type counts
                                    // only if its storage slot is enabled and has stock. In the
                                    // demo, tanks and mechs are skipped. The first type that some
                                    // driver can drive becomes the preferred one shown in the
                                    // hint.
                                    for (int i = vehicleTypes.Length - 1; i >= 0; i--)
                                    {
                                        int stored = garage.storage.NumOfMats(blueprints[(int)vehicleTypes[i]].matType, MatContainer.MatAmountParam.stored);
                                        if (garage.storage.enabled[(int)blueprints[(int)vehicleTypes[i]].matType] && stored != 0)
                                        {
                                            if (!GameManager.instance.isDemo || (vehicleTypes[i] != Unit.Type.tank && vehicleTypes[i] != Unit.Type.mech))
                                            {
                                                if (preferred == -1)
                                                {
                                                    for (int j = 0; j < drivers.Count; j++)
                                                    {
                                                        if (blueprints[(int)vehicleTypes[i]].driverTypes.Contains(drivers[j].type))
                                                        {
                                                            preferred = (int)vehicleTypes[i];
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (clicked)
                                                {
                                                    Sound.instance.PlayUnitConfirmation(drivers);
                                                    int missions = 0;
                                                    // Up to the stored count of that type, drivers get
                                                    // pickup orders, nearest first, and are removed from
                                                    // the list so the next type cannot reuse them.
                                                    for (int j = drivers.Count - 1; j >= 0; j--)
                                                    {
                                                        if (missions < stored)
                                                        {
                                                            drivers[j].ClearActions();
                                                            drivers[j].actions.Add(new ActionPickupVehicle(drivers[j], garage));
                                                            if (drivers.Count > 1)
                                                                Select.instance.RemoveUnitFromSelection(drivers[j]);
                                                            drivers.RemoveAt(j);
                                                            missions++;
                                                        }
                                                    }
                                                }

                                                // The scan stops after the first type that set a
                                                // preferred vehicle, so on a click later types are
                                                // not processed.
                                                if (preferred > -1)
                                                    break;
                                            }
                                        }
                                    }
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                    if (preferred > -1)
                                        multiOption = Localize.Translate("Pick up {0} from {1}", blueprints[preferred].TranslatedNameSingular(), garage.GetBlueprint().TranslatedNameSingular());
                                    // A click returns here even if no driver could be matched, and
                                    // the return-vehicle option below is not reached on that
                                    // click.
                                    if (clicked)
                                        return;
                                }
                            }
                        }


                        // Selected vehicles of any type this factory produces can be sent back to
                        // it.
                        List<Unit> producedVehicles = selected.Where(x => x.GetBlueprint().isVehicle).Where(x => garage.ProducesVehicle(x.type)).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (producedVehicles.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Return vehicle");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                if (clicked)
                                {
                                    Sound.instance.PlayUnitConfirmation(producedVehicles);
                                    for (int i = 0; i < producedVehicles.Count; i++)
                                    {
                                        producedVehicles[i].ClearActions();
                                        producedVehicles[i].actions.Add(new ActionReturnVehicle(producedVehicles[i], garage));
                                        if (producedVehicles.Count > 1)
                                            Select.instance.RemoveUnitFromSelection(producedVehicles[i]);
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }

                //vehicle repair
                if (buildingBlueprint.functionRepairStation)
                {
                    if (building.status == Building.Status.open)
                    {
                        // Damaged non-water vehicles qualify, nearest first.
                        List<Unit> carrocerias = selected.Where(x => x.GetBlueprint().isVehicle).Where(x => x.Health() < x.GetBlueprint().hitpoints).Where(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (carrocerias.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Send for repairs");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                                if (clicked)
                                {
                                    Sound.instance.PlayUnitConfirmation(carrocerias);
                                    for (int i = 0; i < carrocerias.Count; i++)
                                    {
                                        carrocerias[i].ClearActions();
                                        carrocerias[i].actions.Add(new ActionGetRepairs(carrocerias[i], building));
                                        // After repairs, each vehicle gets a low-priority move
                                        // back to the tile it was on when the order was given.
                                        carrocerias[i].actions.Add(new ActionMoveTo(carrocerias[i], carrocerias[i].point, ActionMoveTo.MovePriority.low, null, true));
                                        if (carrocerias.Count > 1)
                                            Select.instance.RemoveUnitFromSelection(carrocerias[i]);
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }

                //Store container vehicle
                if (buildingBlueprint.functionContainer)
                {
                    if (building.status == Building.Status.open)
                    {
                        // Qualifying units can carry containerCargo and have exactly one crew
                        // member. Only the nearest is sent.
                        List<Unit> containers = selected.Where(x => x.GetBlueprint().passangerTypes.Contains(Unit.Type.containerCargo)).Where(x => x.crew.Count == 1).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();

                        if (containers.Count > 0)
                        {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected)
                            {
                                multiOption = Localize.Translate("Pick up {0}", buildingBlueprint.TranslatedNameSingular());
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                if (clicked)
                                {
                                    Sound.instance.PlayUnitConfirmation(containers);

                                    containers[0].ClearActions();
                                    containers[0].actions.Add(new ActionPickupContainer(containers[0], building));
                                    if (containers.Count > 1)
                                        Select.instance.RemoveUnitFromSelection(containers[0]);

                                    return;
                                }
                            }
                        }
                    }
                }

                //construction
                if (building.status == Building.Status.underConstruction || building.Health() < buildingBlueprint.hitpoints)
                {
                    List<Unit> constructionWorkers = selected.Where(x => x.GetBlueprint().isPerson || x.type == Unit.Type.cart || x.type == Unit.Type.truck).OrderBy(x => Point.SquareDist(building.point, x.point)).OrderByDescending(x => x.mats.TotalFreeCapacity()).ToList();

                    if (constructionWorkers.Count > 0)
                    {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected)
                        {
                            multiOption = Localize.Translate("Construct {0}", buildingBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.construct);
                            if (clicked)
                            {
                                Sound.instance.PlayUnitConfirmation(constructionWorkers);

                                int amount = buildingBlueprint.AmountOfConstructionMats(building.point);
                                int joinedCapacity = 0;

                                List<Building> build = new List<Building>();
                                build.Add(building);
                                // Buildings that are built in a line also collect other same-type
                                // buildings under construction, as found by areas.GetBuildings
                                // with the argument 30.
                                if (buildingBlueprint.constructInLine)
                                    build.AddRange(simManager.sim.areas.GetBuildings(building.point, building.type, 30, Building.Status.underConstruction).Where(x => x != building));

                                for (int i = 0; i < constructionWorkers.Count; i++)
                                {
                                    if (build.Count == 0)
                                        break;

                                    Unit u = constructionWorkers[i];
                                    u.ClearActions();
                                    u.actions.Add(new ActionConstruct(u, build[0]));
                                    joinedCapacity += u.mats.capacity;

                                    if (constructionWorkers.Count > 1)
                                        Select.instance.RemoveUnitFromSelection(u);

                                    // Workers are assigned to the first building until their
                                    // combined capacity reaches the construction amount, then the
                                    // next building is used. Example: amount 10 and capacities 4,
                                    // 4, 4, 4 send the first three to the first building (12) and
                                    // the fourth to the second.
                                    if (joinedCapacity >= amount)
                                    {
                                        joinedCapacity = 0;
                                        if (build.Count > 0)
                                            build.RemoveAt(0);
                                        else
                                            break;
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
            }



            //disembark
            if (CanMoveOver(UnitBlueprint.MovementType.ground, point))
            {
                List<Unit> crewedWater = selected.FindAll(x => x.GetBlueprint().movementType == UnitBlueprint.MovementType.water).FindAll(x => x.NumOfSeatedCrew() > 1);
                if (crewedWater.Count > 0)
                {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected)
                    {
                        multiOption = Localize.Translate("Disembark");
                        GameCursor.instance.ForceCursor(GameCursor.CursorType.moveTo);
                        if (clicked)
                        {
                            for (int i = 0; i < crewedWater.Count; i++)
                            {
                                Point shore = null;
                                Point inWater = null;

                                // A boat whose shore search fails gets no new orders. Its
                                // passengers still appear in the confirmation sound list.
                                if (Utils.FindShore(crewedWater[i].point, point, out shore, out inWater))
                                {
                                    crewedWater[i].ClearActions();
                                    crewedWater[i].actions.Add(new ActionDeploy(crewedWater[i], point, shore, inWater));
                                    // The deploy action was added to an empty queue, so actions[0]
                                    // is that action. The inserted move to the shore makes it the
                                    // follow-up.
                                    crewedWater[i].InsertMoveTo(shore, ActionMoveTo.MovePriority.high, crewedWater[i].actions[0], false);
                                }
                            }
                            Sound.instance.PlayUnitConfirmation(crewedWater);
                            return;
                        }
                    }
                }
            }

            // A click that carried out no context command, including one on a command that was
            // counted but not selected, becomes a plain move of the selection.
            if (clicked)
            {
                if (GameManager.instance.gameView == GameManager.GameView.ground)
                {
                    SendSelectedUnitsTo(Ground.instance.groundCam.GetMouseVector().x, Ground.instance.groundCam.GetMouseVector().z);
                }
                else
                    SendSelectedUnitsTo(point);
            }

            // Tab moves to the next option, and the value wraps back to 1 once it passes the
            // number counted this call. Frames that executed a click have already returned, so Tab
            // is not processed on them.
            if (Input.GetKeyDown(KeyCode.Tab))
                multiOptionsSelected++;
            if (multiOptionsSelected > multiOptions)
                multiOptionsSelected = 1;
            // The hint is shown only if the active option wrote text. The Tab reminder is added
            // when more than one option exists.
            if (multiOption != "")
            {
                if (multiOptions == 1)
                    CursorInfo.forceString = multiOption;
                else
                    CursorInfo.forceString = multiOption + "\n" + Localize.Translate("TAB-change command");
            }
        }

        /// <summary>
        /// amounts is always allocated with one slot per material type. Index 0 is never checked.
        /// Each material the station has enabled and available, that the unit lacks and can equip,
        /// adds 1. The method returns true if at least one matched.
        /// </summary>
        private bool CanEquipFrom(Unit unit, StorageBuilding fittingStation, out int[] amounts)
        {
            bool canEquip = false;
            amounts = new int[MatManager.NumOfMatTypes()];
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                if (fittingStation.storage.enabled[i] && fittingStation.storage.NumOfMats(i, MatContainer.MatAmountParam.available) > 0 && !unit.HasEquipment((Mats.Type)i) && unit.CanEquip((Mats.Type)i))
                {
                    canEquip = true;
                    amounts[i]++;
                }
            }
            return canEquip;
        }

        public UnitObject GetUnitObject(Unit unit)
        {
            // Looks up the spawned visual by unit ID and returns null for units that have no
            // spawned object.
            if (Ground.instance.unitSpawner.spawned.TryGetValue(unit.ID, out UnitObject unitObject))
                return unitObject;
            else
                return null;
        }

        /// <summary>
        /// Tile-based targets get SimRandom.Value01() added on each axis before the move, and the
        /// movement sound plays.
        /// </summary>
        private void SendSelectedUnitsTo(Point point)
        {
            SendUnits(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), Select.instance.selectedUnits);
            Sound.instance.PlayUnitMovement();
        }

        private void SendSelectedUnitsTo(float x, float z)
        {
            SendUnits(x, z, Select.instance.selectedUnits);
            Sound.instance.PlayUnitMovement();
        }

        /// <summary>
        /// Public entry point without sound for other callers. It applies the same per-axis random
        /// offset to the tile.
        /// </summary>
        public void SendUnits(Point point, List<Unit> units)
        {
            SendUnits(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), units);
        }

        /// <summary>
        /// Sends a single unit straight to the point. For a group, the first unit goes to the exact
        /// point and the others scatter inside a circle whose size follows the group's total
        /// gimmeSpace. Large, far-travelling groups share one long path. Afterwards the orders may
        /// be marked as attack moves and capped to the slowest unit.
        /// </summary>
        public void SendUnits(float x, float z, List<Unit> units)
        {
            // Ignored completely during the cooldown set by GoToLineFormation, even for callers
            // outside this class.
            if (dontClusterLine > 0f)
                return;

            Point point = Grid.Vec3ToPoint(new Vector3(x, 0f, z));
            if (units.Count == 0)
                return;

            float limitSpeed = 100000f;

            if (units.Count == 1)
            {
                RemoveHealReturn(units[0]);
                units[0].MoveTo(x, z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), units[0].stance == Unit.Stance.defensive);
            }
            else
            {
                // The long-path buffer is rebuilt for every group order, so a path from an earlier
                // order is never reused.
                pathBufferLong = null;
                unitBufferLong.Clear();
                // The shared long path is tried only for more than 10 units without Shift, when
                // the first unit is farther from the target than Area.areaSize times the
                // long-pathfinder threshold for ground movement.
                if (units.Count > 10 && !Settings.ShiftPressed())
                {
                    float dist = Point.Distance(units[0].point, point);
                    if (dist > Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(UnitBlueprint.MovementType.ground))
                    {
                        BufferPathsLong(point);

                    }
                }


                float space = 0f;
                foreach (Unit u in units)
                    space += u.GetBlueprint().gimmeSpace;

                // The scatter radius is that of a circle with area space / maxUnitsOnTile.
                // Example: 20 units with gimmeSpace 1 give space 20, and sqrt(20 / 40 / 3.14) is
                // about 0.4.
                float maxDist = Mathf.Sqrt(space / UnitManager.maxUnitsOnTile / 3.14f);

                for (int i = 0; i < units.Count; i++)
                {

                    if (Settings.instance.gameSettings.limitGroupSpeed && units[i].GetBlueprint().movementType != UnitBlueprint.MovementType.water && limitSpeed > units[i].Speed())
                        limitSpeed = units[i].Speed();

                    // The first unit in the list always gets the exact requested point.
                    if (i == 0)
                    {
                        RemoveHealReturn(units[0]);
                        units[0].MoveTo(x, z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), units[0].stance == Unit.Stance.defensive);
                    }
                    else
                    {
                        Unit unit = units[i];
                        RemoveHealReturn(unit);

                        // Scatter uses UnityEngine.Random, not SimRandom, so the scatter offsets
                        // do not come from SimRandom.
                        Vector2 random = UnityEngine.Random.insideUnitCircle;
                        Vector3 mixed = new Vector3(x + random.x * maxDist, 0f, z + random.y * maxDist);
                        Point pSelected = Grid.Vec3ToPoint(mixed);

                        // Units reached by the flood in BufferPathsLong follow the shared long
                        // path from their own tile. They aim at their scattered tile if passable,
                        // otherwise at the centre tile.
                        if (pathBufferLong != null && unitBufferLong.Contains(unit))
                        {
                            unit.ClearActions();
                            if (CanMoveOver(blueprints[(int)unit.type].movementType, pSelected))
                                unit.actions.Add(new ActionMoveTo(unit, pathBufferLong.longPath, unit.point, pSelected));
                            else
                                unit.actions.Add(new ActionMoveTo(unit, pathBufferLong.longPath, unit.point, point));
                        }
                        else
                        {
                            if (CanMoveOver(blueprints[(int)unit.type].movementType, pSelected))
                            {
                                unit.MoveTo(mixed.x, mixed.z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), unit.stance == Unit.Stance.defensive);
                            }
                            else
                                unit.MoveTo(point.x + SimRandom.Value01() * .5f + .25f, point.y + SimRandom.Value01() * .5f + .25f, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed(), unit.stance == Unit.Stance.defensive);
                        }
                    }
                }
            }

            // Enemies on the target tile turn every unit whose current action is a move into an
            // attack move.
            if (simManager.sim.horde.EnemyPresent(point))
            {
                foreach (Unit u in units)
                {
                    if (u.CurrentActionType() == Action.Type.moveTo)
                        (u.CurrentAction() as ActionMoveTo).attackMove = true;
                }
            }

            // The cap is applied only if some non-water unit lowered it below the 100000 start
            // value, that is, only for groups of two or more.
            if (Settings.instance.gameSettings.limitGroupSpeed && limitSpeed < 100000f)
            {
                foreach (Unit u in units)
                {
                    if (u.GetBlueprint().movementType != UnitBlueprint.MovementType.water && u.CurrentActionType() == Action.Type.moveTo)
                        (u.CurrentAction() as ActionMoveTo).limitSpeed = limitSpeed;
                }
            }
        }

        /// <summary>
        /// Builds one long ground path from the first currently selected unit to the target,
        /// reading the selection rather than the list given to SendUnits. If no path is found, the
        /// buffer stays null and every unit pathfinds on its own.
        /// </summary>
        void BufferPathsLong(Point toPoint)
        {
            pathBufferLong = new LongPathfinder(Select.instance.selectedUnits[0].point, toPoint, UnitBlueprint.MovementType.ground, 8000);
            if (pathBufferLong.longPath == null || pathBufferLong.longPath.Count == 0)
            {
                pathBufferLong = null;
                return;
            }

            // The target is put at index 0 of longPath before the path is shared.
            pathBufferLong.longPath.Insert(0, toPoint);

            // A flood from the first selected unit, with the argument 32, decides who may share
            // the path. Only non-water, non-air units standing on a flooded tile join
            // unitBufferLong.
            FloodPathfinder pathfinderFlood = new FloodPathfinder(Select.instance.selectedUnits[0].point, 32, UnitBlueprint.MovementType.ground);
            foreach (Unit u in Select.instance.selectedUnits)
            {
                if (u.GetBlueprint().movementType != UnitBlueprint.MovementType.water && u.GetBlueprint().movementType != UnitBlueprint.MovementType.air && pathfinderFlood.flooded.ContainsKey(u.point))
                    unitBufferLong.Add(u);
            }
        }

        float MovePriority(Point start, Point goal, int numOfUnits)
        {
            float mod;
            if (Point.SquareDist(start, goal) * numOfUnits < 100)
                mod = 2f;
            else
                mod = .5f;

            return mod;
        }

        /// <summary>
        /// Returns null without creating anything when the type cannot move over the tile.
        /// Otherwise the new unit is queued in sim.unitsToAdd rather than placed directly.
        /// </summary>
        public Unit AddUnit(Unit.Type type, Point point, Point house)
        {
            if (!CanMoveOver(blueprints[(int)type].movementType, point))
                return null;

            Unit unit = new Unit(type, point, house);
            simManager.sim.unitsToAdd.Add(unit);
            return unit;
        }

        /// <summary>
        /// No passability check, since the unit starts aboard the vehicle. It boards right after
        /// being queued.
        /// </summary>
        public Unit AddUnitInVehicle(Unit.Type type, Point point, Point house, Unit vehicle)
        {
            Unit unit = new Unit(type, point, house);
            simManager.sim.unitsToAdd.Add(unit);
            unit.BoardVehicle(vehicle);
            return unit;
        }

        public Unit GetUnit(int ID)
        {
            Unit unit = null;
            // Looks the ID up in the sim's unit table and returns null when it is absent.
            if (simManager.sim.simData.units.TryGetValue(ID, out unit))
                return unit;
            return null;
        }

        /// <summary>
        /// Only the Area holding the point is scanned. Null entries, units on other tiles, units at
        /// exactly zero health and, unless includeCrew is set, seated crew are skipped. The
        /// backward scan returns units in reverse of the area's list order.
        /// </summary>
        public Unit[] UnitsOnTile(Point point, bool includeCrew)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return new Unit[0];

            List<Unit> onTile = new List<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit == null)
                    continue;
                if (unit.point != point)
                    continue;
                if (unit.Health() == 0f)
                    continue;
                if (!includeCrew)
                {
                    if (unit.IsSeatedCrew())
                        continue;
                }
                onTile.Add(unit);
            }

            return onTile.ToArray();
        }

        /// <summary>
        /// Same scan as the array version, but it also counts seated crew and returns on the first
        /// match.
        /// </summary>
        public bool UnitsOnTile(Point point)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return false;

            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit == null)
                    continue;
                if (unit.point != point)
                    continue;
                if (unit.Health() == 0f)
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// dist is compared against Point.SquareDist, not a plain distance. Each match is queued
        /// with that value as its priority, and only the point's own Area is searched.
        /// </summary>
        public Unit[] UnitsCloseToTile(Point point, int dist, bool includeCrew)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return new Unit[0];

            Priority_Queue.SimplePriorityQueue<Unit> onTile = new Priority_Queue.SimplePriorityQueue<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit == null)
                    continue;
                float d = Point.SquareDist(unit.point, point);
                if (d > dist)
                    continue;
                if (unit.Health() == 0f)
                    continue;
                if (!includeCrew)
                {
                    if (unit.IsSeatedCrew())
                        continue;
                }
                onTile.Enqueue(unit, d);
            }
            return onTile.ToArray();
        }

        /// <summary>
        /// The same scan limited to one unit type. The vehicle boarding commands use it to gather
        /// nearby vehicles of the hovered vehicle's type.
        /// </summary>
        public Unit[] UnitsCloseToTile(Point point, int dist, bool includeCrew, Unit.Type type)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return new Unit[0];

            Priority_Queue.SimplePriorityQueue<Unit> onTile = new Priority_Queue.SimplePriorityQueue<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit == null)
                    continue;
                if (unit.type != type)
                    continue;
                float d = Point.SquareDist(unit.point, point);
                if (d > dist)
                    continue;
                if (unit.Health() == 0f)
                    continue;
                if (!includeCrew)
                {
                    if (unit.IsSeatedCrew())
                        continue;
                }
                onTile.Enqueue(unit, d);
            }
            return onTile.ToArray();
        }

        public Unit[] UnitsOnTileSatView(Point point)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return new Unit[0];

            List<Unit> onTile = new List<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit == null)
                    continue;
                if (unit.point != point)
                    continue;
                if (unit.Health() == 0f)
                    continue;
                // For the satellite view, seated crew stay hidden, but nukes are listed even when
                // seated.
                if (unit.IsSeatedCrew() && unit.type != Unit.Type.nuke)
                    continue;
                onTile.Add(unit);
            }

            return onTile.ToArray();
        }

        public Unit[] UnitsAroundTile(Point point, bool includeCrew)
        {
            // Each of the nine points is looked up through UnitsOnTile, which finds the Area for
            // that point, so neighbours across an area border are included.
            Point[] points = Grid.Around9Points(point);

            List<Unit> onTiles = new List<Unit>();
            foreach (Point p in points)
            {
                onTiles.AddRange(UnitsOnTile(p, includeCrew));
            }

            return onTiles.ToArray();
        }

        public int NumOfAliveUnitsOnTile(Point point)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return 0;

            int alive = 0;
            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                // Counts seated crew as well, and treats health at or below zero as dead. Area
                // entries are not null-checked here, unlike in UnitsOnTile.
                if (unit.point != point)
                    continue;
                if (unit.Health() <= 0f)
                    continue;
                alive++;
            }
            return alive;
        }

        public bool UnitsInVicinity(Point point, int range)
        {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0)
                return false;

            for (int i = area.units.Count - 1; i >= 0; i--)
            {
                Unit unit = area.units[i];
                if (unit.Health() <= 0f)
                    continue;
                // True for the first living unit in the point's Area whose squared distance is
                // within range. Units in neighbouring areas are not considered.
                if (Point.SquareDist(unit.point, point) > range)
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scratch list shared by the two object queries below. Both return a ToArray copy, so a
        /// caller's result is unaffected by the next call.
        /// </summary>
        private List<UnitObject> unitObjectsOnTile = new List<UnitObject>();

        public UnitObject[] UnitsObjectsOnTile(Point point)
        {
            unitObjectsOnTile.Clear();
            // Scans every spawned unit object rather than one Area, and includes dead units.
            foreach (UnitObject unitOb in Ground.instance.unitSpawner.spawned.Values)
            {
                if (unitOb.unit.point == point)
                {
                    unitObjectsOnTile.Add(unitOb);
                }
            }
            return unitObjectsOnTile.ToArray();
        }

        public UnitObject[] AliveUnitsObjectsOnTile(Point point)
        {
            unitObjectsOnTile.Clear();
            foreach (UnitObject unitOb in Ground.instance.unitSpawner.spawned.Values)
            {
                if (unitOb.unit.point == point && unitOb.unit.Health() > 0f)
                {
                    unitObjectsOnTile.Add(unitOb);
                }
            }
            return unitObjectsOnTile.ToArray();
        }

        /// <summary>
        /// Returns line formation slots as melee, ranged and vehicle arrays, the order
        /// GoToLineFormation expects. Slots fan out sideways from from, alternating sides. Ranks
        /// step back against the drag direction. The drag length sets how many units go in each
        /// rank.
        /// </summary>
        public Vector2[][] LineOfUnits(Vector3 from, Vector3 to)
        {
            List<int> melee = new List<int>();
            List<int> ranged = new List<int>();
            List<int> vehicles = new List<int>();
            Vector2 dir = Vector2.zero;

            List<Vector2> meleeWays = new List<Vector2>();
            List<Vector2> rangedWays = new List<Vector2>();
            List<Vector2> vehiclesWays = new List<Vector2>();

            Vector3 mouseVector = Ground.instance.groundCam.GetMouseVector();
            Unit[] sUnits = Select.instance.selectedUnits.ToArray();

            for (int i = 0; i < sUnits.Length; i++)
            {
                // Vehicle is tested first and melee second; every other unit is put in the ranged
                // group.
                if (sUnits[i].Filter(Unit.UnitFilter.vehicle, false))
                    vehicles.Add(i);
                else if (sUnits[i].Filter(Unit.UnitFilter.melee, false))
                    melee.Add(i);
                else
                    ranged.Add(i);
            }

            Vector3 forward = to - from;
            // The cross product with up gives the sideways direction on the ground plane, scaled
            // to unitSpacingInLine (0.25).
            Vector3 perpendicular = Vector3.Cross(forward, Vector3.up);
            Vector3 spacingPerp = perpendicular.normalized * unitSpacingInLine;
            // Ranks are pushed opposite to the drag, and forw grows by 0.25 per rank, so each rank
            // sits 0.5 world units behind the one before.
            Vector3 forwardMod = -forward.normalized * 2f;

            // Ten units per world unit of drag, at least 5. Example: a 0.8 drag allows 8 per rank,
            // and a 0.3 drag is raised to 5.
            int perLine = Mathf.FloorToInt(forward.magnitude * 10f);
            if (perLine < 5)
                perLine = 5;

            bool right = false;
            float forw = 0;
            int perLineCounter = 0;
            int forwMod = 0;
            for (int i = 0; i < melee.Count; i++)
            {
                // Sides alternate starting on the right, and the offset grows after each
                // right-side slot. Offsets of 0, -2, +2, -4, +4 spacings put units at 0, 0.5 left,
                // 0.5 right, 1.0 left and so on from the start point.
                right = !right;
                Vector3 sides;
                if (right)
                    sides = from + spacingPerp * forwMod + forwardMod * forw;
                else
                    sides = from - spacingPerp * forwMod + forwardMod * forw;
                Vector2 way = new Vector2(sides.x, sides.z);
                meleeWays.Add(way);

                perLineCounter++;
                if (right)
                    forwMod += 2;
                if (perLineCounter >= perLine)
                {
                    forw += unitSpacingInLine;
                    perLineCounter = 0;
                    forwMod = 0;
                    right = false;
                }
            }

            // A non-empty melee group leaves two extra spacings of forw, a 1.0-unit gap, before
            // the ranged ranks begin. The same gap follows the ranged ranks.
            if (melee.Count > 0)
                forw += unitSpacingInLine * 2f;

            perLineCounter = 0;
            forwMod = 0;
            right = false;
            for (int i = 0; i < ranged.Count; i++)
            {
                right = !right;
                Vector3 sides;
                if (right)
                    sides = from + spacingPerp * forwMod + forwardMod * forw;
                else
                    sides = from - spacingPerp * forwMod + forwardMod * forw;
                Vector2 way = new Vector2(sides.x, sides.z);
                rangedWays.Add(way);

                perLineCounter++;
                if (right)
                    forwMod += 2;
                if (perLineCounter >= perLine)
                {
                    forw += unitSpacingInLine;
                    perLineCounter = 0;
                    forwMod = 0;
                    right = false;
                }
            }

            if (ranged.Count > 0)
                forw += unitSpacingInLine * 2f;

            perLineCounter = 0;
            forwMod = 0;
            right = false;
            for (int i = 0; i < vehicles.Count; i++)
            {
                right = !right;
                Vector3 sides;
                if (right)
                    sides = from + spacingPerp * forwMod + forwardMod * forw;
                else
                    sides = from - spacingPerp * forwMod + forwardMod * forw;
                Vector2 way = new Vector2(sides.x, sides.z);
                vehiclesWays.Add(way);

                perLineCounter++;
                if (right)
                    forwMod += 2;
                if (perLineCounter >= perLine)
                {
                    forw += unitSpacingInLine;
                    perLineCounter = 0;
                    forwMod = 0;
                    right = false;
                }
            }

            return new Vector2[][] { meleeWays.ToArray(), rangedWays.ToArray(), vehiclesWays.ToArray() };
        }

        /// <summary>
        /// Lays units along the sampled spray path: melee on the path, then ranged and vehicles in
        /// ranks further to one side. arrowPos receives the preview arrow's two ends. Returns null
        /// for fewer than two points.
        /// </summary>
        public Vector2[][] SprayOfUnits(List<Vector2> inputVectors, Vector2 comingFrom, out Vector2[] arrowPos)
        {
            arrowPos = new Vector2[2];
            if (inputVectors.Count < 2)
                return null;

            float direction = -1f;

            List<Unit>[] selLine = new List<Unit>[3];

            Vector3 mouseVector = Ground.instance.groundCam.GetMouseVector();
            List<Unit> selected = new List<Unit>(Select.instance.selectedUnits);

            selLine[0] = selected.FindAll(x => x.Filter(Unit.UnitFilter.melee, false));
            selLine[1] = selected.FindAll(x => x.Filter(Unit.UnitFilter.ranged, false));
            selLine[2] = selected.FindAll(x => x.Filter(Unit.UnitFilter.vehicle, false));


            List<Vector2>[] positions = new List<Vector2>[3];


            int perpIndex = 0;
            // With at least two points, midPoint - 1 is always a valid index.
            int midPoint = inputVectors.Count / 2;

            arrowPos[0] = inputVectors[midPoint];
            arrowPos[1] = inputVectors[midPoint] + Vector2.Perpendicular(inputVectors[midPoint] - inputVectors[midPoint - 1]);
            // direction becomes 1 when the perpendicular from the middle point leads toward
            // comingFrom. Extra ranks and the arrow tip are then placed on the side facing the
            // selection centre.
            if (Vector2.Distance(comingFrom, arrowPos[0]) > Vector2.Distance(comingFrom, arrowPos[1]))
                direction = 1f;
            arrowPos[1] = inputVectors[midPoint] + Vector2.Perpendicular(inputVectors[midPoint] - inputVectors[midPoint - 1]) * direction;

            for (int s = 0; s < 3; s++)
            {
                positions[s] = new List<Vector2>();
                if (selLine[s].Count == 0)
                    continue;

                int unitDone = 0;

                // With more units than path points, whole ranks of every point are filled.
                // Example: 25 units on 10 points fill 2 ranks (20 units). The other 5 go on the
                // next rank at indices mid, mid-1, mid+1, mid-2, mid+2, which is 5, 4, 6, 3, 7.
                if (selLine[s].Count > inputVectors.Count)
                {
                    int numPerLine = selLine[s].Count / inputVectors.Count;
                    bool full = false;

                    int perLine = inputVectors.Count / numPerLine;

                    for (int j = perpIndex; j < perpIndex + numPerLine; j++)
                    {
                        for (int i = 0; i < inputVectors.Count; i++)
                        {
                            Vector2 toAdd = inputVectors[i];
                            // Vector2.Perpendicular does not normalise, so the rank spacing equals
                            // the local segment length, about minSprayDist. The first point uses
                            // its next neighbour with a flipped sign, keeping the same side as the
                            // others.
                            if (i == 0)
                                toAdd -= Vector2.Perpendicular(inputVectors[i] - inputVectors[i + 1]) * j * direction;
                            else
                                toAdd += Vector2.Perpendicular(inputVectors[i] - inputVectors[i - 1]) * j * direction;
                            positions[s].Add(toAdd);

                            unitDone++;
                            if (unitDone >= selLine[s].Count)
                            {
                                full = true;
                                break;
                            }
                        }
                        if (full)
                            break;
                    }

                    // An exactly filled group leaves one empty rank before the next group. A group
                    // with leftovers leaves one empty rank after its leftover rank.
                    perpIndex += numPerLine;
                    if (unitDone >= selLine[s].Count)
                        perpIndex++;
                    else
                    {
                        int fw = 0;
                        for (int i = unitDone; i < selLine[s].Count; i++)
                        {
                            int index = midPoint + fw;
                            Vector2 toAdd = inputVectors[index];
                            if (index == 0)
                                toAdd -= Vector2.Perpendicular(inputVectors[index] - inputVectors[index + 1]) * perpIndex * direction;
                            else
                                toAdd += Vector2.Perpendicular(inputVectors[index] - inputVectors[index - 1]) * perpIndex * direction;
                            positions[s].Add(toAdd);

                            if (fw >= 0)
                                fw++;
                            fw = -fw;
                        }

                        perpIndex += 2;
                    }
                }
                else
                {
                    // With no more units than points, the units are spread along the path. The
                    // first goes at the start, and one is added each time the counter reaches
                    // space, which is just under points per unit.
                    positions[s].Add(inputVectors[0] + Vector2.Perpendicular(inputVectors[1] - inputVectors[0]) * perpIndex * direction);

                    // Example: 10 points and 4 units give space 2.499. Units land at indices 0, 3,
                    // 5 and 8, and the last is moved to the end, giving 0, 3, 5, 9.
                    float space = (float)inputVectors.Count / selLine[s].Count - .001f;
                    float rem = 0f;

                    for (int j = 1; j < inputVectors.Count; j++)
                    {
                        rem++;
                        if (rem >= space)
                        {
                            Vector2 toAdd = inputVectors[j];
                            toAdd += Vector2.Perpendicular(inputVectors[j] - inputVectors[j - 1]) * perpIndex * direction ;
                            positions[s].Add(toAdd);

                            unitDone++;
                            if (unitDone > selLine[s].Count)
                                break;

                            rem -= space;
                        }
                    }

                    // The last position is always replaced by the path's end. A group of one unit
                    // therefore lands at the end of the path, not at its start.
                    positions[s][positions[s].Count - 1] = inputVectors[inputVectors.Count - 1] + Vector2.Perpendicular(inputVectors[inputVectors.Count - 1] - inputVectors[inputVectors.Count - 2]) * perpIndex * direction;

                    // Every spread group moves the next group two ranks further out.
                    perpIndex += 2;
                }


            }

            Vector2[][] lines = new Vector2[3][] ;

            for (int i = 0; i < 3; i++)
            {
                lines[i] = positions[i].ToArray();
            }

            return lines;
        }

        private void GroupSelections()
        {
            // Left Alt with 1 to 4 (acting on key release) stores the selection as a group.
            // Without Left Alt the same keys recall it.
            if (Input.GetKey(KeyCode.LeftAlt))
            {
                if (Input.GetKeyUp(KeyCode.Alpha1))
                    SetGroupSelection(0);
                if (Input.GetKeyUp(KeyCode.Alpha2))
                    SetGroupSelection(1);
                if (Input.GetKeyUp(KeyCode.Alpha3))
                    SetGroupSelection(2);
                if (Input.GetKeyUp(KeyCode.Alpha4))
                    SetGroupSelection(3);
            }
            else
            {
                if (Input.GetKeyUp(KeyCode.Alpha1))
                    SelectGroupSelection(0);
                if (Input.GetKeyUp(KeyCode.Alpha2))
                    SelectGroupSelection(1);
                if (Input.GetKeyUp(KeyCode.Alpha3))
                    SelectGroupSelection(2);
                if (Input.GetKeyUp(KeyCode.Alpha4))
                    SelectGroupSelection(3);
            }
        }

        public void SetGroupSelection(int keyNum)
        {
            if (Select.instance.selectedUnits.Count == 0)
                return;
            // Groups are kept as unit IDs in sim data, not as references. An empty selection
            // returns earlier and leaves the stored group unchanged.
            simManager.sim.simData.selectGroups[keyNum].Clear();
            foreach (Unit u in Select.instance.selectedUnits)
                simManager.sim.simData.selectGroups[keyNum].Add(u.ID);

            Sound.instance.PlayUnitConfirmation();
        }

        public void SelectGroupSelection(int keyNum)
        {
            if (simManager.sim.simData.selectGroups[keyNum].Count == 0)
                return;
            // An empty group returns before this point and keeps the current selection. Otherwise
            // the selection is replaced by the group's units that still exist, are alive and are
            // not seated crew. Stale IDs stay stored but are skipped.
            Select.instance.ClearUnitSelection();
            foreach (int u in simManager.sim.simData.selectGroups[keyNum])
            {
                Unit unit = GetUnit(u);
                if (unit != null && unit.Health() > 0f && !unit.IsSeatedCrew())
                    Select.instance.AddUnitToSelection(unit, false);
            }

            Select.instance.unitMenu.ShowInfo();
            Ground.instance.unitSpawner.ChangeUnderlineOverlay();
            Sound.instance.PlayUnitSelection();
        }

        /// <summary>
        /// A driver without a workplace qualifies when a listed vehicle's blueprint names its type
        /// as driver. A driver with a workplace qualifies only when that workplace allows the
        /// vehicle type as a worker. The first match returns true.
        /// </summary>
        public bool VehiclesDrivenBy(Unit.Type[] vehicles, Unit driver)
        {
            for (int i = 0; i < vehicles.Length; i++)
            {
                Building workplace = driver.GetWorkplace();
                if (workplace == null)
                {
                    if (blueprints[(int)vehicles[i]].driverTypes.Contains(driver.type))
                        return true;
                }
                else if (workplace.GetBlueprint().allowedWorkers.Contains(vehicles[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds up the stored amounts of every enabled material slot, whatever the material, and
        /// compares the total with HireCost.
        /// </summary>
        public bool HireReady(StorageBuilding workOfice)
        {
            int have = 0;
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (workOfice.storage.enabled[i])
                    have += workOfice.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
            }

            return have >= HireCost();
        }

        public int HireCost()
        {
            // Example: a ResourceNeed of 3 with baseHirePrice 10 gives a cost of 30.
            return House.ResourceNeed() * baseHirePrice;
        }

        public Mesh[] noWeaponSelectors;
        public Mesh[] meleeSelectors;
        public Mesh[] rangedSelectors;

        /// <summary>
        /// Shader property IDs are looked up once and cached, so renderers can set health and
        /// transparency values without string lookups.
        /// </summary>
        public static int hBarName = Shader.PropertyToID("_Health");
        public static int selectedName = Shader.PropertyToID("_Transparency");
        /// <summary>
        /// Static one-shot flag. Update clears it the first frame it sees it set, and that frame
        /// issues no command.
        /// </summary>
        public static bool suspendCommand = false;

        #region Mouse commands

        /// <summary>
        /// Screen position at button press, compared with the release position to tell a click from
        /// a drag. rmbDown holds the matching ground point that starts a line formation.
        /// </summary>
        private Vector3 screenDownVec = Vector3.zero;
        private Vector3 rmbDown;

        #endregion

        /// <summary>
        /// Seconds left of the formation cooldown. It is set to 0.75 by GoToLineFormation, reduced
        /// in Update and checked by SendUnits.
        /// </summary>
        private float dontClusterLine = 0.0f;

        /// <summary>
        /// Number of the active context command, starting at 1. It is wrapped back to 1 whenever it
        /// exceeds the multiOptions counted in the last GroundInteract pass.
        /// </summary>
        public int multiOptionsSelected = 1;
        public int multiOptions = 0;

        #region Various path pro ways
        /// <summary>
        /// Shared long path for the current group order, or null. unitBufferLong lists the units
        /// allowed to follow it. Both are rebuilt in every group call to SendUnits.
        /// </summary>
        private LongPathfinder pathBufferLong;
        private List<Unit> unitBufferLong = new List<Unit>();

        /// <summary>
        /// Ground points sampled along the current spray drag, spaced about minSprayDist apart. The
        /// list is cleared on each new button press.
        /// </summary>
        private List<Vector2> sprayVecs = new List<Vector2>();
        public static float minSprayDist = 0.4f;

        /// <summary>
        /// Scales the scatter radius in SendUnits. A larger value packs a group more tightly around
        /// the target.
        /// </summary>
        public static float maxUnitsOnTile = 40f;

        #endregion

        #region Group lineup

        /// <summary>
        /// Sideways spacing between slots in a line formation, and the depth step between ranks,
        /// which is doubled by the backward offset.
        /// </summary>
        public static float unitSpacingInLine = 0.25f;

        #endregion

        #region Hire
        /// <summary>
        /// Multiplied by House.ResourceNeed() to give HireCost.
        /// </summary>
        public static int baseHirePrice = 10;

        #endregion
    }
}
