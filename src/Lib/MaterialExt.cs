/*
 * Sets shader properties on a Material through property IDs cached once in static fields, so no
 * call repeats the string-to-ID lookup.
 */
using UnityEngine;

namespace Bravetix.Lib
{
    public static class MaterialExt
    {
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int Metallic = Shader.PropertyToID("_Metallic");
        private static readonly int Glossiness = Shader.PropertyToID("_Glossiness");

        public static void SetMetalic(this Material mat, float range)
        {
            mat.SetFloat(Metallic, range);
        }

        public static void SetGlossiness(this Material mat, float range)
        {
            mat.SetFloat(Glossiness, range);
        }

        public static void SetGlow(this Material mat, float intensity)
        {
            // Scales every channel of white, so an intensity of 2 gives an emission color of (2,
            // 2, 2, 2).
            mat.SetEmission(Color.white * intensity);
        }

        public static void SetEmission(this Material mat, Color color)
        {
            mat.SetColor(EmissionColor, color);
        }
    }
}
