/*
 * A material that drives a SkateShader with top, bottom and wheel regions, each having two colors,
 * a UV offset and a texture, plus a metal color and a specular pair. Values live in fields, and
 * Init copies them into a new shader; after that each property setter also forwards its value,
 * while before Init colors, offsets and specular values are only stored. A texture change acquires
 * the named texture through the engine and releases the previous one, and an empty slot shows the
 * engine's default diffuse texture. Dispose releases held textures, and SetupParameters refreshes
 * per-draw values before the base class runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class SkateMaterial : Material
    {
        #region Properties
        /// <summary>
        /// Cached shader values. Init sends all of them to the shader, and each setter below
        /// resends its own value once the shader exists.
        /// </summary>
        protected Vector3           m_TopColor1;
        protected Vector3           m_TopColor2;
        protected Vector3           m_BottomColor1;
        protected Vector3           m_BottomColor2;
        protected Vector3           m_WheelColor1;
        protected Vector3           m_WheelColor2;
        protected Vector3           m_MetalColor;
        protected Vector2           m_TopUVOffset;
        protected Vector2           m_BottomUVOffset;
        protected Vector2           m_WheelUVOffset;
        
        /// <summary>
        /// Texture resources held by this material, acquired with Engine.Instance.GetTexture and
        /// returned with ReleaseTexture. Null means the slot shows the default diffuse texture.
        /// </summary>
        protected TextureResource   m_TopTexture;
        protected TextureResource   m_BottomTexture;
        protected TextureResource   m_WheelTexture;

        /// <summary>
        /// These two are sent together as SpecularData, with x holding the power and y the
        /// intensity.
        /// </summary>
        protected float             m_fSpecularPower;
        protected float             m_fSpecularIntensity;

        // For Serialization
        protected Name              m_TopTextureName;
        protected Name              m_BottomTextureName;
        protected Name              m_WheelTextureName;
        /// <summary>
        /// Hidden from the content serializer, because the private helper with element name
        /// TopTexture stores the name instead. The setter writes to the shader, so Init must run
        /// before a different name is assigned.
        /// </summary>
        [ContentSerializerIgnore]
        public Name TopTexture
        {
            // Returns Name.EmptyName when no texture is held, and SetTopTexture compares new names
            // against this value.
            get { return m_TopTexture == null ? Name.EmptyName : m_TopTexture.ResourceName;  }
            set
            {
                SetTopTexture( value );
            }
        }
        [ContentSerializerIgnore]
        public Name BottomTexture
        {
            get { return m_BottomTexture == null ? Name.EmptyName : m_BottomTexture.ResourceName; }
            set
            {
                SetBottomTexture( value );
            }
        }
        [ContentSerializerIgnore]
        public Name WheelTexture
        {
            get { return m_WheelTexture == null ? Name.EmptyName : m_WheelTexture.ResourceName; }
            set
            {
                SetWheelTexture( value );
            }
        }

        /// <summary>
        /// Both specular setters resend power and intensity as one vector, so changing either one
        /// keeps the other as stored.
        /// </summary>
        public float SpecularPower
        {
            get { return m_fSpecularPower; }
            set
            {
                m_fSpecularPower = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).SpecularData = new Vector2( m_fSpecularPower, m_fSpecularIntensity );
                }               
            }
        }
        public float SpecularIntensity
        {
            get { return m_fSpecularIntensity; }
            set
            {
                m_fSpecularIntensity = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).SpecularData = new Vector2( m_fSpecularPower, m_fSpecularIntensity );
                }  
            }
        }

        /// <summary>
        /// The value is stored even before Init, and Init then copies it into the shader, so the
        /// order of setting and initializing does not matter for it.
        /// </summary>
        public Vector3 TopColor1
        {
            get { return m_TopColor1; }
            set
            {
                m_TopColor1 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).TopColor1 = m_TopColor1;
                }
            }
        }
        public Vector3 TopColor2
        {
            get { return m_TopColor2; }
            set
            {
                m_TopColor2 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).TopColor2 = m_TopColor2;
                }
            }
        }
        public Vector3 BottomColor1
        {
            get { return m_BottomColor1; }
            set
            {
                m_BottomColor1 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).BottomColor1 = m_BottomColor1;
                }
            }
        }
        public Vector3 BottomColor2
        {
            get { return m_BottomColor2; }
            set
            {
                m_BottomColor2 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).BottomColor2 = m_BottomColor2;
                }
            }
        }
        public Vector3 WheelColor1
        {
            get { return m_WheelColor1; }
            set
            {
                m_WheelColor1 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).WheelColor1 = m_WheelColor1;
                }
            }
        }
        public Vector3 WheelColor2
        {
            get { return m_WheelColor2; }
            set
            {
                m_WheelColor2 = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).WheelColor2 = m_WheelColor2;
                }
            }
        }

        public Vector3 MetalColor
        {
            get { return m_MetalColor; }
            set
            {
                m_MetalColor = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).MetalColor = m_MetalColor;
                }
            }
        }

        /// <summary>
        /// UV offsets follow the same pattern as the colors, with one offset per region.
        /// </summary>
        public Vector2 TopUVOffset
        {
            get { return m_TopUVOffset; }
            set
            {
                m_TopUVOffset = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).TopUVOffset = m_TopUVOffset;
                }
            }
        }
        public Vector2 BottomUVOffset
        {
            get { return m_BottomUVOffset; }
            set
            {
                m_BottomUVOffset = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).BottomUVOffset = m_BottomUVOffset;
                }
            }
        }
        public Vector2 WheelUVOffset
        {
            get { return m_WheelUVOffset; }
            set
            {
                m_WheelUVOffset = value;
                if ( m_Shader != null )
                {
                    (m_Shader as SkateShader).WheelUVOffset = m_WheelUVOffset;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Empty names mean Init loads no textures unless deserialization has filled the names in
        /// through the helpers.
        /// </summary>
        public SkateMaterial()
        {
            m_TopTextureName = Name.EmptyName;
            m_BottomTextureName = Name.EmptyName;
            m_WheelTextureName = Name.EmptyName;
        }
        #endregion

        #region Overridden inherited Functions
        /// <summary>
        /// Sets up the shader, copies every stored value into it and loads the named textures.
        /// </summary>
        public override void Init()
        {
            SkateShader shader = new SkateShader();
            shader.InitShader();
            // The values set below go to this clone, not to the shader that InitShader prepared.
            shader = shader.Clone() as SkateShader;
            shader.Technique = "SkateSkinned";
            // This must be assigned before the texture setters below, because they write through
            // m_Shader.
            m_Shader = shader;
            
            shader.TopColor1 = m_TopColor1;
            shader.TopColor2 = m_TopColor2;
            shader.BottomColor1 = m_BottomColor1;
            shader.BottomColor2 = m_BottomColor2;
            shader.WheelColor1 = m_WheelColor1;
            shader.WheelColor2 = m_WheelColor2;
            shader.MetalColor = m_MetalColor;
            shader.TopUVOffset = m_TopUVOffset;
            shader.BottomUVOffset = m_BottomUVOffset;
            shader.WheelUVOffset = m_WheelUVOffset;

            // Loads the textures named by the serialized data. The setters skip a name equal to
            // the current one, so every slot gets the default texture first for an empty name.
            shader.TopTexture = shader.BottomTexture = shader.WheelTexture = Engine.Instance.DefaultDiffuseTexture;
            SetTopTexture( m_TopTextureName );
            SetBottomTexture( m_BottomTextureName );
            SetWheelTexture( m_WheelTextureName );

            shader.SpecularData = new Vector2( m_fSpecularPower, m_fSpecularIntensity );
        }

        /// <summary>
        /// Assigning the empty name through each setter releases the held texture and points that
        /// shader slot back at the default texture before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
              if ( m_TopTexture != null )
              {
                  SetTopTexture( Name.EmptyName );
              }

              if ( m_BottomTexture != null )
              {
                  SetBottomTexture( Name.EmptyName );
              }

              if ( m_WheelTexture != null )
              {
                  SetWheelTexture( Name.EmptyName );
              }
            }

 	        // This runs whether or not disposing is true, after the textures are released.
 	        base.Dispose( disposing );
        }

        /// <summary>
        /// On every call, refreshes the view-projection matrix from the engine and applies the
        /// light parameters, then lets the base class set its own parameters.
        /// </summary>
        public override void SetupParameters( bool bSkinned, TextureResource lightmap )
        {
            SkateShader shader = m_Shader as SkateShader;
            
            shader.ViewProj = Engine.Instance.ViewProjectionMatrix;

            shader.ApplyLightParameters();

            base.SetupParameters( bSkinned, lightmap );
        }
        #endregion

        #region Setting/Getting Functions
        /// <summary>
        /// Nothing happens when the name equals the current one, so a texture is not released and
        /// reacquired. Otherwise the old resource is released, a new one is acquired only for a
        /// valid name, and the shader slot gets that texture or the default. For example, going
        /// from a texture named A to the empty name releases A, leaves m_TopTexture null and shows
        /// DefaultDiffuseTexture.
        /// </summary>
        protected void SetTopTexture( Name textureName )
        {
             if ( TopTexture != textureName )
             {
                if ( m_TopTexture != null )
                {
                    // The old texture is released before the new lookup, so a change never holds
                    // both at once.
                    Engine.Instance.ReleaseTexture( m_TopTexture );
                    m_TopTexture = null;
                }

                if ( textureName.IsValid )
                {
                    // If the engine returns null here, the slot below still falls back to the
                    // default texture.
                    m_TopTexture = Engine.Instance.GetTexture( textureName );
                }

                (m_Shader as SkateShader).TopTexture = m_TopTexture == null ? Engine.Instance.DefaultDiffuseTexture : m_TopTexture.Texture;
             }
        }
        /// <summary>
        /// Same steps as SetTopTexture, for the bottom slot.
        /// </summary>
        protected void SetBottomTexture( Name textureName )
        {
             if ( BottomTexture != textureName )
             {
                if ( m_BottomTexture != null )
                {
                    Engine.Instance.ReleaseTexture( m_BottomTexture );
                    m_BottomTexture = null;
                }

                if ( textureName.IsValid )
                {
                    m_BottomTexture = Engine.Instance.GetTexture( textureName );
                }

                (m_Shader as SkateShader).BottomTexture = m_BottomTexture == null ? Engine.Instance.DefaultDiffuseTexture : m_BottomTexture.Texture;
             }
        }
        /// <summary>
        /// Same steps as SetTopTexture, for the wheel slot.
        /// </summary>
        protected void SetWheelTexture( Name textureName )
        {
             if ( WheelTexture != textureName )
             {
                if ( m_WheelTexture != null )
                {
                    Engine.Instance.ReleaseTexture( m_WheelTexture );
                    m_WheelTexture = null;
                }

                if ( textureName.IsValid )
                {
                    m_WheelTexture = Engine.Instance.GetTexture( textureName );
                }

                (m_Shader as SkateShader).WheelTexture = m_WheelTexture == null ? Engine.Instance.DefaultDiffuseTexture : m_WheelTexture.Texture;
             }
        }
        #endregion

        #region Serialization Helpers
        /// <summary>
        /// Serialized under the element name TopTexture as a plain string and turned back into a
        /// Name on load. Only Init and this helper read the stored name.
        /// </summary>
        [ContentSerializer(ElementName = "TopTexture")]
        private string TopTextureSerializationHelper
        {
            get { return m_TopTextureName.ToString(); }

            set
            {
                m_TopTextureName = new Name( value );
            }
        }

        /// <summary>
        /// Same conversion for the bottom texture name.
        /// </summary>
        [ContentSerializer(ElementName = "BottomTexture")]
        private string BottomTextureSerializationHelper
        {
            get { return m_BottomTextureName.ToString(); }

            set
            {
                m_BottomTextureName = new Name( value );
            }
        }

        /// <summary>
        /// Same conversion for the wheel texture name.
        /// </summary>
        [ContentSerializer(ElementName = "WheelTexture")]
        private string WheelTextureSerializationHelper
        {
            get { return m_WheelTextureName.ToString(); }

            set
            {
                m_WheelTextureName = new Name( value );
            }
        }
        #endregion
    }
}
