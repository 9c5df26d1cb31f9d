/*
 * Binds a clone of the engine's default Lambert shader with fixed settings: the default diffuse
 * texture, white diffuse color, and specular data of 25 and 1. Before each draw, SetupParameters
 * refreshes the view-projection and light values. It then picks the technique from the skinned
 * flag and the lightmap, and hands over to the base material last.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class MaterialDefault : Material
    {
        public DefaultLambertShader m_MyShader;

        public override void Init()
        {
            m_Shader = Engine.Instance.DefaultLambertShader.Clone();
            m_MyShader = m_Shader as DefaultLambertShader;
            m_MyShader.Technique = "Lambert";
            m_MyShader.DiffuseMap = Engine.Instance.DefaultDiffuseTexture;
            m_MyShader.DiffuseColor = Vector3.One;
            m_MyShader.SpecularData = new Vector2(25, 1.0f);
        }

        public override void SetupParameters(bool bSkinned, TextureResource lightmap)
        {
            m_MyShader.ViewProj = Engine.Instance.ViewProjectionMatrix;
            m_MyShader.ApplyLightParameters();
            if (bSkinned)
                m_MyShader.Technique = "LambertSkinned";
            else
            {
                // Only the unskinned path sets World; the skinned technique gets no world matrix
                // from here.
                m_MyShader.World = Engine.Instance.WorldMatrix;
                if (lightmap == null)
                    m_MyShader.Technique = "Lambert";
                else
                {
                    m_MyShader.Technique = "LambertWithLightmap";
                    m_MyShader.Lightmap = lightmap.Texture;
                }
            }
            base.SetupParameters(bSkinned, lightmap);
        }
    }
}
