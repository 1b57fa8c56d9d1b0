using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The mouse cursor. The active tool sets cursorType each frame; ForceCursor overrides it for
    /// the current frame. Both are used up at the end of the frame.
    /// </summary>
    public class GameCursor : MonoBehaviour
    {
        public enum CursorType
        {
            normal,
            construct,
            demolish,
            drive,
            dropper,
            dropperOFF,
            enter,
            heal,
            melee,
            moveTo,
            noPassage,
            pickup,
            setRally,
        }

        public static GameCursor instance;

        public CursorType cursorType;

        bool forced;
        CursorType forcedType;
        /// <summary>
        /// The cursor shown this frame.
        /// </summary>
        public CursorType shown;

        void Awake()
        {
            instance = this;
        }

        public void ForceCursor(CursorType type)
        {
            forced = true;
            forcedType = type;
        }

        void LateUpdate()
        {
            shown = forced ? forcedType : cursorType;
            forced = false;
            cursorType = CursorType.normal;
        }
    }
}
