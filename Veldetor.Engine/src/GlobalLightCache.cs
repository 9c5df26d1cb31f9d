using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// Lighting of the proxy being rendered. WorldProxy sets ambient and fog once per view and,
    /// before each illuminated proxy, resets the lights and adds those that reach it; the shaders
    /// upload it all in ApplyLightParameters. Used by the render thread only.
    /// </summary>
    public static class GlobalLightCache
    {
        /// <summary>
        /// Lights one proxy can receive; lights past it are dropped. The effects declare their
        /// light arrays with this size.
        /// </summary>
        public const int MaxLights = 8;

        public static Color AmbientLight;
        public static Color FogColor;
        /// <summary>
        /// X is the distance where fog begins, Y where it is full.
        /// </summary>
        public static Vector2 FogRange;

        /// <summary>
        /// Number of valid entries in the light arrays.
        /// </summary>
        public static int LightCount;

        /// <summary>
        /// Per light: X is 0 for a directional light and 1 for a point light; Y is the range,
        /// 0 for no falloff.
        /// </summary>
        public static Vector4[] LightData = new Vector4[MaxLights];

        /// <summary>
        /// World position of each light.
        /// </summary>
        public static Vector3[] LightPosition = new Vector3[MaxLights];

        /// <summary>
        /// Direction each light shines in: the light's forward axis.
        /// </summary>
        public static Vector3[] LightDirection = new Vector3[MaxLights];

        /// <summary>
        /// Colour of each light times its multiplier.
        /// </summary>
        public static Vector3[] LightDiffuse = new Vector3[MaxLights];

        public static void Reset()
        {
            LightCount = 0;
        }

        /// <summary>
        /// A light used for static lighting on a lightmapped proxy is already in the lightmap, so
        /// bStaticLighting leaves it out.
        /// </summary>
        public static void AddDirectionalLight(DirectionalLightProxy light, bool bStaticLighting)
        {
            if (!bStaticLighting)
            {
                AddLight(light, light.Color, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// As AddDirectionalLight; the range is the light's radius, whose 0 means no falloff.
        /// </summary>
        public static void AddPointLight(PointLightProxy light, bool bStaticLighting)
        {
            if (!bStaticLighting)
            {
                AddLight(light, light.Color, 1.0f, light.Radius);
            }
        }

        /// <summary>
        /// Sets the light parameters of an effect, given in the order LightCount, LightData,
        /// LightPosition, LightDirection, LightDiffuse. An entry is null when the effect lacks that
        /// parameter. The arrays are always sent whole (MaxLights entries).
        /// </summary>
        public static void ApplyLights(EffectParameter[] lightParameters)
        {
            if (lightParameters[0] != null)
                lightParameters[0].SetValue(LightCount);
            if (lightParameters[1] != null)
                lightParameters[1].SetValue(LightData);
            if (lightParameters[2] != null)
                lightParameters[2].SetValue(LightPosition);
            if (lightParameters[3] != null)
                lightParameters[3].SetValue(LightDirection);
            if (lightParameters[4] != null)
                lightParameters[4].SetValue(LightDiffuse);
        }

        private static void AddLight(LightProxy light, Color color, float fType, float fRange)
        {
            if (LightCount < MaxLights)
            {
                LightData[LightCount] = new Vector4(fType, fRange, 0.0f, 0.0f);
                LightPosition[LightCount] = light.WorldMatrix.Translation;
                LightDirection[LightCount] = Vector3.Normalize(light.WorldMatrix.Forward);
                LightDiffuse[LightCount] = color.ToVector3() * light.Multiplier;

                LightCount++;
            }
        }
    }
}
