/*
 * Pooled construction-site visual. Each request turns the fence to a random angle, and each return
 * resets progress to 0. SetProgress writes the value into a MaterialPropertyBlock, so the shared
 * material itself is not changed.
 */
using UnityEngine;

namespace Brinetor
{
    public class ConstructionSiteObject : MonoBehaviour, IPoolable
    {
        public ObjectPool objectPool { get; set; }

        public Material mat;

        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        public Transform fence;

        public void OnRequest()
        {
            fence.Rotate(0, Random.Range(0f, 360f), 0);
        }

        public void OnReturn()
        {
            SetProgress(0);
        }

        public void SetProgress(float progress)
        {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            // The current block is read first so that other properties already set on this
            // renderer are kept.
            meshRenderer.GetPropertyBlock(mpb);
            mpb.SetFloat(BuildingManager.constrMatPropertyID, progress);
            meshRenderer.SetPropertyBlock(mpb);
        }
    }
}
