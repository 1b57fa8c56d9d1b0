/*
 * Gives each object requested from a pool a random ground offset, spin and size within
 * inspector-set limits. On return it restores the identity local transform, so the next request
 * starts clean.
 */
using UnityEngine;

namespace Brinetor
{
    public class PoolableVariationObject : MonoBehaviour, IPoolable
    {
        //set to a higher than 0 value to vary position by this amount
        public float positionVariation;
        public float rotationVariation;
        public float scaleMinVariation;
        public float scaleMaxVariation;
        public bool scaleOnlyHeight;

        public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
            //pos variation
            if(positionVariation > 0)
            {
                // X and z each shift by up to half of positionVariation either way; a value of 2
                // gives offsets in [-1, 1].
                transform.Translate(new Vector3((Random.value - 0.5f) * positionVariation, 0, (Random.value - 0.5f) * positionVariation));
            } 
            //rot variation
            if(rotationVariation > 0)
            {
                // Rotate is relative, so only the reset in OnReturn keeps the -90 tilt from
                // stacking across requests. The amount set in rotationVariation only switches the
                // random spin on.
                transform.Rotate(-90, Random.value * 360, 0);
            } else
            {
                transform.Rotate(-90, 0, 0);
            }

            //scale variation
            if (scaleMinVariation > 0) {
                // Runs only when scaleMinVariation is above zero; otherwise the scale left by
                // OnReturn, or the prefab's scale, stays.
                float finalScale = Random.Range(scaleMinVariation, scaleMaxVariation);
                //only y
                if (scaleOnlyHeight) {
                    // After the -90 X tilt, local z points along the parent's up axis, so this
                    // stretches only height.
                    transform.localScale = new Vector3(1, 1, finalScale);
                } else {
                    transform.localScale = new Vector3(finalScale, finalScale, finalScale);
                }
            }
        }

        public void OnReturn()
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
