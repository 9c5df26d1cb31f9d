using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    /// <summary>
    /// Material drawn with the unlit shader: one texture tinted by a flat colour, with no lighting.
    /// </summary>
    public class MaterialUnlit : Material
    {
        protected TextureResource m_Texture = null;
        protected Name m_TextureMapName = null;

        protected Vector3 m_Color;

        [ContentSerializerIgnore]
        public Name Texture
        {
            get
            {
                if (m_Texture == null)
                    return Name.EmptyName;
                
                return m_Texture.ResourceName;
            }

            set
            {
                SetTextureMap(value);
            }
        }

        /// <summary>
        /// The texture name is stored as a plain string; on load only the name is set, and the
        /// texture is fetched when Init runs.
        /// </summary>
        [ContentSerializer(ElementName = "Texture")]
        private string TextureSerializationHelper
        {
            get { return m_TextureMapName.ToString(); }
            set { m_TextureMapName = new Name(value); }
        }

        public Vector3 Color
        {
            set
            {
                m_Color = value;
                // Before Init there is no shader, so the colour is only kept here and Init passes
                // it on later.
                if (m_Shader != null)
                {
                    ((DefaultUnlitShader)m_Shader).UnlitColor = m_Color;
                }
            }

            get { return m_Color; }
        }

        public MaterialUnlit()
        {
            Iluminated = false;

            m_TextureMapName = Name.EmptyName;
            m_Color = Vector3.One;
        }

        public override void Init()
        {
            // Each material gets its own copy of the shared unlit shader so its texture and colour
            // do not affect other materials.
            m_Shader = Engine.Instance.DefaultUnlitShader.Clone();
            DefaultUnlitShader shader = (DefaultUnlitShader)m_Shader;
            shader.Technique = "PlainTexture";
            shader.UnlitColor = m_Color;

            // The texture can only be attached now, once the shader exists. SetTextureMap skips a
            // name equal to the current one, so the default texture is bound first for an empty one.
            shader.TextureMap = Engine.Instance.DefaultDiffuseTexture;
            SetTextureMap(m_TextureMapName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting the empty name releases the held texture through the normal path.
                if (m_Texture != null)
                    SetTextureMap(Name.EmptyName);
            }

            base.Dispose(disposing);
        }

        public override void SetupParameters(bool bSkinned, TextureResource lightmap)
        {
            DefaultUnlitShader shader = (DefaultUnlitShader)m_Shader;
            shader.WorldViewProj = Engine.Instance.WorldViewProjectionMatrix;
            base.SetupParameters(bSkinned, lightmap);
        }

        protected void SetTextureMap(Name textureName)
        {
            // The name is kept for serialization. Before Init there is no shader, so only the name
            // is stored and Init fetches the texture. Setting the current name again does nothing,
            // so the texture is not released and fetched again.
            m_TextureMapName = textureName;
            if (m_Shader != null && Texture != textureName)
            {
                if (m_Texture != null)
                {
                    // The old texture is released before the new one is fetched, so each material
                    // holds at most one texture at a time.
                    Engine.Instance.ReleaseTexture(m_Texture);
                    m_Texture = null;
                }

                if (textureName.IsValid)
                {
                    m_Texture = Engine.Instance.GetTexture(textureName);
                }

                DefaultUnlitShader shader = (DefaultUnlitShader)m_Shader;
                // Without a texture the shader falls back to the engine's default diffuse texture.
                shader.TextureMap = (m_Texture != null) ? m_Texture.Texture : Engine.Instance.DefaultDiffuseTexture;
            }
        }
    }
}
