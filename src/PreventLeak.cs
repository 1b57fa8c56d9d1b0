using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Counts down timeToUpdate seconds, then unloads unused assets only while the sim is stopped.
    /// Once the timer expires, it fires as soon as the sim stops.
    /// </summary>
    public class PreventLeak : MonoBehaviour
    {
        float preventLeak;
        public float timeToUpdate;

        // Start is called before the first frame update
        void Start()
        {
            preventLeak = timeToUpdate;
        }

        // Update is called once per frame
        void Update()
        {
            preventLeak -= Time.deltaTime;
            if (preventLeak<0 && SimManager.instance.SimIsRunning() == false)
            {
                Resources.UnloadUnusedAssets();
                preventLeak = timeToUpdate;
            }
        } 
    }
}
