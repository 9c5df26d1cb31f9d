/*
 * Wraps two effects: one tints and textures a model split into top, bottom and wheel parts plus a
 * metal colour, with lighting and fog, and one draws a checkpoint marker driven by time and two
 * noise textures. Each class loads its effect in InitShader. The GetParameters override then looks
 * up every named parameter once and caches the handles, so the property setters can write values
 * straight to the effect. For the first class, ApplyLightParameters pulls ambient, fog and light
 * data from the global light cache. Its ambient, fog colour and fog range setters skip the write
 * when the value is unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Veldetor.Engine
{
    public class SkateShader : Shader
    {
        #region Members.

        /// <summary>
        /// Handles cached by GetParameters; they stay null until an effect has loaded, so using a
        /// setter before then throws a NullReferenceException.
        /// </summary>
        protected EffectParameter m_ViewProj = null;
        protected EffectParameter m_AmbientColor = null;
        protected EffectParameter m_EyePosition = null;
        protected EffectParameter m_SpecularData = null;
        protected EffectParameter m_TopTexture = null;
        protected EffectParameter m_TopColor1 = null;
        protected EffectParameter m_TopColor2 = null;
        protected EffectParameter m_TopUVOffset = null;
        protected EffectParameter m_BottomTexture = null;
        protected EffectParameter m_BottomColor1 = null;
        protected EffectParameter m_BottomColor2 = null;
        protected EffectParameter m_BottomUVOffset = null;
        protected EffectParameter m_WheelTexture = null;
        protected EffectParameter m_WheelColor1 = null;
        protected EffectParameter m_WheelColor2 = null;
        protected EffectParameter m_WheelUVOffset = null;
        protected EffectParameter m_MetalColor = null;
        protected EffectParameter m_FogColor = null;
        protected EffectParameter m_FogRange = null;

        /// <summary>
        /// Five light handles in a fixed order (count, data, position, direction, diffuse), passed
        /// to GlobalLightCache.ApplyLights as one array.
        /// </summary>
        protected EffectParameter[] m_LightParameters = null;

        /// <summary>
        /// Last values sent for ambient, fog colour and fog range, so repeated identical lighting
        /// skips the effect write; because they start at black and zero, a first assignment of
        /// black or zero is never sent.
        /// </summary>
        protected Color m_AmbientColorValue = Color.Black;
        protected Color m_FogColorValue = Color.Black;
        protected Vector2 m_FogRangeValue = Vector2.Zero;
        #endregion

        #region Properties.
        /// <summary>
        /// Write-only pass-throughs: every assignment goes straight to the effect, with no change
        /// check.
        /// </summary>
        public Matrix ViewProj { set { m_ViewProj.SetValue(value); } }
        public Texture TopTexture { set { m_TopTexture.SetValue(value); } }
        public Texture BottomTexture { set { m_BottomTexture.SetValue(value); } }
        public Texture WheelTexture { set { m_WheelTexture.SetValue(value); } }
        public Vector3 TopColor1 { set { m_TopColor1.SetValue(value); } }
        public Vector3 TopColor2 { set { m_TopColor2.SetValue(value); } }
        public Vector3 BottomColor1 { set { m_BottomColor1.SetValue(value); } }
        public Vector3 BottomColor2 { set { m_BottomColor2.SetValue(value); } }
        public Vector3 WheelColor1 { set { m_WheelColor1.SetValue(value); } }
        public Vector3 WheelColor2 { set { m_WheelColor2.SetValue(value); } }
        public Vector3 MetalColor { set { m_MetalColor.SetValue(value); } }
        public Vector2 TopUVOffset { set { m_TopUVOffset.SetValue(value); } }
        public Vector2 BottomUVOffset { set { m_BottomUVOffset.SetValue(value); } }
        public Vector2 WheelUVOffset { set { m_WheelUVOffset.SetValue(value); } }

        public Color AmbientColor
        {
            set
            {
                // Compared as a Color, then sent as a Vector3 in 0 to 1 range, so (255, 128, 0)
                // becomes about (1, 0.5, 0) and alpha is dropped.
                if (m_AmbientColorValue != value)
                {
                    m_AmbientColorValue = value;
                    m_AmbientColor.SetValue(m_AmbientColorValue.ToVector3());
                }
            }
        }
        public Vector3 EyePosition { set { m_EyePosition.SetValue(value); } }
        public Vector2 SpecularData { set { m_SpecularData.SetValue(value); } }

        public Color FogColor
        {
            set
            {
                if (m_FogColorValue != value)
                {
                    m_FogColorValue = value;
                    m_FogColor.SetValue(m_FogColorValue.ToVector3());
                }
            }
        }

        public Vector2 FogRange
        {
            set
            {
                // Vector2 equality is exact per component, so even a tiny change in the range
                // triggers a write.
                if (m_FogRangeValue != value)
                {
                    m_FogRangeValue = value;
                    m_FogRange.SetValue(m_FogRangeValue);
                }
            }
        }
        #endregion

        #region Methods.
        /// <summary>
        /// Returns false when the effect did not load, which lets the caller tell that this shader
        /// is unusable.
        /// </summary>
        public override bool InitShader()
        {
            Load("Engine/Effects/Skate");
            return m_Effect != null;
        }

        /// <summary>
        /// Goes through the caching setters, so only changed ambient or fog values reach the
        /// effect, while the light handle array is handed on every time.
        /// </summary>
        public override void ApplyLightParameters()
        {
            AmbientColor = GlobalLightCache.AmbientLight;
            FogColor = GlobalLightCache.FogColor;
            FogRange = GlobalLightCache.FogRange;
            GlobalLightCache.ApplyLights(m_LightParameters);
        }

        protected override void GetParameters()
        {
            // With no loaded effect, every handle stays null; the base hook still runs in both
            // cases.
            if (m_Effect != null)
            {
                m_ViewProj = m_Effect.Parameters["ViewProj"];
                m_TopTexture = m_Effect.Parameters["TopTexture"];
                m_TopColor1 = m_Effect.Parameters["TopColor1"];
                m_TopColor2 = m_Effect.Parameters["TopColor2"];
                m_TopUVOffset = m_Effect.Parameters["TopUVOffset"];
                m_BottomTexture = m_Effect.Parameters["BottomTexture"];
                m_BottomColor1 = m_Effect.Parameters["BottomColor1"];
                m_BottomColor2 = m_Effect.Parameters["BottomColor2"];
                m_BottomUVOffset = m_Effect.Parameters["BottomUVOffset"];
                m_WheelTexture = m_Effect.Parameters["WheelTexture"];
                m_WheelColor1 = m_Effect.Parameters["WheelColor1"];
                m_WheelColor2 = m_Effect.Parameters["WheelColor2"];
                m_WheelUVOffset = m_Effect.Parameters["WheelUVOffset"];
                m_MetalColor = m_Effect.Parameters["MetalColor"];
                m_AmbientColor = m_Effect.Parameters["AmbientColor"];
                m_EyePosition = m_Effect.Parameters["EyePosition"];
                m_SpecularData = m_Effect.Parameters["SpecularData"];
                m_FogColor = m_Effect.Parameters["FogColor"];
                m_FogRange = m_Effect.Parameters["FogRange"];
                // The array is rebuilt on each call, so handles from an earlier effect never mix
                // with the current one.
                m_LightParameters = new EffectParameter[5];
                m_LightParameters[0] = m_Effect.Parameters["LightCount"];
                m_LightParameters[1] = m_Effect.Parameters["LightData"];
                m_LightParameters[2] = m_Effect.Parameters["LightPosition"];
                m_LightParameters[3] = m_Effect.Parameters["LightDirection"];
                m_LightParameters[4] = m_Effect.Parameters["LightDiffuse"];
            }
            base.GetParameters();
        }
        #endregion
    }

    public class CheckpointIndicatorShader : Shader
    {
        #region Members.

        /// <summary>
        /// Handles for the checkpoint effect, filled by GetParameters and null before then.
        /// </summary>
        protected EffectParameter m_WorldViewProj = null;
        protected EffectParameter m_Time = null;
        protected EffectParameter m_UnlitColor = null;
        protected EffectParameter m_TextureMap = null;
        protected EffectParameter m_NoiseMap = null;
        protected EffectParameter m_Noise2Map = null;

        #endregion

        #region Properties.
        public Matrix WorldViewProj { set { m_WorldViewProj.SetValue(value); } }
        /// <summary>
        /// Unlike the fog setters above, these write on every assignment, so an animated Time value
        /// reaches the effect each time it is set.
        /// </summary>
        public float Time { set { m_Time.SetValue(value); } }
        public Vector3 UnlitColor { set { m_UnlitColor.SetValue(value); } }
        public Texture TextureMap { set { m_TextureMap.SetValue(value); } }
        public Texture NoiseMap { set { m_NoiseMap.SetValue(value); } }
        public Texture Noise2Map { set { m_Noise2Map.SetValue(value); } }
        #endregion

        #region Methods.
        /// <summary>
        /// Same load-and-check pattern as the first shader, with a different effect asset.
        /// </summary>
        public override bool InitShader()
        {
            Load("Engine/Effects/CheckpointIndicator");
            return m_Effect != null;
        }

        /// <summary>
        /// Looks up only the handles this effect exposes; there is no light array, so lighting is
        /// not fed to this shader here.
        /// </summary>
        protected override void GetParameters()
        {
            if (m_Effect != null)
            {
                m_WorldViewProj = m_Effect.Parameters["WorldViewProj"];
                m_Time = m_Effect.Parameters["Time"];
                m_UnlitColor = m_Effect.Parameters["UnlitColor"];
                m_TextureMap = m_Effect.Parameters["TextureMap"];
                m_NoiseMap = m_Effect.Parameters["NoiseMap"];
                m_Noise2Map = m_Effect.Parameters["Noise2Map"];
            }
            base.GetParameters();
        }
        #endregion

    }
}
