using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    /// <summary>
    /// The cheat panel's switches. With instaBuild on, a placed building opens at once (Sim).
    /// </summary>
    public class Cheats : MonoBehaviour
    {
        public Toggle instaBuild;
    }
}
