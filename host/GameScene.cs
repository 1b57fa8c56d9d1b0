/*
 * Builds the running game's object tree in code and drives its frames. Build first stops any
 * running sim through Unload, then makes an inactive holder for prefab templates and an inactive
 * scene root. Add parents each manager under the root, Prefab parents each template under the
 * holder, and Pool wraps one template in an ObjectPool. Inspector values come from the data files
 * through GameData, and blueprints and pools are set on the managers. Wire then fills empty
 * component references by type, and only after that is the root activated. Frame runs one engine
 * frame and then waits until the sim has finished any step that frame began.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Brinetor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds in code what the game's scene and prefabs held: one GameObject for each scene object
    /// the game's managers live on, the prefabs the pools instantiate as blank GameObjects with the
    /// components and child transforms the code looks up, and the inspector fields from src/Data.
    /// The game's own classes start the game (GameManager) once the player loop runs.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// The root of the current build. Add, Wire and Unload all work on it, so Build must have
        /// made it before any helper parents objects under it.
        /// </summary>
        static GameObject scene;
        /// <summary>
        /// The holder of prefab templates. Each Build makes a new one, and Unload destroys only the
        /// scene root, not this holder.
        /// </summary>
        static GameObject prefabs;

        /// <summary>
        /// The order of steps matters. Pools and blueprint arrays are set before each manager's
        /// Fill. GroundMarks is added before BuildGroundView looks it up by name. The UI's menus
        /// exist before BuildConstruction reads startGameMenu. Wire runs before the root is
        /// activated.
        /// </summary>
        public static void Build()
        {
            // Stops the previous sim and destroys the previous root before a new one takes its
            // place.
            Unload();
            EngineLoop.Reset();
            // Prefabs sit under an inactive holder: they never run, their copies do.
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            // Everything is made under an inactive root, filled, then woken at once, as a scene loads.
            scene = new GameObject("Scene");
            scene.SetActive(false);

            // Managers with nothing to set here are only added. Wire later fills any empty
            // component field on them, but only when the root holds exactly one component of that
            // field's type.
            Add<Settings>("Settings");
            UI ui = Add<UI>("UI");
            // All four menus start inactive. loadMenu and saveMenu take the GameObject, while
            // mainMenu and startGameMenu take the Transform that Child returns.
            ui.loadMenu = Child(ui.gameObject, "LoadMenu", false).gameObject;
            ui.saveMenu = Child(ui.gameObject, "SaveMenu", false).gameObject;
            ui.mainMenu = Child(ui.gameObject, "MainMenu", false);
            ui.startGameMenu = Child(ui.gameObject, "StartGameMenu", false);
            Add<Sound>("Sound");
            Add<SteamIntegration>("SteamIntegration");
            Add<GameCursor>("GameCursor");
            Add<CursorInfo>("CursorInfo");
            Add<EscResponse>("EscResponse");
            Add<MouseOverUI>("MouseOverUI");
            Add<RectTransformRearranger>("RectTransformRearranger");
            Add<Helpers>("Helpers");
            Add<ListsMenu>("ListsMenu");
            // A Toggle field elsewhere gets this object from Wire only if it stays the one Toggle
            // under the root.
            Add<Toggle>("InstaBuildToggle");
            Add<Cheats>("Cheats");
            NukeExplosion nukeExplosion = Add<NukeExplosion>("NukeExplosion");
            // The full-screen flash, hidden until a blast; the default gradient fades it out.
            nukeExplosion.screen = Add<RawImage>("NukeScreen");
            nukeExplosion.screen.gameObject.SetActive(false);
            nukeExplosion.gradient = new Gradient();

            // Fill sets only the fields that managers.json names under "EnemyManager". With no
            // such entry, the component keeps its defaults.
            Fill(Add<EnemyManager>("EnemyManager"));

            Grid grid = Add<Grid>("Grid");
            // The biome table is deserialized with GameData's options, which include public fields
            // and read enums by name.
            grid.biomes = GameData.Load<Biome[]>("biomes.json");
            // LoadMap throws InvalidDataException if map.txt has fewer than Grid.mapHeight rows, a
            // row shorter than Grid.mapWidth, or a character outside its legend. Tile (x, y) lands
            // at index y * mapWidth + x, so with width 4, tile (1, 2) is byte 9.
            grid.tiles = GameData.LoadMap("map.txt", Grid.mapWidth, Grid.mapHeight);

            MatManager matManager = Add<MatManager>("MatManager");
            matManager.blueprints = GameData.Load<MatBlueprint[]>("mats.json");
            // The JSON carries no images, so each material gets a blank sprite of its own.
            foreach (MatBlueprint mat in matManager.blueprints)
                mat.icon = new Sprite();
            // The carried box: child 1 shows the material's icon.
            GameObject box = Prefab<PoolableObject>("MatBox");
            // Child appends each new object as the parent's last child, so Box must be made before
            // Icon for Icon to be child 1.
            Child(box, "Box", true);
            Child(box, "Icon", true).gameObject.AddComponent<SpriteRenderer>();
            // The pool's only template is the box built just above.
            matManager.matBoxPool = Pool(matManager.gameObject, "MatBoxPool", box);
            // Fill runs after the fields above are set, so any of them that managers.json also
            // names take the JSON value.
            Fill(matManager);

            // This is a separate load of equipment.json from the one EquipmentPools reads, so the
            // two blueprint arrays are distinct objects.
            Add<EquipmentManager>("EquipmentManager").blueprints = GameData.Load<EquipmentManager.EquipmentBlueprint[]>("equipment.json");

            // The techs in their unlock order; a tech's "objectiveWait" values make its objective.
            Tech tech = Add<Tech>("Tech");
            List<Tech.TechBlueprint> techs = new List<Tech.TechBlueprint>();
            foreach (JsonElement values in GameData.LoadElement("techs.json").EnumerateArray())
            {
                Tech.TechBlueprint blueprint = new Tech.TechBlueprint();
                // GetProperty throws if an entry has no "type". Enum.Parse throws if the name
                // matches no TechType value, and the match is case-sensitive.
                blueprint.type = Enum.Parse<Tech.TechType>(values.GetProperty("type").GetString());
                if (values.TryGetProperty("objectiveWait", out JsonElement waitValues))
                {
                    // Each objective is its own child of the Tech object. When more than one tech
                    // has one, the root holds several ObjectiveWait components, so Wire leaves
                    // ObjectiveWait fields elsewhere empty.
                    ObjectiveWait wait = Child(tech.gameObject, "ObjectiveWait", true).gameObject.AddComponent<ObjectiveWait>();
                    // GameData.Fill throws InvalidDataException for any key that is not a public
                    // instance field of ObjectiveWait.
                    GameData.Fill(wait, waitValues);
                    blueprint.objective = wait;
                }
                techs.Add(blueprint);
            }
            tech.techs = techs.ToArray();

            BuildingManager buildingManager = Add<BuildingManager>("BuildingManager");
            buildingManager.blueprints = GameData.Load<BuildingBlueprint[]>("buildings.json");
            // All building blueprints share this one pool and its single building template.
            ObjectPool buildingPool = Pool(buildingManager.gameObject, "BuildingPool", BuildingPrefab());
            foreach (BuildingBlueprint blueprint in buildingManager.blueprints)
            {
                blueprint.objectPool = buildingPool;
                // Each blueprint gets its own blank material.
                blueprint.satMat = new Material();
            }
            Fill(buildingManager);

            UnitManager unitManager = Add<UnitManager>("UnitManager");
            // The plain unit pool also serves as index 0 of the armour pools below.
            ObjectPool unitPool = Pool(unitManager.gameObject, "UnitPool", UnitPrefab());
            // The unit in body armour: veteran (1) and elite (2), as Unit.ArmorEquipmentIndex counts.
            ObjectPool[] armorPools = { unitPool, Pool(unitManager.gameObject, "UnitVeteranArmorPool", UnitPrefab()),
                Pool(unitManager.gameObject, "UnitEliteArmorPool", UnitPrefab()) };
            List<UnitBlueprint> unitBlueprints = new List<UnitBlueprint>();
            foreach (JsonElement values in GameData.LoadElement("units.json").EnumerateArray())
            {
                // Each unit blueprint is a component on its own child of the UnitManager object,
                // filled from its units.json entry. An unknown key throws.
                UnitBlueprint blueprint = Child(unitManager.gameObject, "UnitBlueprint", true).gameObject.AddComponent<UnitBlueprint>();
                GameData.Fill(blueprint, values);
                // By default every blueprint shares the same three-entry array.
                blueprint.armorPools = armorPools;
                // Tanks and gunboats have a turret that shows their shells.
                if (blueprint.type == Unit.Type.tank || blueprint.type == Unit.Type.gunboat)
                    blueprint.armorPools = new[] { Pool(unitManager.gameObject, blueprint.type + "Pool", TurretPrefab()) };
                // This copy is taken after the turret swap and before the rocket check. Tanks and
                // gunboats therefore get their turret pool in both fields, while most other types
                // share the armour pools in both.
                blueprint.armorPoolsLow = blueprint.armorPools;
                // A rocket gets one new pool for both fields. Two rocket entries would therefore
                // get two pools of the same name.
                if (blueprint.type == Unit.Type.rocket)
                    blueprint.armorPools = blueprint.armorPoolsLow = new[] { Pool(unitManager.gameObject, "RocketPool", RocketPrefab()) };
                // Three blank icons for each blueprint.
                blueprint.icons = new[] { new Sprite(), new Sprite(), new Sprite() };
                unitBlueprints.Add(blueprint);
            }
            unitManager.blueprints = unitBlueprints.ToArray();
            unitManager.noWorkerIcon = new Sprite();
            unitManager.blockedWorkerIcon = new Sprite();
            // Runs after the sprites and blueprints are set, so managers.json values for the same
            // fields replace them.
            Fill(unitManager);

            Add<SimManager>("SimManager");
            Add<Select>("Select");
            UnitMenu unitMenu = Add<UnitMenu>("UnitMenu");
            // The unit menu's label is a text component on its own child.
            unitMenu.text = Child(unitMenu.gameObject, "Text", true).gameObject.AddComponent<TMPro.TextMeshProUGUI>();

            Ground ground = Add<Ground>("Ground");
            Add<Patch>("Patch");
            BuildingSpawner buildingSpawner = Add<BuildingSpawner>("BuildingSpawner");
            // The spawners' live objects are parented under children of the Ground object, not
            // under the spawners themselves.
            buildingSpawner.master = Child(ground.gameObject, "Buildings", true);
            buildingSpawner.sitePool = Pool(ground.gameObject, "SitePool", SitePrefab());
            buildingSpawner.demolishPool = Pool(ground.gameObject, "DemolishPool", DemolishPrefab());
            UnitSpawner unitSpawner = Add<UnitSpawner>("UnitSpawner");
            unitSpawner.master = Child(ground.gameObject, "Units", true);
            unitSpawner.equipmentPools = EquipmentPools(unitSpawner.gameObject);
            EnemySpawner enemySpawner = Add<EnemySpawner>("EnemySpawner");
            enemySpawner.master = Child(ground.gameObject, "Enemies", true);
            // Regular enemies and tentacles use the same EnemyObject component but separate
            // templates and pools.
            enemySpawner.enemyPool = Pool(ground.gameObject, "EnemyPool", Prefab<EnemyObject>("Enemy"));
            enemySpawner.giantPool = Pool(ground.gameObject, "GiantPool", Prefab<GiantObject>("Giant"));
            enemySpawner.tentaclePool = Pool(ground.gameObject, "TentaclePool", Prefab<EnemyObject>("Tentacle"));
            Environs environs = Add<Environs>("Environs");
            environs.master = Child(ground.gameObject, "Houses", true);
            GameObject house = Prefab<HouseObject>("House");
            // The flagpole is a child of the house template, so each copy brings its own.
            house.GetComponent<HouseObject>().flagpole = Child(house, "Flagpole", true).gameObject;
            environs.housePool = Pool(ground.gameObject, "HousePool", house);
            ground.bulletMaster = Child(ground.gameObject, "Bullets", true);
            ground.muzzleFlashMaster = Child(ground.gameObject, "MuzzleFlashes", true);
            ground.arrowMaster = Child(ground.gameObject, "Arrows", true);
            ground.explosionMaster = Child(ground.gameObject, "Explosions", true);
            GroundCamera groundCamera = Add<GroundCamera>("GroundCamera");
            // The rig moves its own transform, and the camera is a child 20 units above it,
            // looking down.
            groundCamera.camTarget = groundCamera.transform;
            groundCamera.cam = DownCamera(groundCamera.gameObject, "Camera");
            // GroundMarks must exist under the root before BuildGroundView, which finds it by
            // name.
            Add<GroundMarks>("GroundMarks").overlayMaster = Child(ground.gameObject, "Overlay", true);
            BuildGroundView(ground);

            Add<Orbital>("Orbital");
            OrbitalCamera orbitalCamera = Add<OrbitalCamera>("OrbitalCamera");
            orbitalCamera.camTarget = orbitalCamera.transform;
            orbitalCamera.orbitCamera = DownCamera(orbitalCamera.gameObject, "Camera");
            BuildSatView();

            SFXManager sfx = Add<SFXManager>("SFXManager");
            sfx.arrows = Pool(sfx.gameObject, "Arrows", Prefab<Arrow>("Arrow"));
            sfx.bullets = Pool(sfx.gameObject, "Bullets", Prefab<Bullet>("Bullet"));
            // The explosion's debris pool is made under the SFXManager object.
            sfx.explosions = Pool(sfx.gameObject, "Explosions", ExplosionPrefab(sfx.gameObject));
            // A muzzle flash returns to its pool after 0.1 seconds and a nuke boom after 5.
            sfx.muzzleFlashes = Pool(sfx.gameObject, "MuzzleFlashes", TimedPrefab("MuzzleFlash", 0.1f));
            sfx.nukeBooms = Pool(sfx.gameObject, "NukeBooms", TimedPrefab("NukeBoom", 5f));

            BuildCityPlans();
            // ConstructionMenu's Start must run before GameManager's, which starts the game.
            Add<ConstructionMenu>("ConstructionMenu");
            BuildingInfoPanel infoPanel = Add<BuildingInfoPanel>("BuildingInfoPanel");
            infoPanel.title = Child(infoPanel.gameObject, "Title", true).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            infoPanel.description = Child(infoPanel.gameObject, "Description", true).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            // The info panel is turned off only after its children are made.
            infoPanel.gameObject.SetActive(false);
            // BuildConstruction reads ui.startGameMenu, so it needs the menus made at the top.
            BuildConstruction(ui);
            // The building panel's material rows: one copy of the row a material, under content.
            StorageMenu storageMenu = Add<StorageMenu>("StorageMenu");
            storageMenu.content = Child(storageMenu.gameObject, "Content", true);
            // The row template lives under the prefab holder, so it never runs itself. The
            // StorageMenu copies it.
            GameObject matItem = Prefab<MatItemMenu>("MatItem");
            matItem.GetComponent<MatItemMenu>().icon = Child(matItem, "Icon", true).gameObject.AddComponent<Image>();
            matItem.GetComponent<MatItemMenu>().amountText = Child(matItem, "Amount", true).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            storageMenu.matItemPrefab = matItem;

            // GameManager is added last, after every object it may look up exists.
            Fill(Add<GameManager>("GameManager"));

            // Wire scans the root while it is still inactive, so every reference is set before any
            // component under it wakes.
            Wire();
            scene.SetActive(true);
        }

        /// <summary>Stops the running game, if any, so a new scene can be built.</summary>
        public static void Unload()
        {
            // Only a game with a live sim needs stopping. On the first Build, nothing runs yet.
            if (SimManager.instance != null && SimManager.instance.sim != null)
            {
                // Waits for a step in flight to finish, so Cleanup does not tear the sim down
                // mid-step.
                WaitForStep();
                SimManager.instance.sim.Cleanup();
                // Cleared so that a second Unload skips this block.
                SimManager.instance.sim = null;
            }
            // The old scene's objects go, as a scene load destroys them (their OnDisable runs).
            UnityEngine.Object.Destroy(scene);
        }

        /// <summary>One frame of the player loop, then the wait for a step it started, so views and tests
        /// read the sim between steps.</summary>
        public static void Frame(float deltaTime)
        {
            EngineLoop.RunFrame(deltaTime);
            WaitForStep();
        }

        public static void WaitForStep()
        {
            // The wait gives up after 10000 sleeps of at least 1 ms each, so after at least about
            // ten seconds. It then returns even if the step is still running. With no SimManager,
            // it returns at once.
            SimManager simManager = SimManager.instance;
            for (int i = 0; i < 10000 && simManager != null && simManager.SimIsRunning(); i++)
                Thread.Sleep(1);
        }

        static T Add<T>(string name) where T : Component
        {
            // Each manager gets an object of its own, named as given, as a direct child of the
            // root.
            return Child(scene, name, true).gameObject.AddComponent<T>();
        }

        static Transform Child(GameObject parent, string name, bool active)
        {
            // The new object is made, set active or not, and appended as the parent's last child.
            // Passing false to SetParent keeps its local pose at the origin with no rotation, so
            // callers set any pose afterwards.
            GameObject go = new GameObject(name);
            go.SetActive(active);
            go.transform.SetParent(parent.transform, false);
            return go.transform;
        }

        static GameObject Prefab<T>(string name) where T : Component
        {
            // The template object itself is active. Only the inactive holder above it keeps it
            // from running.
            GameObject go = Child(prefabs, name, true).gameObject;
            go.AddComponent<T>();
            return go;
        }

        static ObjectPool Pool(GameObject parent, string name, GameObject prefab)
        {
            ObjectPool pool = Child(parent, name, true).gameObject.AddComponent<ObjectPool>();
            // Each pool gets a one-entry prefab array.
            pool.prefabs = new[] { prefab };
            return pool;
        }

        static Camera DownCamera(GameObject parent, string name)
        {
            // Under an unrotated parent at (5, 0, 5), the camera sits at (5, 20, 5). Pitched 90
            // degrees about x, it looks straight down.
            Transform t = Child(parent, name, true);
            t.localPosition = new Vector3(0, 20, 0);
            t.localRotation = Quaternion.Euler(90, 0, 0);
            return t.gameObject.AddComponent<Camera>();
        }

        /// <summary>The manager's fields from managers.json, under its class name.</summary>
        static void Fill(Component manager)
        {
            // managers.json is read and parsed again on every call. A class with no entry keeps
            // its values, and an entry naming a missing field throws.
            if (GameData.LoadElement("managers.json").TryGetProperty(manager.GetType().Name, out JsonElement values))
                GameData.Fill(manager, values);
        }

        /// <summary>The unit view with the rocket's take-off: RocketObjectMove pitches and lifts its mesh.</summary>
        static GameObject RocketPrefab()
        {
            // A rocket is a full unit template with an extra move component on top.
            GameObject rocket = UnitPrefab();
            RocketObjectMove rocketMove = rocket.AddComponent<RocketObjectMove>();
            // RocketObjectMove is linked to the UnitObjectMove that UnitPrefab put on the same
            // object.
            rocketMove.UnitObjectMove = rocket.GetComponent<UnitObjectMove>();
            rocketMove.mesh = Child(rocket, "Mesh", true);
            rocketMove.altGain = 8f;
            return rocket;
        }

        static GameObject UnitPrefab()
        {
            GameObject unit = Prefab<UnitObject>("Unit");
            UnitObject view = unit.GetComponent<UnitObject>();
            view.selectorObject = Child(unit, "Selector", true).gameObject;
            view.selectorObject.AddComponent<SelectorScale>();
            view.underline = Child(unit, "Underline", true).gameObject;
            view.leftHand = Child(unit, "LeftHand", true);
            view.rightHand = Child(unit, "RightHand", true);
            view.backpackMaster = Child(unit, "Backpack", true);
            view.shoulderMaster = Child(unit, "Shoulder", true);
            Transform seats = Child(unit, "Seats", true);
            // Eight driver seats, each a separate child of Seats.
            view.driverSeats = new Transform[8];
            for (int i = 0; i < view.driverSeats.Length; i++)
                view.driverSeats[i] = Child(seats.gameObject, "Seat", true);
            // The view that walks after the unit: the model's animator (persons, mechs), the
            // lifted part of air units, where the carried box hangs, and the trigger collider.
            UnitObjectMove move = unit.AddComponent<UnitObjectMove>();
            // The view and its move component point at each other.
            move.unitObject = view;
            view.objectActionMove = move;
            Transform model = Child(unit, "Model", true);
            move.animator = model.gameObject.AddComponent<Animator>();
            move.flyObject = Child(unit, "Fly", true);
            move.boxHolder = Child(model.gameObject, "BoxHolder", true);
            // The collider goes on the unit's root object, not on the model.
            move.triggerCollider = unit.AddComponent<Collider>();
            move.hBarRot = Quaternion.identity;
            return unit;
        }

        /// <summary>A unit with a turret: TankScript fires from its muzzle.</summary>
        static GameObject TurretPrefab()
        {
            GameObject unit = UnitPrefab();
            TankScript turret = unit.AddComponent<TankScript>();
            turret.unitObject = unit.GetComponent<UnitObject>();
            turret.muzzle = Child(unit, "Muzzle", true);
            return unit;
        }

        /// <summary>A pool of weapon objects for each weapon of equipment.json, by Mats.Type.</summary>
        static ObjectPool[] EquipmentPools(GameObject parent)
        {
            // The array is indexed by material type, so an entry of type t fills slot (int)t.
            // Slots without a weapon stay null.
            ObjectPool[] pools = new ObjectPool[MatManager.NumOfMatTypes()];
            foreach (EquipmentManager.EquipmentBlueprint blueprint in GameData.Load<EquipmentManager.EquipmentBlueprint[]>("equipment.json"))
            {
                // An entry with meleeDamage 0 and rangedDamage 2.5 gets a pool. One with both at 0
                // gets none. Each weapon template is named after its type.
                if (blueprint.meleeDamage > 0f || blueprint.rangedDamage > 0f)
                    pools[(int)blueprint.type] = Pool(parent, blueprint.type + "Pool", Prefab<PoolableObject>(blueprint.type.ToString()));
            }
            return pools;
        }

        static GameObject BuildingPrefab()
        {
            GameObject building = Prefab<BuildingObject>("Building");
            BuildingObject view = building.GetComponent<BuildingObject>();
            // Child 0 holds the hospital's beds.
            Transform beds = Child(building, "Beds", true);
            // Eight beds under Beds, which was made first and so stays child 0.
            for (int i = 0; i < 8; i++)
                Child(beds.gameObject, "Bed", true);
            // The renderer goes on the template's root object. Its MeshFilter is added beside it
            // but kept in no field.
            view.meshRenderer = building.AddComponent<MeshRenderer>();
            building.AddComponent<MeshFilter>();
            // Sixteen work positions, each a child at the template's origin.
            view.workPositions = new Transform[16];
            for (int i = 0; i < view.workPositions.Length; i++)
                view.workPositions[i] = Child(building, "WorkPosition", true);
            // An empty array, not null.
            view.starObjects = new GameObject[0];
            // A torch, lit at night (Torchlight); its light is off until then.
            Transform torch = Child(building, "Torch", true);
            Light light = torch.gameObject.AddComponent<Light>();
            // The light starts disabled. The Torchlight component next to it holds the reference.
            light.enabled = false;
            torch.gameObject.AddComponent<Torchlight>().torchlight = light;
            return building;
        }

        /// <summary>A site's fence and the building's mesh growing in the construction material.</summary>
        static GameObject SitePrefab()
        {
            GameObject site = Prefab<ConstructionSiteObject>("ConstructionSite");
            ConstructionSiteObject view = site.GetComponent<ConstructionSiteObject>();
            view.meshFilter = site.AddComponent<MeshFilter>();
            view.meshRenderer = site.AddComponent<MeshRenderer>();
            view.mat = new Material();
            // The same material object is kept in mat and given to the renderer.
            view.meshRenderer.material = view.mat;
            view.fence = Child(site, "Fence", true);
            return site;
        }

        /// <summary>A demolished building's mesh, sinking in its smoke.</summary>
        static GameObject DemolishPrefab()
        {
            GameObject demolish = Prefab<DemolishObject>("Demolish");
            DemolishObject view = demolish.GetComponent<DemolishObject>();
            Transform mesh = Child(demolish, "Mesh", true);
            // The mesh and its renderer are on the Mesh child, while the smoke effect sits on the
            // root.
            view.mesh = mesh.gameObject.AddComponent<MeshFilter>();
            view.meshRenderer = mesh.gameObject.AddComponent<MeshRenderer>();
            view.smoke = demolish.AddComponent<UnityEngine.VFX.VisualEffect>();
            return demolish;
        }

        /// <summary>
        /// The rest of the ground view: the rally tool and the buildings' rally lines, the route
        /// arrows and the ground overlay's arrows, the overlay switches, the path debugger and the
        /// asset sweeper.
        /// </summary>
        static void BuildGroundView(Ground ground)
        {
            RallyPoint rally = Add<RallyPoint>("RallyPoint");
            // The marker and the line start inactive. The quad under the line is active but is
            // seen only when the line is.
            rally.marker = Child(rally.gameObject, "Marker", false);
            rally.line = Child(rally.gameObject, "Line", false);
            rally.line2 = Child(rally.line.gameObject, "Quad", true);
            rally.lineMat = new Material();
            // Starts off. The Fill below changes it only if managers.json names rallyMode under
            // "RallyPoint".
            rally.rallyMode = RallyPoint.RallyMode.off;
            Fill(rally);

            RallyPoints rallyPoints = Add<RallyPoints>("RallyPoints");
            rallyPoints.lines = new List<RallyLine>();
            rallyPoints.master = Child(rallyPoints.gameObject, "Lines", true);
            GameObject rallyLine = Prefab<RallyLine>("RallyLine");
            RallyLine rl = rallyLine.GetComponent<RallyLine>();
            rl.line = Child(rallyLine, "Line", true);
            rl.quad = Child(rl.line.gameObject, "Quad", true);
            rl.mr = rl.quad.gameObject.AddComponent<MeshRenderer>();
            // The pool's only template is the rally line built just above.
            rallyPoints.pool = Pool(rallyPoints.gameObject, "Pool", rallyLine);

            LongArrows longArrows = Add<LongArrows>("LongArrows");
            longArrows.master = Child(longArrows.gameObject, "Arrows", true);
            GameObject arrow = Prefab<LongArrow>("LongArrow");
            LongArrow la = arrow.GetComponent<LongArrow>();
            la.line = Child(arrow, "Line", true);
            la.quad = Child(la.line.gameObject, "Quad", true);
            la.mr = la.quad.gameObject.AddComponent<MeshRenderer>();
            // The box on a long arrow starts inactive.
            la.box = Child(la.line.gameObject, "Box", false).gameObject;
            longArrows.pool = Pool(longArrows.gameObject, "Pool", arrow);

            // The routes overlay's arrows on the ground, one a connection.
            GameObject matArrow = Prefab<MatArrow>("MatArrow");
            matArrow.GetComponent<MatArrow>().meshFilter = matArrow.AddComponent<MeshFilter>();
            matArrow.GetComponent<MatArrow>().delete = Child(matArrow, "Delete", false).gameObject;
            // Find looks only among the root's direct children, which is where Add put
            // GroundMarks. The arrow pool itself is made under the Ground object.
            scene.transform.Find("GroundMarks").GetComponent<GroundMarks>().matArrowPool = Pool(ground.gameObject, "MatArrowPool", matArrow);

            Overlays overlays = Add<Overlays>("Overlays");
            overlays.underlineImg = Child(overlays.gameObject, "Underline", true).gameObject.AddComponent<Image>();
            // Four blank sprites for the underline.
            overlays.underlineSprites = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
            overlays.routesImg = Child(overlays.gameObject, "Routes", false).gameObject;
            Add<RoutesOverlayButton>("RoutesOverlayButton");

            PathDebugger debugger = Add<PathDebugger>("PathDebugger");
            debugger.debugSphere = Child(debugger.gameObject, "DebugSphere", true);
            // PreventLeak's timer is set to 10.
            Add<PreventLeak>("PreventLeak").timeToUpdate = 10f;
        }

        /// <summary>An effect that returns itself to its pool after its time.</summary>
        static GameObject TimedPrefab(string name, float timer)
        {
            GameObject effect = Prefab<PoolableTimedObject>(name);
            effect.GetComponent<PoolableTimedObject>().timer = timer;
            return effect;
        }

        /// <summary>
        /// An explosion: its flash goes out after a moment, its debris (a composite of pooled
        /// pieces, scattered) goes back with it.
        /// </summary>
        static GameObject ExplosionPrefab(GameObject parent)
        {
            // The explosion lasts 2 seconds, and its Flash child is turned off after 0.2.
            GameObject explosion = TimedPrefab("Explosion", 2f);
            PoolableTimedObject timed = explosion.GetComponent<PoolableTimedObject>();
            timed.turnOff = Child(explosion, "Flash", true).gameObject;
            timed.turnOffTimer = 0.2f;
            GameObject debris = Prefab<PoolableVariationObject>("Debris");
            // Each debris copy is scattered by up to 0.5.
            debris.GetComponent<PoolableVariationObject>().positionVariation = 0.5f;
            PoolableComposite composite = Child(explosion, "Debris", true).gameObject.AddComponent<PoolableComposite>();
            // The debris pool is made under the given parent rather than inside the explosion
            // template, and its only template is the debris object.
            composite.composites = new[] { Pool(parent, "DebrisPool", debris) };
            // One member slot, matching the one pool in composites.
            composite.members = new GameObject[1];
            return explosion;
        }

        static GameObject Marker<T>(string name) where T : Component
        {
            // Each marker template gets OrbitResize and a MeshRenderer. WirePrefab then lets its
            // components fill empty fields from one another.
            GameObject marker = Prefab<T>(name);
            marker.AddComponent<OrbitResize>();
            marker.AddComponent<MeshRenderer>();
            WirePrefab(marker);
            return marker;
        }

        static void BuildSatView()
        {
            SatView satView = Add<SatView>("SatView");
            GameObject go = satView.gameObject;
            satView.buildingMaster = Child(go, "Buildings", true);
            satView.buildingPool = Pool(go, "BuildingPool", Marker<SatBuilding>("SatBuilding"));
            satView.unitMaster = Child(go, "Units", true);
            satView.unitPool = Pool(go, "UnitPool", Marker<SatUnit>("SatUnit"));
            satView.enemyMaster = Child(go, "Enemies", true);
            satView.enemyPool = Pool(go, "EnemyPool", Marker<EnemySatObject>("SatEnemy"));
            satView.bugAttackMaster = Child(go, "BugAttacks", true);
            // The bug attack template is made with Prefab directly, so it gets no OrbitResize,
            // MeshRenderer or wiring.
            satView.bugAttackPool = Pool(go, "BugAttackPool", Prefab<SatBugAttack>("SatBugAttack"));
            satView.nukeBoomMaster = Child(go, "NukeBooms", true);
            satView.nestObjects = new List<SatBugAttack>();
            // The hive markers stand in the scene, one for each of a new game's nests.
            for (int i = 0; i < 3; i++)
                satView.nestObjects.Add(Child(go, "Nest", true).gameObject.AddComponent<SatBugAttack>());
            // Reflection gives every public Material field of SatView, whatever its name, a blank
            // material before Fill runs.
            foreach (FieldInfo field in typeof(SatView).GetFields())
            {
                if (field.FieldType == typeof(Material))
                    field.SetValue(satView, new Material());
            }
            Fill(satView);
        }

        static void BuildCityPlans()
        {
            CityPlans cityPlans = Add<CityPlans>("CityPlans");
            List<CityPlan> plans = new List<CityPlan>();
            foreach (JsonElement values in GameData.LoadElement("cityplans.json").EnumerateArray())
            {
                // Each plan is a component on its own child, filled from its cityplans.json entry.
                // An unknown key throws.
                CityPlan plan = Child(cityPlans.gameObject, "CityPlan", true).gameObject.AddComponent<CityPlan>();
                GameData.Fill(plan, values);
                plans.Add(plan);
            }
            cityPlans.plans = plans.ToArray();
            // The plan list's line template stands inactive in the list it is copied into.
            Transform list = Child(cityPlans.gameObject, "PlanList", true);
            // The template sits inactive inside the list it is copied into.
            GameObject line = Child(list.gameObject, "PlanLine", false).gameObject;
            line.AddComponent<TMPro.TextMeshProUGUI>();
            CityPlanLine planLine = line.AddComponent<CityPlanLine>();
            // The popup shown while the pointer is over the line: a header, then a row an entry
            // (the building's name in child 0, the tick in child 6), made from this first row.
            planLine.popup = Child(line, "Popup", false);
            Child(planLine.popup.gameObject, "Header", true);
            // In the row, Name is child 0, the loop for i = 1 to 5 adds five Cells as children 1
            // to 5, and Tick becomes child 6. Changing the loop bound would move Tick.
            Transform row = Child(planLine.popup.gameObject, "Row", true);
            Child(row.gameObject, "Name", true).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            for (int i = 1; i < 6; i++)
                Child(row.gameObject, "Cell", true);
            Child(row.gameObject, "Tick", false);
            // The Selected image starts inactive.
            planLine.selectedImg = Child(line, "Selected", false).gameObject;
            cityPlans.planLinePrefab = line;
        }

        static void BuildConstruction(UI ui)
        {
            Construction construction = Add<Construction>("Construction");
            GameObject go = construction.gameObject;
            construction.categories = Child(go, "Categories", true).gameObject;
            // One panel for each ConstructionCategory value. Panel i is named after
            // (ConstructionCategory)i.
            construction.subCategories = new GameObject[Enum.GetValues(typeof(Construction.ConstructionCategory)).Length];
            for (int i = 0; i < construction.subCategories.Length; i++)
                construction.subCategories[i] = Child(construction.categories, ((Construction.ConstructionCategory)i).ToString(), false).gameObject;
            construction.productionFilter = Child(go, "ProductionFilter", true).gameObject;
            GameObject filterItem = Prefab<ConstrFilterMatItem>("FilterItem");
            filterItem.AddComponent<Image>();
            filterItem.AddComponent<Popup>();
            filterItem.GetComponent<ConstrFilterMatItem>().star = Child(filterItem, "Star", false).gameObject;
            // WirePrefab lets the filter item's empty component fields take the Image or Popup
            // beside it, when only one component matches.
            WirePrefab(filterItem);
            construction.productionFilterItemPrefab = filterItem;
            // The construct item template gets no children or wiring.
            construction.constructItemPrefab = Prefab<ConstructItem>("ConstructItem");
            construction.cancelButton = Child(go, "CancelButton", false).gameObject;
            construction.startGame = ui.startGameMenu.gameObject;
            construction.ghostMaster = Child(go, "Ghosts", true);
            construction.line = Child(go, "Line", true);
            construction.greenMat = new Material();
            construction.redMat = new Material();
            construction.starObjects = new List<Point>();
            // An empty array, not null.
            construction.hideOnDemolishMode = new GameObject[0];
            // The category buttons: a panel of items for each category, its icon and "new" star.
            ConstructionCategories buttons = construction.categories.AddComponent<ConstructionCategories>();
            buttons.categories = new SwitchActive[construction.subCategories.Length];
            buttons.categoryIcons = new GameObject[construction.subCategories.Length];
            buttons.newStars = new GameObject[construction.subCategories.Length];
            for (int i = 0; i < construction.subCategories.Length; i++)
            {
                buttons.categories[i] = construction.subCategories[i].AddComponent<SwitchActive>();
                buttons.categories[i].category = (Construction.ConstructionCategory)i;
                // Each category's icon is another inactive child of Categories named "Icon",
                // appended after all the panels. Its "new" star is an inactive child of the icon.
                buttons.categoryIcons[i] = Child(construction.categories, "Icon", false).gameObject;
                buttons.newStars[i] = Child(buttons.categoryIcons[i], "NewStar", false).gameObject;
            }
        }

        /// <summary>
        /// The inspector's references between scene objects: a field left empty that takes a scene
        /// component gets the one component of that type in the scene.
        /// </summary>
        static void Wire()
        {
            // Only the root is scanned. Templates under the prefab holder are wired only through
            // WirePrefab.
            WireWithin(scene);
        }

        /// <summary>The same inside one prefab: its components find each other.</summary>
        static void WirePrefab(GameObject prefab)
        {
            WireWithin(prefab);
        }

        static void WireWithin(GameObject root)
        {
            // Passing true includes components on inactive objects, which covers the whole tree
            // while Build runs.
            Component[] all = root.GetComponentsInChildren<Component>(true);
            foreach (Component component in all)
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Only fields typed as Component or a subclass are considered. Transform
                    // fields are skipped, since Build sets those itself.
                    if (!typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Transform))
                        continue;
                    // A field already set is left alone. The cast makes the comparison go through
                    // UnityEngine.Object's null test.
                    if (field.GetValue(component) as UnityEngine.Object != null)
                        continue;
                    Component found = null;
                    int count = 0;
                    // The candidate list includes the component itself, so it counts when its own
                    // class matches the field's type.
                    foreach (Component candidate in all)
                    {
                        if (field.FieldType.IsInstanceOfType(candidate))
                        {
                            found = candidate;
                            count++;
                        }
                    }
                    // If the root holds one Grid, every empty Grid field gets it. If it held two,
                    // those fields stay empty. A field typed as plain Component matches every
                    // candidate and so is never filled.
                    if (count == 1)
                        field.SetValue(component, found);
                }
            }
        }
    }
}
