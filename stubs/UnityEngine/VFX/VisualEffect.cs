// Stand-in for the Unity engine: UnityEngine.VFX VisualEffect, holding the values set on its effect
// (by name or by Shader.PropertyToID id); it shows nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float f)
        {
            floats[nameID] = f;
        }

        public void SetFloat(string name, float f)
        {
            SetFloat(Shader.PropertyToID(name), f);
        }
    }
}
