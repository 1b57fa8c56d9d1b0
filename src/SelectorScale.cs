/*
 * Scales the object by 1 plus camera distance times scaleFactor, so 20 units at 0.1 gives scale 3.
 */
using UnityEngine;

namespace Brinetor 
{
    public class SelectorScale : MonoBehaviour
    {
        public float scaleFactor = .1f;

        void Update()
        {
            float scale = 1 + Vector3.Distance(Ground.instance.groundCam.cam.transform.position, transform.position) * scaleFactor;
            transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
