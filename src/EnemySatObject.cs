using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Satellite marker of the bugs on a tile, tinted from yellow to red as they grow to
    /// fullSwarm.
    /// </summary>
    public class EnemySatObject : MonoBehaviour, IPoolable
    {
        static float fullSwarm = 100f;

        public Point point;
        public OrbitResize orbitResize;
        public MeshRenderer meshRenderer;

        MaterialPropertyBlock props;

        public ObjectPool objectPool { get; set; }

        public void UpdateImage()
        {
            float strength = Mathf.Clamp01(SimManager.instance.sim.horde.NumOfEnemies(point) / fullSwarm);

            if (props == null)
            {
                props = new MaterialPropertyBlock();
            }
            meshRenderer.GetPropertyBlock(props);
            props.SetColor(SatView.SatEnemyColorPropertyID, new Color(1f, 1f - strength, 0f, 1f));
            meshRenderer.SetPropertyBlock(props);
        }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            point = null;
        }
    }
}
