/*
 * Wraps the unlit effect loaded from Engine/Effects/DefaultUnlit. InitShader loads it,
 * GetParameters looks up the effect parameters by name, and the write-only properties forward each
 * value straight into its cached parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class DefaultUnlitShader : Shader
    {
        protected   EffectParameter m_WorldViewProj;
        protected   EffectParameter m_UnlitColor;
        protected   EffectParameter m_TextureMap;

        protected   EffectParameter m_World;
        protected   EffectParameter m_View;
        protected   EffectParameter m_Projection;


        //
        // Accessors
        //
        public Matrix WorldViewProj
        {
            set {   m_WorldViewProj.SetValue( value ); }
        }

        public Vector3 UnlitColor
        {
            set {   m_UnlitColor.SetValue( value ); }
        }

        public Texture TextureMap
        {
            set {   m_TextureMap.SetValue( value ); }
        }

        public Matrix World
        {
            // Both a combined WorldViewProj and separate World, View and Projection matrices are
            // exposed, and each setter writes only its own parameter.
            set {   m_World.SetValue( value ); }
        }

        public Matrix View
        {
            set {   m_View.SetValue( value ); }
        }

        public Matrix Projection
        {
            set {   m_Projection.SetValue( value ); }
        }


        //
        // Methods
        //
        public override bool InitShader()
        {
            Load( "Engine/Effects/DefaultUnlit" );

            // Success means only that an effect was loaded; the parameter lookups are not checked
            // here.
            return ( m_Effect != null );
        }

        protected override void GetParameters()
        {
            if (m_Effect != null)
            {
                // These names must match the parameters declared in the effect file.
                m_WorldViewProj = m_Effect.Parameters[ "WorldViewProj" ];
                m_UnlitColor    = m_Effect.Parameters[ "UnlitColor" ];
                m_TextureMap    = m_Effect.Parameters[ "TextureMap" ];

                m_World       = m_Effect.Parameters[ "World" ];
                m_View        = m_Effect.Parameters[ "View" ];
                m_Projection  = m_Effect.Parameters[ "Projection" ];
            }

            // The base class lookups run after this class has cached its own parameters.
            base.GetParameters();
        }
    }
}
