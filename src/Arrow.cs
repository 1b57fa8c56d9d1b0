using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// A pooled shot that flies in an arc from the shooter to the target, then returns to its pool;
    /// an explosive one leaves an explosion where it lands.
    /// </summary>
    public class Arrow : MonoBehaviour, IPoolable
    {
        // Tiles per sim second, and the arc's peak height per tile of flight.
        public float speed = 8f;
        public float arcHeight = 0.15f;

        public ObjectPool objectPool { get; set; }

        Vector3 from;
        Vector3 to;
        Mats.Type matType;
        bool explosive;
        float flightTime;
        float flown;
        bool flying;

        public void OnRequest()
        {
            flown = 0f;
            flying = false;
        }

        public void OnReturn()
        {
            flying = false;
        }

        public void FireArrow(Vector3 from, Vector3 to, Mats.Type matType, bool explosive, Sound.SoundType soundType)
        {
            this.from = from;
            this.to = to;
            this.matType = matType;
            this.explosive = explosive;
            flightTime = Mathf.Max(Vector3.Distance(from, to) / speed, 0.05f);
            flown = 0f;
            flying = true;
            transform.position = from;
            transform.LookAt(to);

            Sound.instance.PlaySoundEffect(soundType, from);
        }

        void Update()
        {
            if (!flying)
                return;

            flown += SimManager.DeltaTime;
            float t = Mathf.Clamp01(flown / flightTime);
            Vector3 pos = Vector3.Lerp(from, to, t);
            pos.y += arcHeight * Vector3.Distance(from, to) * 4f * t * (1f - t);
            if (pos != transform.position)
            {
                transform.LookAt(pos);
            }
            transform.position = pos;

            if (t >= 1f)
            {
                flying = false;
                if (explosive)
                {
                    SFXManager.instance.explosions.Request(Ground.instance.explosionMaster, to);
                }
                objectPool.Return(gameObject);
            }
        }
    }
}
