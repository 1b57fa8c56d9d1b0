// Stand-in for the Unity engine: Material and MaterialPropertyBlock, plain value holders (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset = Vector2.zero;
    }

    /// <summary>Per-renderer shader values, keyed by Shader.PropertyToID ids.</summary>
    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        /// <summary>The value set for the id, or 0.</summary>
        public float GetFloat(int nameID)
        {
            return floats.TryGetValue(nameID, out float value) ? value : 0;
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        /// <summary>The colour set for the id, or clear black.</summary>
        public Color GetColor(int nameID)
        {
            return colors.TryGetValue(nameID, out Color value) ? value : new Color(0, 0, 0, 0);
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            foreach (KeyValuePair<int, float> pair in other.floats) floats[pair.Key] = pair.Value;
            colors.Clear();
            foreach (KeyValuePair<int, Color> pair in other.colors) colors[pair.Key] = pair.Value;
        }
    }
}
