using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Satellite marker of the units on one tile; SatView.SetMat picks its material.
    /// </summary>
    public class SatUnit : MonoBehaviour, IPoolable
    {
        public Point point;
        public OrbitResize orbitResize;
        public MeshRenderer meshRenderer;

        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
        }
    }
}
