using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The view of a house; units liberating it gather at its flagpole.
    /// </summary>
    public class HouseObject : MonoBehaviour, IPoolable
    {
        public GameObject flagpole;

        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
        }
    }
}
