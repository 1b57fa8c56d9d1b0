using UnityEngine;

namespace Brinetor
{
    public class PoolableTimedObject : MonoBehaviour, IPoolable {

        public Sound.SoundType soundType;

        public GameObject turnOff;
        public float turnOffTimer;

        //return to pool after this time
        public float timer;
        private float timeLeft;

        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// The timer restarts on each request. The component is re-enabled because OnReturn
        /// disables it.
        /// </summary>
        public void OnRequest()
        {
            timeLeft = timer;
            
            enabled = true;

            if (soundType != Sound.SoundType.NONE) {
                Sound.instance.PlaySoundEffect(soundType, transform.position);
            }

            if (turnOff != null) {
                turnOff.SetActive(true);
            }
        }

        public void OnReturn()
        {
            //no this will not return to pool because otherwise if something else requests it it would return multiple times; only return to pool in update
            timeLeft = timer;
            enabled = false;
        }

        private void Update()
        {
            timeLeft -= Time.deltaTime;

            // Example: timer 5 and turnOffTimer 1 hide turnOff once timeLeft drops below 4, about
            // 1 s after the request.
            if(turnOff != null && turnOff.activeSelf && timeLeft < (timer - turnOffTimer)) {
                turnOff.SetActive(false);
            }

            if(timeLeft < 0)
            {
                objectPool.Return(gameObject);
            }
        }
    }
}
