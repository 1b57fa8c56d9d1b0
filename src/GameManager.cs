using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the current view and its cameras, the cheats and the demo switch, and starts the game.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public enum GameView
        {
            ground,
            orbital,
        }

        public static GameManager instance;

        // The demo build's switch: blueprints not marked isInDemo are left out when it is on.
        public bool isDemo;

        public GameView gameView = GameView.ground;

        public GroundCamera groundCamera;
        public OrbitalCamera orbitalCamera;

        public Cheats cheats;
        public Construction construction;

        // A new game starts here: the refugee camp stands on this tile, its tents around it.
        public Point startPoint;
        // The starting group: one refugee living in each tent.
        public int startingRefugees;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            // The scene starts straight into a new game.
            NewGame();
        }

        void NewGame()
        {
            Sim sim = new Sim();
            SimManager.instance.sim = sim;
            sim.simData.startPoint = startPoint;
            gameView = GameView.ground;

            construction.Init();
            construction.FillConstructionMenu();

            // The starting group are refugees: the camp and their tents stand ready, and each
            // refugee lives in a tent (Sim's refugee cleanup keeps only such refugees).
            BuildingManager buildingManager = BuildingManager.instance;
            AddReady(buildingManager.AddBuilding(startPoint, Building.Type.refugeeCamp));
            int refugees = 0;
            for (int ring = 1; ring < Onions.onions.Length && refugees < startingRefugees; ring++)
            {
                for (int i = 0; i < Onions.onions[ring].Length && refugees < startingRefugees; i++)
                {
                    Point tentPoint = startPoint + Onions.onions[ring][i];
                    if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, tentPoint))
                        continue;
                    Building tent = buildingManager.AddBuilding(tentPoint, Building.Type.refugeeTent);
                    if (tent == null)
                        continue;
                    AddReady(tent);
                    Unit refugee = UnitManager.instance.AddUnit(Unit.Type.housekeeper, tentPoint, tentPoint);
                    refugee.isRefugee = true;
                    refugees++;
                }
            }

            Ground.instance.Prepare(startPoint);
            groundCamera.camTarget.position = Grid.PointToVec3(startPoint) + Utils.halfVec;
        }

        void Update()
        {
            if (SimManager.instance.sim == null || UI.instance.AnyMenuWindowOpened())
            {
                return;
            }
            if (Input.GetKeyDown(Settings.instance.gameSettings.keyOrbital))
            {
                SwitchView();
            }
        }

        /// <summary>
        /// To orbit the orbital camera aims at the middle of the ground view and the satellite
        /// markers are brought in step within the frame. Back on the ground the patch is prepared
        /// around the tile in the middle of the orbital view before the ground camera is put
        /// over it.
        /// </summary>
        void SwitchView()
        {
            if (gameView == GameView.ground)
            {
                orbitalCamera.Aim(groundCamera.ScreenCenter());
                gameView = GameView.orbital;
                SatView.instance.ShowImmediate();
            }
            else
            {
                Point point = orbitalCamera.CenterPoint();
                Ground.instance.Prepare(point);
                groundCamera.camTarget.position = Grid.PointToVec3(point) + Utils.halfVec;
                gameView = GameView.ground;
            }
        }

        // A building of the new game stands finished, with its full hit points.
        static void AddReady(Building building)
        {
            building.Repair(building.GetBlueprint().hitpoints);
            building.FinishConstruction();
        }

        /// <summary>
        /// The tile under the mouse in the current view, or null when the mouse is not over the map.
        /// </summary>
        public Point PointUnderMouse()
        {
            switch (gameView)
            {
                case GameView.ground:
                    return groundCamera.GetMousePoint();
                case GameView.orbital:
                    return orbitalCamera.RaycastMouseToPoint();
            }
            return null;
        }
    }
}
