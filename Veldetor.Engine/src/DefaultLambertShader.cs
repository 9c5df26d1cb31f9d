/*
 * Wraps a Lambert lighting effect. After InitShader loads it, GetParameters looks up each named
 * effect parameter once, and the write-only properties push per-draw values (matrices, textures,
 * material, eye, specular) straight into the effect. Ambient color, fog color and fog range are
 * cached so that repeated equal values skip the upload. ApplyLightParameters fills those three and
 * the light set from GlobalLightCache. Subclasses load another effect and add parameters, so the
 * same parameter names must exist in it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class DefaultLambertShader : Shader
    {
        protected EffectParameter m_ViewProj;

        protected EffectParameter m_World;

        protected EffectParameter m_DiffuseMap;
        protected EffectParameter m_Lightmap;

        protected EffectParameter m_AmbientColor;
        protected EffectParameter m_DiffuseColor;

        protected EffectParameter m_EyePosition;
        protected EffectParameter m_SpecularData;

        protected EffectParameter m_FogColor;
        protected EffectParameter m_FogRange;

        protected EffectParameter[] m_LightParameters;

        /// <summary>
        /// Last values sent to the effect, compared against by the caching setters.
        /// </summary>
        protected Color m_AmbientColorValue;
        protected Color m_FogColorValue;

        protected Vector2 m_FogRangeValue;

        public Matrix ViewProj
        {
            set { m_ViewProj.SetValue(value); }
        }

        public Texture DiffuseMap
        {
            set { m_DiffuseMap.SetValue(value); }
        }

        public Texture Lightmap
        {
            set { m_Lightmap.SetValue(value); }
        }

        /// <summary>
        /// Uploads only on change. Color equality includes alpha while only RGB is sent, so an
        /// alpha-only change re-sends the same vector. A first value equal to the default
        /// transparent black is not sent.
        /// </summary>
        public Color AmbientColor
        {
            set
            {
                if (m_AmbientColorValue != value)
                {
                    m_AmbientColorValue = value;
                    m_AmbientColor.SetValue(m_AmbientColorValue.ToVector3());
                }
            }
        }

        public Vector3 DiffuseColor
        {
            set { m_DiffuseColor.SetValue(value); } // the material, not the lighting
        }

        public Matrix World
        {
            set { m_World.SetValue(value); }
        }

        public Vector3 EyePosition
        {
            set { m_EyePosition.SetValue(value); }
        }

        public Vector2 SpecularData
        {
            set { m_SpecularData.SetValue(value); }
        }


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

        /// <summary>
        /// Same change check as the colors; the vector is sent as is, with no conversion.
        /// </summary>
        public Vector2 FogRange
        {
            set
            {
                if (m_FogRangeValue != value)
                {
                    m_FogRangeValue = value;
                    m_FogRange.SetValue(m_FogRangeValue);
                }
            }
        }

        /// <summary>
        /// Returns false when Load left m_Effect null.
        /// </summary>
        public override bool InitShader()
        {
            Load("Engine/Effects/DefaultLambert");
            return m_Effect != null;
        }

        /// <summary>
        /// Goes through the caching setters, so unchanged ambient and fog values cost nothing per
        /// call, while the lights are handed to GlobalLightCache on every call.
        /// </summary>
        public override void ApplyLightParameters()
        {
            AmbientColor = GlobalLightCache.AmbientLight;
            FogColor = GlobalLightCache.FogColor;
            FogRange = GlobalLightCache.FogRange;
            GlobalLightCache.ApplyLights(m_LightParameters);
        }

        /// <summary>
        /// Lookups run only when an effect is loaded; otherwise the fields keep whatever they held
        /// before the base class runs.
        /// </summary>
        protected override void GetParameters()
        {
            if (m_Effect != null)
            {
                m_ViewProj = m_Effect.Parameters["ViewProj"];

                m_DiffuseMap = m_Effect.Parameters["DiffuseMap"];
                m_Lightmap = m_Effect.Parameters["Lightmap"];

                m_AmbientColor = m_Effect.Parameters["AmbientColor"];
                m_DiffuseColor = m_Effect.Parameters["DiffuseColor"];

                m_World = m_Effect.Parameters["World"];

                m_EyePosition = m_Effect.Parameters["EyePosition"];
                m_SpecularData = m_Effect.Parameters["SpecularData"];

                m_FogColor = m_Effect.Parameters["FogColor"];
                m_FogRange = m_Effect.Parameters["FogRange"];

                // A new array on each call. The slot order (count, data, position, direction,
                // diffuse) is the layout GlobalLightCache.ApplyLights receives.
                m_LightParameters = new EffectParameter[5];
                m_LightParameters[0] = m_Effect.Parameters["LightCount"];
                m_LightParameters[1] = m_Effect.Parameters["LightData"];
                m_LightParameters[2] = m_Effect.Parameters["LightPosition"];
                m_LightParameters[3] = m_Effect.Parameters["LightDirection"];
                m_LightParameters[4] = m_Effect.Parameters["LightDiffuse"];
            }

            base.GetParameters();
        }
    }
}
