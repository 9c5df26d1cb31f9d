using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// Bloom post-process. While Visible, BeginDraw (called before the frame is cleared) sends the
    /// scene to an off-screen target; Draw (run by the game's base.Draw) then extracts the scene's
    /// bright parts into a half-size target, blurs them horizontally then vertically, and draws
    /// them with the scene onto the back buffer. While not Visible nothing is redirected and Draw
    /// is not run, so the scene goes straight to the back buffer.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        #region Members

        /// <summary>Taps of the blur; the GaussianBlur effect's arrays have this many entries.</summary>
        protected const int BlurSampleCount = 15;

        protected BloomSettings m_Settings;

        protected Effect m_BloomExtractEffect;
        protected Effect m_GaussianBlurEffect;
        protected Effect m_BloomCombineEffect;

        protected RenderTarget2D m_SceneRenderTarget;
        protected RenderTarget2D m_RenderTarget1;
        protected RenderTarget2D m_RenderTarget2;

        protected VertexPositionTexture[] m_QuadVertices;

        protected float[] m_BlurWeights;
        protected Vector2[] m_BlurOffsets;

        #endregion

        #region Accessor Methods

        public BloomSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        #endregion

        #region Methods

        public BloomComponent( Game game )
            : base( game )
        {
        }

        /// <summary>
        /// Loads the bloom effects from the engine's content and creates the render targets at the
        /// size of the back buffer (the scene, with its depth format) and half of it (the bloom).
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Engine.Instance.Content;
            m_BloomExtractEffect = content.Load<Effect>( "Engine/Effects/BloomExtract" );
            m_GaussianBlurEffect = content.Load<Effect>( "Engine/Effects/GaussianBlur" );
            m_BloomCombineEffect = content.Load<Effect>( "Engine/Effects/BloomCombine" );

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            m_SceneRenderTarget = new RenderTarget2D( GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, pp.DepthStencilFormat );
            m_RenderTarget1 = new RenderTarget2D( GraphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, false, pp.BackBufferFormat, DepthFormat.None );
            m_RenderTarget2 = new RenderTarget2D( GraphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, false, pp.BackBufferFormat, DepthFormat.None );

            // A full-screen quad in clip space, texture coordinates from the top left.
            m_QuadVertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture( new Vector3( -1,  1, 0 ), new Vector2( 0, 0 ) ),
                new VertexPositionTexture( new Vector3(  1,  1, 0 ), new Vector2( 1, 0 ) ),
                new VertexPositionTexture( new Vector3( -1, -1, 0 ), new Vector2( 0, 1 ) ),
                new VertexPositionTexture( new Vector3(  1, -1, 0 ), new Vector2( 1, 1 ) ),
            };

            m_BlurWeights = new float[BlurSampleCount];
            m_BlurOffsets = new Vector2[BlurSampleCount];
        }

        protected override void UnloadContent()
        {
            m_SceneRenderTarget.Dispose();
            m_RenderTarget1.Dispose();
            m_RenderTarget2.Dispose();
        }

        /// <summary>
        /// Sends the scene drawn after this call to the off-screen target, while bloom is Visible.
        /// </summary>
        public void BeginDraw()
        {
            if( Visible )
            {
                GraphicsDevice.SetRenderTarget( m_SceneRenderTarget );
            }
        }

        /// <summary>
        /// Bright parts, blur across, blur down, then bloom plus scene onto the back buffer.
        /// </summary>
        public override void Draw( GameTime gameTime )
        {
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            m_BloomExtractEffect.Parameters["BloomThreshold"].SetValue( m_Settings.BloomThreshold );
            m_BloomExtractEffect.Parameters["SceneTexture"].SetValue( m_SceneRenderTarget );
            DrawQuad( m_BloomExtractEffect, m_RenderTarget1 );

            SetBlurParameters( 1.0f / m_RenderTarget1.Width, 0.0f );
            m_GaussianBlurEffect.Parameters["SourceTexture"].SetValue( m_RenderTarget1 );
            DrawQuad( m_GaussianBlurEffect, m_RenderTarget2 );

            SetBlurParameters( 0.0f, 1.0f / m_RenderTarget1.Height );
            m_GaussianBlurEffect.Parameters["SourceTexture"].SetValue( m_RenderTarget2 );
            DrawQuad( m_GaussianBlurEffect, m_RenderTarget1 );

            m_BloomCombineEffect.Parameters["BloomIntensity"].SetValue( m_Settings.BloomIntensity );
            m_BloomCombineEffect.Parameters["BaseIntensity"].SetValue( m_Settings.BaseIntensity );
            m_BloomCombineEffect.Parameters["BloomSaturation"].SetValue( m_Settings.BloomSaturation );
            m_BloomCombineEffect.Parameters["BaseSaturation"].SetValue( m_Settings.BaseSaturation );
            m_BloomCombineEffect.Parameters["BloomTexture"].SetValue( m_RenderTarget1 );
            m_BloomCombineEffect.Parameters["BaseTexture"].SetValue( m_SceneRenderTarget );
            DrawQuad( m_BloomCombineEffect, null );
        }

        protected void DrawQuad( Effect effect, RenderTarget2D target )
        {
            GraphicsDevice.SetRenderTarget( target );
            effect.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, m_QuadVertices, 0, 2 );
        }

        /// <summary>
        /// Gaussian weights (standard deviation BlurAmount, normalised to sum 1) for the centre and
        /// for 1..7 texels to each side along (dx, dy), the size of one texel.
        /// </summary>
        protected void SetBlurParameters( float dx, float dy )
        {
            float fTotal = 0.0f;
            for( int i = 0; i < BlurSampleCount; i++ )
            {
                int iDistance = ( i + 1 ) / 2;
                float fSign = ( i % 2 == 0 ) ? -1.0f : 1.0f;
                m_BlurOffsets[i] = new Vector2( dx, dy ) * iDistance * fSign;
                m_BlurWeights[i] = (float)Math.Exp( -( iDistance * iDistance ) / ( 2.0f * m_Settings.BlurAmount * m_Settings.BlurAmount ) );
                fTotal += m_BlurWeights[i];
            }
            for( int i = 0; i < BlurSampleCount; i++ )
            {
                m_BlurWeights[i] /= fTotal;
            }

            m_GaussianBlurEffect.Parameters["SampleOffsets"].SetValue( m_BlurOffsets );
            m_GaussianBlurEffect.Parameters["SampleWeights"].SetValue( m_BlurWeights );
        }

        #endregion
    }
}
