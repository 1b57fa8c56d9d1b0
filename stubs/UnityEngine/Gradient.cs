// Stand-in for the Unity engine: Gradient, colour and alpha keys along 0..1, blended between keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        // Keys in rising time order; a new gradient is opaque white throughout.
        public GradientColorKey[] colorKeys = { new GradientColorKey(new Color(1, 1, 1), 0), new GradientColorKey(new Color(1, 1, 1), 1) };
        /// <summary>
        /// colorKeys and alphaKeys are plain fields here, so changing one element in place changes
        /// the gradient; in Unity they are properties that hand out copies, and only assigning a
        /// whole new array takes effect.
        /// </summary>
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        /// <summary>The colour at time (0..1): linear between the two keys around it, flat beyond the ends.</summary>
        public Color Evaluate(float time)
        {
            Color c = new Color(1, 1, 1);
            int n = colorKeys == null ? 0 : colorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && colorKeys[i].time < time) i++;
                if (i == 0) c = colorKeys[0].color;
                else if (i == n) c = colorKeys[n - 1].color;
                else
                {
                    GradientColorKey from = colorKeys[i - 1];
                    GradientColorKey to = colorKeys[i];
                    c = Color.Lerp(from.color, to.color, Fraction(from.time, to.time, time));
                }
            }
            c.a = 1;
            int m = alphaKeys == null ? 0 : alphaKeys.Length;
            if (m > 0)
            {
                int i = 0;
                while (i < m && alphaKeys[i].time < time) i++;
                if (i == 0) c.a = alphaKeys[0].alpha;
                else if (i == m) c.a = alphaKeys[m - 1].alpha;
                else
                {
                    GradientAlphaKey from = alphaKeys[i - 1];
                    GradientAlphaKey to = alphaKeys[i];
                    c.a = Mathf.Lerp(from.alpha, to.alpha, Fraction(from.time, to.time, time));
                }
            }
            return c;
        }

        static float Fraction(float from, float to, float time)
        {
            return to > from ? (time - from) / (to - from) : 1;
        }
    }
}
