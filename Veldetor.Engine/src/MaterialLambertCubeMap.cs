using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class MaterialLambertCubeMap : MaterialLambert
    {
        protected TextureResource   m_CubeTexture;
        protected Name              m_CubeMapName;
        protected Vector3           m_CubeMapModulator;


        public MaterialLambertCubeMap()
        {
            m_CubeMapName       = Name.EmptyName;
            m_CubeMapModulator  = Vector3.One;

            m_fSpecularPower    = 25.0f;
            m_fSpecularIntensity = 1.0f;
        }


        public override void Init()
        {
            // Clones the shared shader so per-material parameters do not leak between materials.
            m_Shader = Engine.Instance.CubeMapLambertShader.Clone();
            m_LambertShader = (DefaultLambertShader)m_Shader;
            m_LambertShader.Technique = "Lambert";

            ((CubeMapLambertShader)m_LambertShader).CubeMapModulator = m_CubeMapModulator;

            // The texture names come from deserialization, so the textures are resolved here and
            // not in the constructor. An empty diffuse name keeps the default texture set first.
            m_LambertShader.DiffuseMap = Engine.Instance.DefaultDiffuseTexture;
            SetDiffuseMap( m_DiffuseMapName );
            SetCubeMap (m_CubeMapName );

            m_LambertShader.DiffuseColor = m_DiffuseColor;
            m_LambertShader.SpecularData = new Vector2( m_fSpecularPower, m_fSpecularIntensity );
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_CubeTexture != null)
            {
                // Routes through SetCubeMap so the texture reference is handed back through
                // ReleaseTexture.
                SetCubeMap( Name.EmptyName );
            }

            base.Dispose(disposing);
        }


        protected void SetCubeMap( Name textureName )
        {
            // The name is kept for serialization; before Init only the name is stored. Does
            // nothing when the same texture is already set.
            m_CubeMapName = textureName;
            if (m_LambertShader != null && CubeTexture != textureName)
            {
                // release old texture
                if (m_CubeTexture != null)
                {
                    Engine.Instance.ReleaseTexture( m_CubeTexture );
                    m_CubeTexture = null;
                }

                // get new texture
                if (textureName.IsValid)
                {
                    m_CubeTexture = Engine.Instance.GetTexture( textureName );
                }

                // update shader cache
                ((CubeMapLambertShader)m_LambertShader).CubeMap = (m_CubeTexture != null) ? m_CubeTexture.Texture : Engine.Instance.DefaultDiffuseTexture;
            }
        }

        #region buggy zone

        // Name of the texture we are applying to this material (cube map type)
        [ContentSerializerIgnore]
        public Name CubeTexture
        {
            get { return (m_CubeTexture == null) ? Name.EmptyName : m_CubeTexture.ResourceName; }
            set { SetCubeMap( value ); }
        }

        // color modulator for the reflection
        public Vector3 CubeMapModulator
        {
            get { return m_CubeMapModulator; }
            set
            {
                m_CubeMapModulator = value;
                // Before Init there is no shader, so the value is only stored and applied in Init.
                if (m_LambertShader != null)
                {
                    ((CubeMapLambertShader)m_LambertShader).CubeMapModulator = m_CubeMapModulator;
                }
            }
        }

        // Using custom get() for serialization will crash the engine when attempting to read data
        // Using serialization helper won't
        #region workaround necessary to fix engine content reader
        [ContentSerializer(ElementName="CubeTexture")]
        private string CubeTextureSerializationHelper
        {
            get { return m_CubeMapName.ToString(); }
            // Sets only the name. The texture is loaded when Init calls SetCubeMap.
            set { m_CubeMapName = new Name( value ); }
        }
        #endregion
        #endregion
    }
}
