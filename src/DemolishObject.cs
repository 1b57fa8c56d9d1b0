/*
 * A pooled crumbling copy of a demolished building. Init or InitZAxis copies the building's
 * transform, mesh and material, then Update sinks the mesh with a small jitter while smoke plays
 * and finally hands the object back to its pool.
 */
using UnityEngine;
using VFX = UnityEngine.VFX;

namespace Brinetor
{
    public class DemolishObject : MonoBehaviour, IPoolable
    {
        public MeshFilter mesh;
        public MeshRenderer meshRenderer;
        public VFX.VisualEffect smoke;

        private float crumbleTime = 0.03f;
        public ObjectPool objectPool
        {
            get;
            set;
        }

        private bool zAxis;

        /// <summary>
        /// Turns smoke emission on each time the pool hands the object out; Update sets it to 0
        /// later.
        /// </summary>
        public void OnRequest()
        {
            smoke.SetFloat(SFXManager.rateString, 256);
        }

        public void OnReturn()
        {
            // Reset to the start values so a reused object crumbles again from the top, along
            // the axis its next Init or InitZAxis picks.
            crumbleTime = 0.03f;
            mesh.mesh = null;
            zAxis = false;
        }

        public void Init(Mesh mesh, Transform building, Material material)
        {
            this.transform.position = building.position;
            this.transform.rotation = building.rotation;
            this.mesh.mesh = mesh;
            this.meshRenderer.material = material;
        }

        public void InitZAxis(Mesh mesh, Transform building, Material material)
        {
            this.transform.position = building.position;
            this.transform.rotation = building.rotation;
            this.mesh.mesh = mesh;
            this.meshRenderer.material = material;
            zAxis = true;
        }

        void Update()
        {
            // Growth is proportional to the current value, so crumbleTime rises roughly as
            // 0.03·e^t over accumulated DeltaTime. Smoke stops at about t = ln(0.5/0.03) ≈ 2.8,
            // and the object is returned at about ln(50) ≈ 3.9.
            crumbleTime += SimManager.DeltaTime * crumbleTime;
            if (crumbleTime > 0.5f)
            {
                smoke.SetFloat(SFXManager.rateString, 0);
            }

            if (crumbleTime > 1.5f)
            {
                objectPool.Return(gameObject);
            }

            // The mesh sinks along local y after InitZAxis and along local z otherwise. The offset
            // starts at 0 when crumbleTime is 0.03, with up to ±0.005 jitter on the other two
            // axes.
            if (zAxis)
            {
                mesh.transform.localPosition = new Vector3((Random.value - 0.5f) * 0.01f, -crumbleTime + 0.03f, (Random.value - 0.5f) * 0.01f);
            }
            else
            {
                mesh.transform.localPosition = new Vector3((Random.value - 0.5f) * 0.01f, (Random.value - 0.5f) * 0.01f, -crumbleTime + 0.03f);
            }
        }
    }
}
