/*
 * Lambert material whose diffuse texture, diffuse color, specular power and specular intensity can
 * be set before or after Init. Values set before Init are only stored in fields; Init clones the
 * engine's default Lambert shader and pushes them all, and later property sets write straight to
 * the shader. The diffuse texture is held as a resource taken from the engine with GetTexture and
 * given back with ReleaseTexture, either when SetDiffuseMap replaces it or on Dispose.
 * SetupParameters runs per draw and also sets the device's cull mode.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
    public class MaterialLambert : Material
    {
        public bool DoubleSided = false;
        protected DefaultLambertShader m_LambertShader = null;
        protected TextureResource m_DiffuseTexture = null;
        protected Name m_DiffuseMapName = Name.EmptyName;
        protected Vector3 m_DiffuseColor;
        protected float m_fSpecularPower = 25.0f;
        protected float m_fSpecularIntensity = 1.0f;

        [ContentSerializerIgnore]
        public Name DiffuseTexture { get { return (m_DiffuseTexture == null) ? Name.EmptyName : m_DiffuseTexture.ResourceName; } set { SetDiffuseMap(value); } }
        public Vector3 DiffuseColor { get { return m_DiffuseColor; } set { m_DiffuseColor = value; if (m_LambertShader != null) m_LambertShader.DiffuseColor = m_DiffuseColor; } }
        /// <summary>
        /// Power and intensity travel to the shader together as one Vector2, so each of the two
        /// setters rebuilds the pair from both fields.
        /// </summary>
        public float SpecularPower { get { return m_fSpecularPower; } set { m_fSpecularPower = value; if (m_LambertShader != null) m_LambertShader.SpecularData = new Vector2(m_fSpecularPower, m_fSpecularIntensity); } }
        public float SpecularIntensity { get { return m_fSpecularIntensity; } set { m_fSpecularIntensity = value; if(m_LambertShader != null) m_LambertShader.SpecularData = new Vector2(m_fSpecularPower, m_fSpecularIntensity); } }

        /// <summary>
        /// Init must run before SetupParameters, which dereferences the shader unconditionally.
        /// </summary>
        public override void Init()
        {
            m_Shader = Engine.Instance.DefaultLambertShader.Clone();
            m_LambertShader = m_Shader as DefaultLambertShader;
            m_LambertShader.Technique = "Lambert";
            // SetDiffuseMap skips a name equal to the current one, so an empty name would leave
            // the map unset; the default diffuse texture is bound first.
            m_LambertShader.DiffuseMap = Engine.Instance.DefaultDiffuseTexture;
            // No texture is loaded at this point, so DiffuseTexture reads empty; any valid stored
            // name differs from it and is loaded now.
            SetDiffuseMap(m_DiffuseMapName);
            m_LambertShader.DiffuseColor = m_DiffuseColor;
            m_LambertShader.SpecularData = new Vector2(m_fSpecularPower, m_fSpecularIntensity);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_DiffuseTexture != null)
            {
                // Passing the empty name releases the held texture and rebinds the engine's
                // default diffuse texture.
                SetDiffuseMap(Name.EmptyName);
            }
            base.Dispose(disposing);
        }

        public override void SetupParameters(bool bSkinned, TextureResource lightmap)
        {
            base.SetupParameters(bSkinned, lightmap);

            m_LambertShader.ViewProj = Engine.Instance.ViewProjectionMatrix;
            // For a view matrix made only of rotation and translation, the transpose's upper 3x3
            // is the inverse rotation and its fourth row is zero, so rotating the negated
            // translation by it gives the camera's world position.
            m_LambertShader.EyePosition = Vector3.Transform(-Engine.Instance.ViewMatrix.Translation, Matrix.Transpose(Engine.Instance.ViewMatrix));

            m_LambertShader.ApplyLightParameters();
            if (bSkinned)
                m_LambertShader.Technique = "LambertSkinned";
            else
            {
                m_LambertShader.World = Engine.Instance.WorldMatrix;
                if (lightmap == null)
                    m_LambertShader.Technique = "Lambert";
                else
                {
                    m_LambertShader.Technique = "LambertWithLightmap";
                    m_LambertShader.Lightmap = lightmap.Texture;
                }
            }

            // The cull mode is set on the shared device and stays in effect for later draws until
            // something else sets it.
            Engine.Instance.Device.RasterizerState = DoubleSided ? RasterizerState.CullNone : RasterizerState.CullCounterClockwise;
        }

        protected void SetDiffuseMap(Name textureName)
        {
            // The name is kept for serialization; before Init only the name is stored. Comparing
            // against the current name avoids releasing and reacquiring the same texture. With no
            // texture, the engine's default diffuse texture is bound so the shader always samples
            // something.
            m_DiffuseMapName = textureName;
            if (m_LambertShader != null && DiffuseTexture != textureName)
            {
                if(m_DiffuseTexture != null)
                {
                    Engine.Instance.ReleaseTexture(m_DiffuseTexture);
                    m_DiffuseTexture = null;
                }
                if(textureName.IsValid)
                {
                    m_DiffuseTexture = Engine.Instance.GetTexture(textureName);
                }
                m_LambertShader.DiffuseMap = (m_DiffuseTexture == null) ? Engine.Instance.DefaultDiffuseTexture : m_DiffuseTexture.Texture;
            }
        }

        [ContentSerializer(ElementName = "DiffuseTexture")]
        private string DiffuseTextureSerializationHelper { get { return m_DiffuseMapName.ToString(); } set { m_DiffuseMapName = new Name(value); } }

    }
}
