/*
 * Runs the player's building placement and demolition mode. Init makes one ghost per building
 * type, with colliders off and a green material, and fills the category menus with construct
 * items. Assigning constructType picks which ghost follows the cursor. Each Update then checks the
 * hovered tile against that blueprint's rules, tints the ghost and sets the cursor, and on mouse
 * release places one building or every tile collected in starObjects. Ctrl-click copies a
 * building's type, and for storages its per-material limits, into doubleBlimits and doubleBenabled
 * for the next placement. Demolish runs in place of placement while demolishing is set and no type
 * is chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;
using System.Linq;

namespace Brinetor
{
    public class Construction : MonoBehaviour
    {
        /// <summary>
        /// Set in Init and read by other menus, such as ConstructionCategories, to stop demolition
        /// mode.
        /// </summary>
        public static Construction instance;

        /// <summary>
        /// Values are cast to int to index subCategories, so the order of that array must match
        /// this enum.
        /// </summary>
        public enum ConstructionCategory { storage, road, wall, production, civic };

        public BuildingManager buildingManager;
        public Select select;
        /// <summary>
        /// Tile radius used both to assign workers to a new building and to count available
        /// housekeepers in the cursor info.
        /// </summary>
        public static int searchForWorkersDistance = 60;

        public GameObject[] subCategories;
        public GameObject productionFilter;
        public GameObject productionFilterItemPrefab;
        public GameObject categories;
        public GameObject cancelButton;
        public GameObject constructItemPrefab;
        public GameObject startGame;

        public GroundMarks groundMarks;

        public Transform ghostMaster;
        public Transform line;

        public GroundCamera groundCamera;

        /// <summary>
        /// Tile where a valid left press started a line drag. An x of -1 means no drag is in
        /// progress; it is reset on every mouse release.
        /// </summary>
        Point mpDown = new Point(-1, -1);
        /// <summary>
        /// Last tile the ground marks were drawn for, so the marks are redrawn only when the cursor
        /// reaches a new tile.
        /// </summary>
        Point lastMarksShownAt = new Point(-1, -1);

        /// <summary>
        /// Indexed by (int)Building.Type. Slot 0 is never filled, because Init starts at 1, so code
        /// that walks the array must skip nulls.
        /// </summary>
        public BuildingObject[] allGhosts;

        public BuildingObject ghost;

        public Material greenMat;
        public Material redMat;

        bool _demolishing;
        Building.Type _constructType;

        /// <summary>
        /// Seconds since the cursor info text was last rebuilt; Update rebuilds it only after 0.5
        /// seconds have passed.
        /// </summary>
        float searchTime;
        float unlockWorkerSearch;

        /// <summary>
        /// ConstructionMenu.instance must already be set, because Init writes its
        /// productionBuildings and productionFilter arrays. Init must run before Update, which
        /// reads allGhosts and ghost.
        /// </summary>
        public void Init()
        {
            instance = this;

            allGhosts = new BuildingObject[Utils.NumOfBuildingTypes()];

            // Each ghost is a fresh instance of the first prefab in that blueprint's object pool,
            // parented under ghostMaster.
            for (int i = 1; i < Utils.NumOfBuildingTypes(); i++)
            {
                //populate allGhosts array
                GameObject tempGhost = Instantiate(buildingManager.blueprints[i].objectPool.prefabs[0], ghostMaster);
                // Colliders are turned off so the ghost takes no part in physics or collider hits
                // while it follows the cursor.
                foreach (Collider collider in tempGhost.GetComponentsInChildren<Collider>())
                {
                    collider.enabled = false;
                }
                allGhosts[i] = tempGhost.GetComponent<BuildingObject>();
                allGhosts[i].meshRenderer.material = greenMat;
                allGhosts[i].isGhost = true;
            }

            //Split construction menu into categories
            for (int i = 0; i < buildingManager.orderOfStorages.Count; i++)
            {
                InitConstrIcon(buildingManager.orderOfStorages[i], subCategories[(int)ConstructionCategory.storage].transform);
            }

            for (int i = 0; i < buildingManager.orderOfRoad.Count; i++)
            {
                InitConstrIcon(buildingManager.orderOfRoad[i], subCategories[(int)ConstructionCategory.road].transform);
            }

            for (int i = 0; i < buildingManager.orderOfWalls.Count; i++)
            {
                InitConstrIcon(buildingManager.orderOfWalls[i], subCategories[(int)ConstructionCategory.wall].transform);
            }

            //Preset production building filter
            ConstructionMenu.instance.productionBuildings = new ConstructItem[buildingManager.orderOfProduction.Count];

            for (int i = 0; i < buildingManager.orderOfProduction.Count; i++)
            {
                ConstructionMenu.instance.productionBuildings[i] = InitConstrIcon(buildingManager.orderOfProduction[i], subCategories[(int)ConstructionCategory.production].transform);
            }

            //Civic

            for (int i = 0; i < buildingManager.orderOfCivic.Count; i++)
            {
                InitConstrIcon(buildingManager.orderOfCivic[i], subCategories[(int)ConstructionCategory.civic].transform);
            }

            //preset production filter menu
            ConstructionMenu.instance.productionFilter = new ConstrFilterMatItem[MatManager.NumOfMatTypes()];


            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                ConstrFilterMatItem matItem = Instantiate(productionFilterItemPrefab, productionFilter.transform).GetComponent<ConstrFilterMatItem>();

                Mats.Type type = MatManager.instance.matOrder[i];
                matItem.type = type;

                matItem.image.sprite = MatManager.instance.blueprints[(int)type].icon;
                // The untranslated name is kept as originalText, while the text that is shown is
                // set to the name that is already translated.
                matItem.popup.originalText = MatManager.instance.blueprints[(int)type].nameSingular;
                matItem.popup.SetPopupTextDontTranslate(MatManager.instance.blueprints[(int)type].TranslatedNameSingular());


                ConstructionMenu.instance.productionFilter[i] = matItem;
            }

            // No ghost is visible until a construction type is chosen.
            HideAllGhosts();
        }

        /// <summary>
        /// Returns null, and creates no item, when the game is a demo and the blueprint is not
        /// marked as in the demo. Callers must allow for null entries.
        /// </summary>
        ConstructItem InitConstrIcon(Building.Type type, Transform parent)
        {
            if (GameManager.instance.isDemo)
            {
                if (!BuildingManager.instance.blueprints[(int)type].isInDemo)
                {
                    return null;
                }
            }

            ConstructItem item = Instantiate(constructItemPrefab, parent).GetComponent<ConstructItem>();
            item.Fill(buildingManager.blueprints[(int)type]);
            return (item);
        }

        /// <summary>
        /// Refills every existing construct item from its blueprint. Every child of every
        /// subcategory must carry a ConstructItem.
        /// </summary>
        public void FillConstructionMenu()
        {
            for (int i = 0; i < subCategories.Length; i++)
            {
                for (int q = 0; q < subCategories[i].transform.childCount; q++)
                {
                    ConstructItem item = subCategories[i].transform.GetChild(q).GetComponent<ConstructItem>();
                    item.Fill(buildingManager.blueprints[(int)item.buildingType]);
                }
            }
        }

        /// <summary>
        /// Setting this to true first clears constructType to none, which hides the ghosts, clears
        /// the marks and returns the line ghosts. Setting it to false only clears the flag.
        /// </summary>
        public bool demolishing
        {
            get { return _demolishing; }
            set
            {
                if (value) //start demolishing
                {
                    constructType = Building.Type.none;
                }

                _demolishing = value;
            }
        }

        /// <summary>
        /// Per-material storage limits and enabled flags copied by the eyedropper and applied to
        /// the next storage building placed. Null means nothing has been copied.
        /// </summary>
        int[] doubleBlimits;
        bool[] doubleBenabled;


        /// <summary>
        /// Assigning a building type shows its ghost and leaves demolition mode. Assigning none
        /// tears down every construction preview.
        /// </summary>
        public Building.Type constructType
        {
            get { return _constructType; }
            set
            {
                // Cleared before the equality check, so even choosing the same type again drops
                // copied limits. The eyedropper therefore assigns the type first and fills these
                // arrays afterwards.
                doubleBlimits = null;

                if (_constructType == value) { return; }

                _constructType = value;

                // Leaving construction hides the ghosts and marks, hides the demolish-mode objects
                // and returns every line-preview ghost to its pool.
                if (_constructType == Building.Type.none)
                {
                    HideAllGhosts();

                    groundMarks.Clear();

                    foreach (GameObject go in hideOnDemolishMode)
                    {
                        go.SetActive(false);
                    }

                    for (int i = line.childCount - 1; i >= 0; i--)
                    {
                        line.GetChild(i).GetComponent<BuildingObject>().objectPool.Return(line.GetChild(i).gameObject);
                    }
                    return;
                }
                //Start Construction

                HideAllGhosts();

                ghost = allGhosts[(int)_constructType];
                ghost.gameObject.SetActive(true);

                // The backing field is written directly; the demolishing property setter only adds
                // work when it is set to true.
                _demolishing = false;

                return;
            }
        }

        /// <summary>
        /// Null checks cover slot 0 and any type whose ghost was never made.
        /// </summary>
        public void HideAllGhosts()
        {
            for (int i = 0; i < allGhosts.Length; i++)
            {
                if (allGhosts[i] != null)
                {
                    allGhosts[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears the type first, which tears down the previews, then the demolition flag.
        /// </summary>
        public void CancelConstruction()
        {
            constructType = Building.Type.none;
            demolishing = false;

            doubleBlimits = null;
            return;
        }

        /// <summary>
        /// Caches whether the category bar is shown, so SetActive runs only when the state changes.
        /// </summary>
        bool activeCategories = false;
        private void OnEnable()
        {
            activeCategories = categories.activeSelf;
        }

        /// <summary>
        /// Each frame aborts, demolishes or constructs. While constructing it checks the hovered
        /// tile, updates the ghost and cursor, places on release, handles cancel keys and refreshes
        /// the cursor info text.
        /// </summary>
        private void Update()
        {
            // Any selection, the start screen, or the intro before the digging tech is unlocked
            // cancels construction on every frame and hides the category bar.
            if (select.selectedBuilding != null || select.selectedResource != null || select.selectedEnemy != null || select.selectedUnits.Count > 0 || startGame.activeSelf || SimManager.instance.sim.simData.isIntro && !SimManager.instance.sim.simData.tech[(int)Tech.TechType.digging])
            {
                CancelConstruction();

                if (activeCategories){ categories.SetActive(false); }
                activeCategories = false;

                foreach (GameObject go in hideOnDemolishMode)
                {
                    go.SetActive(false);
                }

                return;
            }

            // While areas are being populated, the rest of Update is skipped in builds but still
            // runs in the editor.
            if (Areas.populatingAreas && !Application.isEditor)
            {
                return;
            }

            if (!activeCategories) { categories.SetActive(true); }
            activeCategories = true;

            cancelButton.SetActive(constructType != Building.Type.none || demolishing);

            //if not constructing just return
            if (constructType == Building.Type.none)
            {
                // Outside construction no line points may remain pending.
                starObjects.Clear();
                if (demolishing)
                {
                    Demolish();
                }
                return;
            }

            Point mp = groundCamera.GetMousePoint();

            Biome biomeBlueprint;
            BuildingBlueprint _ghostBpt;
            bool isLine;
            bool _available;
            Building buildingOnTile;


            bool isDropper = false;
            // The eyedropper is off during the intro. A Ctrl-click on a building copies its type,
            // and returns at once so the same click is not also read as a placement.
            if (!SimManager.instance.sim.simData.isIntro)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))//eyedropper
                {
                    isDropper = true;

                    if (Input.GetMouseButtonDown(0))
                    {
                        Building eyeDropBuilding = buildingManager.GetBuilding(mp, false);
                        if (eyeDropBuilding != null)
                        {
                            constructType = eyeDropBuilding.type;
                            if (eyeDropBuilding is StorageBuilding)
                            {
                                StorageBuilding sb = eyeDropBuilding as StorageBuilding;
                                doubleBlimits = new int[MatManager.NumOfMatTypes()];
                                doubleBenabled = new bool[doubleBlimits.Length];
                                for (int i = 0; i < doubleBlimits.Length; i++)
                                {
                                    doubleBlimits[i] = sb.storage.GetLimit(i);
                                    doubleBenabled[i] = sb.storage.enabled[i];
                                }
                            }
                            return;
                        }
                    }
                }
            }



            // Snaps the ghost to the hovered tile's centre by adding halfVec to the tile's corner
            // position.
            ghost.transform.position = Grid.PointToVec3(mp) + Utils.halfVec;

            biomeBlueprint = Grid.instance.GetBiome(mp);

            _ghostBpt = buildingManager.blueprints[(int)_constructType];
            // Roads and walls are line types; they use star objects and may be placed over
            // existing buildings.
            isLine = _ghostBpt.functionRoad || _ghostBpt.functionWall;

            // The checks below can only clear _available, never set it again. Several also write
            // CursorInfo.forceString, and a later message overwrites an earlier one: with both
            // clay and trees missing, "No trees!" is shown.
            _available = true;

            buildingOnTile = buildingManager.GetBuilding(mp, false);

            if (_ghostBpt.buildOnEdge != Biome.BiomeType.none)
            {
                // The edge test is made on mp shifted by Grid.offSet, the coordinate space the
                // Grid queries use here.
                if (!Grid.instance.Surrounded4ByAny(mp + Grid.instance.offSet, (byte)_ghostBpt.buildOnEdge))
                {
                    _available = false;
                }
            }

            if (_ghostBpt.buildInRiver)
            {
                if (!Grid.instance.IsNarrowRiver(mp + Grid.instance.offSet))
                {
                    _available = false;
                }
            }

            // The allowed radius is the serviceReach of the required building type. Each building
            // found is checked again with Point.Distance, and when the blueprint asks for it, it
            // must also have open status.
            if (_ghostBpt.buildOnlyInRangeOf != Building.Type.none)
            {
                int range = buildingManager.blueprints[(int)_ghostBpt.buildOnlyInRangeOf].serviceReach;
                Building[] buildings = buildingManager.FindBuildingsInRange(mp, range, _ghostBpt.buildOnlyInRangeOf);

                if (_ghostBpt.buildOnlyInRangeOfMustBeOpen)
                {
                    if (!buildings.Any(x => (x.status == Building.Status.open && Point.Distance(mp, x.point) <= range)))
                    {
                        CursorInfo.forceString = Localize.Translate("Must be built near constructed {0}", buildingManager.blueprints[(int)_ghostBpt.buildOnlyInRangeOf].TranslatedNameSingular());
                        _available = false;
                    }
                }

                else
                {
                    if (!buildings.Any(x => (Point.Distance(mp, x.point) <= range)))
                    {
                        CursorInfo.forceString = Localize.Translate("Must be built near {0}", buildingManager.blueprints[(int)_ghostBpt.buildOnlyInRangeOf].TranslatedNameSingular());
                        _available = false;
                    }
                }
            }


            // An occupied tile blocks placement unless the blueprint can replace that building
            // type. Roads skip this test entirely.
            if (buildingOnTile != null && !_ghostBpt.canReplace.Contains(buildingOnTile.type) && !_ghostBpt.functionRoad)
            {
                _available = false;
            }

            // A biome the blueprint does not allow blocks placement, except for line types over an
            // existing building.
            if (biomeBlueprint != null && !_ghostBpt.BiomeIsAllowed(biomeBlueprint.type))
            {
                if (!isLine || buildingOnTile == null)
                {
                    _available = false;
                }
            }
            
            // Runs only while the tile is still valid. Another city hall closer than twice
            // serviceReach blocks it: with a reach of 10, a hall 19 tiles away blocks and one 20
            // tiles away does not. The search covers five area sizes.
            if (_ghostBpt.functionCityHall & _available)
            {
                foreach (Building bld in BuildingManager.instance.FindBuildingsInRange(mp, Area.areaSize * 5, Building.Type.cityHall))
                {
                    if (Point.Distance(bld.point, mp) < _ghostBpt.serviceReach * 2)
                    {
                        CursorInfo.forceString = Localize.Translate("Too close to another city hall!");
                        _available = false;
                        break;
                    }
                }

                if (SimManager.instance.sim.areas.NumOfHouses(mp, _ghostBpt.serviceReach) == 0)
                {
                    CursorInfo.forceString = Localize.Translate("No houses!");
                    _available = false;
                }

                // Index 0 is checked as clay and index 1 as trees. The info text later reads
                // indexes 2 and 3 as stone and waste.
                bool[] available = CityHallBuilding.AvailableResources(mp);

                if (available[0] == false)
                {
                    CursorInfo.forceString = Localize.Translate("No clay!");
                    _available = false;
                }

                if (available[1] == false)
                {
                    CursorInfo.forceString = Localize.Translate("No trees!");
                    _available = false;
                }
            }

            if (_ghostBpt.functionRefugeeCamp & _available)
            {
                foreach (Building bld in BuildingManager.instance.FindBuildingsInRange(mp, Area.areaSize * 15, Building.Type.refugeeCamp))
                {
                    // Camps closer than 2 * serviceReach + 1 block placement: with a reach of 3,
                    // any camp within 6 tiles blocks and one 7 tiles away does not.
                    if (Point.Distance(bld.point, mp) < _ghostBpt.serviceReach * 2 + 1)
                    {
                        CursorInfo.forceString = Localize.Translate("Too close to another refugee camp!");
                        _available = false;
                        break;
                    }
                }
            }



            if (mp != lastMarksShownAt) {
                groundMarks.ShowConstructionMarks(mp, _ghostBpt.type);
                lastMarksShownAt = mp;
            }

            // With the eyedropper held, the cursor shows dropper over a building and dropperOFF
            // over an empty tile, whether or not the tile is valid.
            if (_available)
            {
                if (isDropper)
                {
                    if (buildingOnTile == null)
                    {
                        GameCursor.instance.cursorType = GameCursor.CursorType.dropperOFF;
                    }
                    else
                    {
                        GameCursor.instance.cursorType = GameCursor.CursorType.dropper;
                    }
                    
                }
                else
                {
                    GameCursor.instance.cursorType = GameCursor.CursorType.construct;
                }

                // A valid line tile resets starObjects to just that tile, so a click without a
                // drag places one piece there.
                if (isLine)
                {
                    ghost.UpdateStarObjects(mp, _ghostBpt);
                    starObjects.Clear();
                    starObjects.Add(mp);
                }

                // Road ghosts are never tinted; other ghosts turn green here and red when the tile
                // is invalid.
                if (!_ghostBpt.functionRoad && ghost.meshRenderer != null)
                {
                    ghost.meshRenderer.material = greenMat;
                }

                if (_ghostBpt.functionBridge)
                {
                    ghost.OrientBridge(mp);
                }

                if (_ghostBpt.buildOnEdge != Biome.BiomeType.none)
                {
                    ghost.OrientOnEdge(mp, _ghostBpt.buildOnEdge);
                }
            }
            else
            {
                if (isDropper)
                {
                    if (buildingOnTile == null)
                    {
                        GameCursor.instance.cursorType = GameCursor.CursorType.dropperOFF;
                    }
                    else
                    {
                        GameCursor.instance.cursorType = GameCursor.CursorType.dropper;
                    }

                }
                else
                {
                    GameCursor.instance.cursorType = GameCursor.CursorType.noPassage;
                }

                // On an invalid tile the star objects are hidden, but starObjects keeps whatever
                // it already holds.
                if (isLine)
                {
                    ghost.HideAllStarObjects();
                }

                if (!_ghostBpt.functionRoad && ghost.meshRenderer != null)
                {
                    ghost.meshRenderer.material = redMat;
                }
            }
            
            // A drag starts only on a valid left press that is not over the UI and not in
            // eyedropper mode.
            if (Input.GetMouseButtonDown(0) & _available && !isDropper && !MouseOverUI.IsMouseOverUI())
            {
                mpDown = groundCamera.GetMousePoint();
            }

            ConstructPathfinder constructPathfinder = null;

            // For line construction, the tiles from the press point to the cursor come from
            // ConstructPathfinder using ground movement. The start tile is inserted at the front,
            // and the chain is previewed only when the result holds more than two tiles.
            if (_ghostBpt.constructInLine && mpDown.x > -1)
            {
                constructPathfinder = new ConstructPathfinder(mpDown, mp, UnitBlueprint.MovementType.ground, 2048);
                constructPathfinder.path.Insert(0, mpDown);

                if (constructPathfinder.path.Count > 2)
                {
                    starObjects.Clear();
                    starObjects.AddRange(constructPathfinder.path);

                    for (int i = 0; i < constructPathfinder.path.Count; i++)
                    {
                        // Line ghosts are taken from the blueprint's pool only when there are more
                        // path tiles than children, and are reused on later frames.
                        if (line.childCount <= i)
                        {
                            _ghostBpt.objectPool.Request(line).GetComponent<BuildingObject>().isGhost = true;
                        }

                        Transform child = line.GetChild(i);

                        child.gameObject.SetActive(true);
                        child.transform.position = Grid.PointToVec3(constructPathfinder.path[i]) + Utils.halfVec;
                        child.GetComponent<BuildingObject>().UpdateStarObjects(constructPathfinder.path[i], _ghostBpt);
                    }

                    // Children past the path are turned off rather than returned, so they can be
                    // reused while the drag goes on.
                    for (int i = constructPathfinder.path.Count - 1; i < line.childCount; i++)
                    {
                        line.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }


            // Once line points are pending, placement goes ahead whatever the hovered tile check
            // found; each point's biome is checked again below.
            if (_ghostBpt.constructInLine && starObjects.Count > 0)
            {
                _available = true;
            }


            // Placement happens on left release. Refugee tents and fields are placed on every
            // frame the button is held, which lets them be painted.
            if ((Input.GetMouseButtonUp(0) || (Input.GetMouseButton(0) && (_constructType == Building.Type.refugeeTent || _constructType == Building.Type.field))) &  _available && !isDropper && !MouseOverUI.IsMouseOverUI())
            {
                RectTransformRearranger.redraw = true;

                // Each pending point is built if its biome is allowed or is a tree. A wall over a
                // replaceable road becomes the matching gate, and a road over a palisade or
                // concrete wall also becomes that wall's gate.
                if (_ghostBpt.constructInLine && starObjects.Count > 0)
                {
                    foreach (Point p in starObjects)
                    {
                        Biome biome = Grid.instance.GetBiome(p);
                        if (biome != null)
                        {
                            Building.Type type = _constructType;
                            if (_ghostBpt.BiomeIsAllowed(biome.type) || biome.type == Biome.BiomeType.tree)
                            {
                                #region Destroy important buildings on road / wall towers, homes, gates
                                //Find buildings that we need to replace
                                if (_constructType == Building.Type.palisade || _constructType == Building.Type.concreteWall)
                                {
                                    Building existing = buildingManager.GetBuilding(p, false);

                                    if (existing != null && existing.type != _constructType && _ghostBpt.canReplace.Contains(existing.type))
                                    {
                                        // The replaced building is removed from the spawner at
                                        // once but queued in buildingsToDestroy for the simulation
                                        // to remove.
                                        Ground.instance.buildingSpawner.Remove(p);
                                        SimManager.instance.sim.buildingsToDestroy.Add(existing);

                                        if (existing.GetBlueprint().functionRoad)
                                        {
                                            if (_constructType == Building.Type.palisade)
                                            {
                                                type = Building.Type.palisadeGate;
                                            }
                                            if (_constructType == Building.Type.concreteWall)
                                            {
                                                type = Building.Type.concreteGate;
                                            }
                                        }
                                    }
                                }

                                if (_constructType == Building.Type.road || _constructType == Building.Type.gravelRoad)
                                {
                                    Building existing = buildingManager.GetBuilding(p, false);

                                    if (existing != null && existing.type != _constructType && _ghostBpt.canReplace.Contains(existing.type))
                                    {
                                        Ground.instance.buildingSpawner.Remove(p);
                                        SimManager.instance.sim.buildingsToDestroy.Add(existing);

                                        if (existing.type == Building.Type.palisade)
                                        {
                                            type = Building.Type.palisadeGate;
                                        }
                                        if (existing.type == Building.Type.concreteWall)
                                        {
                                            type = Building.Type.concreteGate;
                                        }
                                    }
                                }
                                #endregion

                                // Trees are cleared to arid ground before the line piece is added.
                                if (biome.type == Biome.BiomeType.tree)
                                {
                                    Diffs.Diff(p, Biome.BiomeType.arid);
                                    Ground.instance.environs.DiffChanged(p);
                                }

                                Building bld = buildingManager.AddBuilding(p, type);
                                // Only buildings that AddBuilding actually returns are spawned and
                                // counted in buildingsBuilt.
                                if (bld != null)
                                {
                                    Ground.instance.buildingSpawner.SpawnBuilding(bld);

                                    SimManager.instance.sim.simData.buildingsBuilt++;
                                }
                            }
                        }
                        
                    }
                }
                else
                {
                    Building bld;
                    Building existing = buildingManager.GetBuilding(mp, false);

                    Building.Type type = _constructType;

                    // A single placement clears a tree to arid ground unless the blueprint leaves
                    // trees standing.
                    if (Grid.instance.GetBiome(mp).type == Biome.BiomeType.tree && !_ghostBpt.leaveTreeStanding)
                    {
                        Diffs.Diff(mp, Biome.BiomeType.arid);
                        Ground.instance.environs.DiffChanged(mp);
                    }

                    // Any replaceable building is removed. When the new building is a palisade or
                    // concrete wall, it becomes the matching gate, whatever type was replaced.
                    if (existing != null && _ghostBpt.canReplace.Contains(existing.type))
                    {
                        Ground.instance.buildingSpawner.Remove(mp);
                        SimManager.instance.sim.buildingsToDestroy.Add(existing);

                        if (_constructType == Building.Type.palisade)
                        {
                            type = Building.Type.palisadeGate;
                        }
                        if (_constructType == Building.Type.concreteWall)
                        {
                            type = Building.Type.concreteGate;
                        }
                    }

                    bld = buildingManager.AddBuilding(mp, type);

                    if (bld != null)
                    {
                        SimManager.instance.sim.simData.buildingsBuilt++;
                        Ground.instance.buildingSpawner.SpawnBuilding(bld);

                        // Buildings with worker capacity, walls excepted, get workers found within
                        // searchForWorkersDistance right away. A null result assigns no one.
                        if (bld.GetBlueprint().workerCapacity > 0 && !bld.GetBlueprint().functionWall)
                        {
                            Unit[] units = SimManager.instance.sim.areas.FindWorkers(mp, searchForWorkersDistance, bld);

                            if (units != null)
                            {
                                foreach (Unit worker in units)
                                {
                                    worker.SetWorkplace(bld);
                                }
                            }
                        }

                        // Limits copied by the eyedropper are applied to each storage placed until
                        // constructType is assigned again.
                        if (bld is StorageBuilding && doubleBlimits != null)
                        {
                            StorageBuilding sb = bld as StorageBuilding;

                            for (int i = 0; i < doubleBlimits.Length; i++)
                            {
                                sb.storage.enabled[i] = doubleBenabled[i];
                                sb.storage.ForceLimit(i, doubleBlimits[i]);
                            }

                        }
                    }
                }

                Sound.instance.PlayInterface(6);
            }

            // Runs after placement, so the drag chain has already been used before the start point
            // is reset and its ghosts are returned.
            if (Input.GetMouseButtonUp(0))
            {
                mpDown = new Point(-1, -1);

                for (int i = line.childCount - 1; i >= 0; i--)
                {
                    line.GetChild(i).GetComponent<BuildingObject>().objectPool.Return(line.GetChild(i).gameObject);
                }
            }

            if (Input.GetMouseButtonUp(1))
            {
                CancelConstruction();
            }

            // Escape while the left button is held cancels everything. Otherwise it only clears
            // the type, once per press through EscResponse.alreadyCalled, and turns selection back
            // on.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (Input.GetMouseButton(0)){CancelConstruction();}
                
                if (!EscResponse.alreadyCalled)
                {
                    constructType = Building.Type.none;
                    EscResponse.alreadyCalled = true;
                    select.enabled = true;
                }
                
            }

            //Show string with materials etc.
            searchTime += Time.deltaTime;
            unlockWorkerSearch += Time.deltaTime;

            //If the placement is valid and the tile we're pointing at is passable to ground units
            if ( _available && constructType != Building.Type.none && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, mp))
            {
                if (searchTime > 0.5f && lastSearch != mp)
                {
                    searchTime = 0;

                    List<string> strings = new List<string>();
                    infoString = "";
                    
                    // Housekeeper counts are shown only for buildings that want workers, and not
                    // for walls, depots or city halls.
                    if (_ghostBpt.defaultDesiredworkers > 0 && !_ghostBpt.functionWall && !_ghostBpt.functionDepot && !_ghostBpt.functionCityHall)
                    {
                        int workerForarea = SimManager.instance.sim.areas.NumOfWorkersInRange(mp, searchForWorkersDistance, _ghostBpt);
                        if (workerForarea == 0)
                        {
                            strings.Add(Localize.Translate("Warning! No available housekeepers!"));
                        }
                        else if (workerForarea == 1)
                        {
                            strings.Add(Localize.Translate("1 housekeeper available."));
                        }
                        else
                        {
                            strings.Add(string.Format(Localize.Translate("{0} housekeepers available."), workerForarea));
                        }
                    }
                    

                    List<int> missingRes = new List<int>();

                    // A material is listed as missing when the blueprint needs some of it at mp
                    // and no source is found within ActionConstruct.lookForMatRange.
                    for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
                    {
                        if (_ghostBpt.ConstructionMaterials(mp)[i] > 0 && SimManager.instance.sim.areas.LookForMaterial(mp, ActionConstruct.lookForMatRange, (Mats.Type)i, null).findResult == Areas.FindResult.notFound)
                        {
                            missingRes.Add(i);
                        }
                    }
                    

                    if (missingRes.Count > 0)
                    {
                        strings.Add(Localize.Translate("Missing materials:"));
                        foreach (int i in missingRes)
                        {
                            strings.Add("  " + MatManager.instance.blueprints[i].TranslatedNamePlural());
                        }
                    }

                    // City halls list each of the four checked resources under either available or
                    // missing, followed by the house count within serviceReach.
                    if (_ghostBpt.functionCityHall)
                    {
                        bool[] avail = CityHallBuilding.AvailableResources(mp);

                        string avRes = Localize.Translate("Available resources:");
                        if (avail[0]) { avRes += "  "+MatManager.instance.blueprints[(int)Mats.Type.clay].TranslatedNamePlural(); }
                        if (avail[1]) { avRes += "  "+MatManager.instance.blueprints[(int)Mats.Type.wood].TranslatedNamePlural(); }
                        if (avail[2]) { avRes += "  "+MatManager.instance.blueprints[(int)Mats.Type.stone].TranslatedNamePlural(); }
                        if (avail[3]) { avRes += "  "+MatManager.instance.blueprints[(int)Mats.Type.waste].TranslatedNamePlural(); }

                        strings.Add(avRes);

                        string missRes = Localize.Translate("Missing resources:");
                        if (!avail[0]) { missRes += "  " + MatManager.instance.blueprints[(int)Mats.Type.clay].TranslatedNamePlural(); }
                        if (!avail[1]) { missRes += "  " + MatManager.instance.blueprints[(int)Mats.Type.wood].TranslatedNamePlural(); }
                        if (!avail[2]) { missRes += "  " + MatManager.instance.blueprints[(int)Mats.Type.stone].TranslatedNamePlural(); }
                        if (!avail[3]) { missRes += "  " + MatManager.instance.blueprints[(int)Mats.Type.waste].TranslatedNamePlural(); }

                        strings.Add(missRes);

                        int numOfHouses = SimManager.instance.sim.areas.NumOfHouses(mp, _ghostBpt.serviceReach);

                        strings.Add(Localize.Translate("Number of houses:{0}", numOfHouses));
                    }

                    lastSearch = mp;


                    // Each line ends in a newline, the last one included.
                    if (strings.Count > 0)
                    {
                        string s = "";
                        for (int i = 0; i < strings.Count; i++)
                        {
                            s += strings[i] + "\n";
                        }
                        infoString = s;
                    }
                }
            }
            else
            {
                infoString = "";
            }

            // An empty infoString leaves any message set by the checks above in place.
            if (infoString != "")
            {
                CursorInfo.forceString = infoString;
            }
        }

        /// <summary>
        /// Switching on demolition clears the construction type through the demolishing setter and
        /// hides the demolish-mode objects.
        /// </summary>
        public void StartDemolishing()
        {
            demolishing = true;

            foreach (GameObject go in hideOnDemolishMode)
            {
                go.gameObject.SetActive(false);
            }
        }

        public void StopDemolishing()
        {
            demolishing = false;
        }

        /// <summary>
        /// The cursor shows demolish over a tree or a building and noPassage elsewhere. While the
        /// left button is held, trees are cleared and buildings demolished on every frame, so a
        /// drag demolishes a whole trail. Escape or right-click leaves the mode once per press.
        /// </summary>
        void Demolish()
        {
            GameCursor.CursorType cursorType = GameCursor.CursorType.noPassage;

            Point mp = groundCamera.GetMousePoint();

            Biome biome = Grid.instance.GetBiome(mp);

            if (biome != null)
            {
                if (biome.type == Biome.BiomeType.tree)
                {
                    cursorType = GameCursor.CursorType.demolish;

                    if (Input.GetMouseButton(0))
                    {
                        Diffs.Diff(mp, Biome.BiomeType.arid);
                        Ground.instance.environs.DiffChanged(mp);
                    }
                }
            }

            if (buildingManager.GetBuilding(mp, false) != null)
            {
                cursorType = GameCursor.CursorType.demolish;

                if (Input.GetMouseButton(0))
                {
                    buildingManager.Demolish(mp);
                }
            }

            GameCursor.instance.cursorType = cursorType;

            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonUp(1))
            {
                if (!EscResponse.alreadyCalled)
                {
                    demolishing = false;
                    EscResponse.alreadyCalled = true;
                    select.enabled = true;
                }
            }
        }

        /// <summary>
        /// Tiles that the next release will build for line construction. They are cleared on every
        /// frame while no type is chosen.
        /// </summary>
        public List<Point> starObjects = new List<Point>();

        /// <summary>
        /// Tile the cursor info was last built for; (-1, -1) means none yet.
        /// </summary>
        Point lastSearch = new Point(-1,-1);
        string infoString = "";

        /// <summary>
        /// Objects hidden when demolition starts, when the construction type becomes none, and on
        /// every frame Update cancels construction.
        /// </summary>
        public GameObject[] hideOnDemolishMode;
    }
}
