using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Lets one listener act on an Escape press: the first sets alreadyCalled, the others then leave
    /// it. The flag is cleared at the end of each frame.
    /// </summary>
    public class EscResponse : MonoBehaviour
    {
        public static bool alreadyCalled;

        void LateUpdate()
        {
            alreadyCalled = false;
        }
    }
}
