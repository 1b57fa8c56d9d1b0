using UnityEngine;

namespace Brinetor
{
    public class PoolableComposite : MonoBehaviour, IPoolable
    { 
        //this script is for using multiple pooled objects in the same location
        //set them up as an array in the inspector if something doesn't spawn it's fine
        public ObjectPool[] composites;
        public GameObject[] members;

        public ObjectPool objectPool { get; set; }

        private void Start()
        {
            // A length mismatch logs an error and spawns nothing.
            if(composites.Length != members.Length)
            {
                Debug.LogError("Composites != members!");
                return;
            }

            //loop each to request member
            for (int i = 0; i < composites.Length; i++) 
                //this doesn't seem to break pooled objects but some objects that have their members set from functions might break because they rely on
                //start to be called for their defaults to be spawned in which would overwrite their own set values
            {
                // Only empty slots are filled, so members set in the inspector are kept. Start
                // runs once, so a reused composite keeps its first members.
                if (members[i] == null)
                {
                    members[i] = composites[i].Request(transform);
                    PoolableVariationObject newSubMember = members[i].GetComponent<PoolableVariationObject>();
                    if (newSubMember != null)
                    {
                        // Example: a positionVariation of 2 gives x and z offsets between -1 and
                        // 1.
                        members[i].transform.localPosition = new Vector3((Random.value - 0.5f) * newSubMember.positionVariation, 0, (Random.value - 0.5f) * newSubMember.positionVariation);
                    } else
                    {
                        members[i].transform.localPosition = Vector3.zero;
                    }
                }
            }
        }

        public void OnRequest() { }

        /// <summary>
        /// Members stay parented, so they come back with the composite.
        /// </summary>
        public void OnReturn()
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
