using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The pools of shots and effects.
    /// </summary>
    public class SFXManager : MonoBehaviour
    {
        public static SFXManager instance;

        // The spawn-rate parameter of the smoke and fire visual effects.
        public static string rateString = "rate";

        public ObjectPool arrows;
        public ObjectPool bullets;
        public ObjectPool explosions;
        public ObjectPool muzzleFlashes;
        public ObjectPool nukeBooms;

        void Awake()
        {
            instance = this;
        }
    }
}
