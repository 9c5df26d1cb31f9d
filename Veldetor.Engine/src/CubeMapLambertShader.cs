/*
 * Extends the default Lambert shader with a cube map texture and a color modulator for it. It
 * loads its own effect and binds the two extra parameters, then leaves the inherited ones to the
 * base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class CubeMapLambertShader : DefaultLambertShader
    {
        protected EffectParameter m_CubeMap;
        protected EffectParameter m_CubeMapModulator;

        public Texture CubeMap
        {
            set { m_CubeMap.SetValue(value); }
        }

        public Vector3 CubeMapModulator
        {
            set { m_CubeMapModulator.SetValue(value); }
        }


        public override bool InitShader()
        {
            Load("Engine/Effects/CubeMapLambert");
            return m_Effect != null;
        }

        /// <summary>
        /// Binds only the two cube-map parameters itself and leaves every shared one to the base
        /// class, looked up from the same effect.
        /// </summary>
        protected override void GetParameters()
        {
            if (m_Effect != null)
            {
                m_CubeMap = m_Effect.Parameters["CubeMap"];
                m_CubeMapModulator = m_Effect.Parameters["CubeMapModulator"];
            }

            base.GetParameters();
        }
    }
}
