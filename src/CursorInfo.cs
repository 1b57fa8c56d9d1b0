using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The hint text beside the cursor. Tools write forceString every frame they want it shown;
    /// it is used up at the end of the frame.
    /// </summary>
    public class CursorInfo : MonoBehaviour
    {
        public static string forceString;

        /// <summary>
        /// The text shown this frame, null for none.
        /// </summary>
        public static string shown;

        void LateUpdate()
        {
            shown = forceString;
            forceString = null;
        }
    }
}
