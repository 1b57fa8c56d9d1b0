/*
 * The static counter limits how many torches switch on at night to five. A torch lights on enable
 * only at night while the counter is below five, and OnDisable decrements it only for a lit torch.
 */
using UnityEngine;

namespace Brinetor
{
    public class Torchlight : MonoBehaviour
    {
        public Light torchlight;
        public static int globalTorchlights = 0;

        void OnEnable()
        {
            if(Patch.isNight && globalTorchlights < 5)
            {
                torchlight.enabled = true;
                globalTorchlights++;
            }
        }

        void OnDisable()
        {
            if(torchlight.enabled)
            {
                globalTorchlights--;
                torchlight.enabled = false;
            }
        }
    }
}
