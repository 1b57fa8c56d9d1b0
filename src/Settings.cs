using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The player's settings and the command keys. The command button is the right mouse button.
    /// </summary>
    public class Settings : MonoBehaviour
    {
        [Serializable]
        public class GameSettings
        {
            /// <summary>
            /// Index into EnemyManager.houseDamageModifiers.
            /// </summary>
            public int difficulty;
            /// <summary>
            /// 0 = low: no animations, roads drawn plainly.
            /// </summary>
            public int graphicsDetail = 1;
            public KeyCode keyHealthbars = KeyCode.H;
            /// <summary>
            /// Switches between the ground and the orbital view.
            /// </summary>
            public KeyCode keyOrbital = KeyCode.M;
            /// <summary>
            /// A moving group keeps to its slowest member's speed.
            /// </summary>
            public bool limitGroupSpeed;
        }

        public static Settings instance;

        public GameSettings gameSettings = new GameSettings();

        void Awake()
        {
            instance = this;
        }

        public static bool MouseCommandKeyDown()
        {
            return Input.GetMouseButtonDown(1);
        }

        public static bool MouseCommandKeyPressed()
        {
            return Input.GetMouseButton(1);
        }

        public static bool MouseCommandKeyUp()
        {
            return Input.GetMouseButtonUp(1);
        }

        public static bool ShiftPressed()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }
    }
}
