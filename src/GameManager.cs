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
            throw new NotImplementedException();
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
