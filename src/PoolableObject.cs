/*
 * Plain pooled component whose request and return hooks do nothing, so the object gets no reset of
 * its own.
 */
using UnityEngine;

namespace Brinetor
{
    public class PoolableObject : MonoBehaviour, IPoolable
    {
        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {

        }

        public void OnReturn()
        {

        }
    }
}
