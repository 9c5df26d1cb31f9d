/*
 * Base material that holds a shader and forwards pass begin and end to it. Subclasses create the
 * shader in Init and extend SetupParameters, which here only sets counter-clockwise culling. Clone
 * builds a fresh instance of the runtime type and runs Init on it. It then copies the public
 * read-write properties and public value-type fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class Material : Resource
    {
        /// <summary>
        /// Excluded from content serialization, so a loaded material keeps its constructor's value;
        /// MaterialUnlit sets it to false.
        /// </summary>
        [ContentSerializerIgnore]
        public bool Iluminated;
        public bool AlphaBlend;

        protected Shader m_Shader;
        protected bool m_bTickable;

        [ContentSerializerIgnore]
        public Shader Shader
        {
            get { return m_Shader; }
        }

        [ContentSerializerIgnore]
        public bool IsTickable
        {
            get { return m_bTickable; }
        }

        public Material()
        {
            Iluminated = true;
            AlphaBlend = false;
            m_bTickable = false;
        }

        public virtual void Init()
        { 
        }

        public virtual void SetupParameters(bool bSkinned, TextureResource lightmap)
        {
            Engine.Instance.Device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public virtual void BeginPass(EffectPass pass)
        {
            m_Shader.BeginPass(pass);
        }

        public virtual void EndPass()
        {
            m_Shader.EndPass();
        }

        public virtual void Tick(float fDeltaSeconds)
        {
        }

        public Material Clone()
        {
            // New material object of the same type
            Type cloneType = this.GetType();
            // Throws if the runtime type has no public parameterless constructor.
            Material clone = (Material)Activator.CreateInstance(cloneType);
            if(clone != null)
            {
                // init the new material
                clone.Init();

                // Find the parameters
                System.Reflection.PropertyInfo[] properties = cloneType.GetProperties();

                foreach (System.Reflection.PropertyInfo prop in properties)
                {
                    // Only public properties that have both get and set are copied; private
                    // state keeps its constructor values.
                    if (prop.CanWrite && prop.CanRead)
                    {
                        // Init runs before this copy so that setters find a shader. For
                        // MaterialUnlit, copying Texture goes through SetTextureMap and copying
                        // Color updates the shader's color. Shader and IsTickable have no setter
                        // and keep the clone's own values.
                        prop.SetValue(clone, prop.GetValue(this, null), null);
                    }
                }

                // Public value fields (AlphaBlend, Iluminated, DoubleSided) too; not the shader reference.
                foreach (System.Reflection.FieldInfo field in cloneType.GetFields())
                {
                    if (field.FieldType.IsValueType)
                    {
                        field.SetValue(clone, field.GetValue(this));
                    }
                }
            }

            return clone;
        }
    }
}
