/*
 * Render-side light record: plain settings written by the engine, plus a square single-channel
 * float shadow map created on first access to ShadowMap, 1024 texels per side by default.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	/// <summary>
	/// Describes a light on the World.
	/// </summary>
	public class LightProxy : RenderProxy
	{
		#region Members

		protected int				m_iShadowMapResolution;
		protected RenderTarget2D	m_ShadowMap;

		#endregion

		#region Properties

		public float				Radius				{ get; set; }
		public float				Multiplier			{ get; set; }
		public Boolean				Enabled				{ get; set; }
		public bool					StaticLighting		{ get; set; }
		public bool					CastDynamicShadows	{ get; set; }

		public RenderTarget2D		ShadowMap
		{
			get
			{
				if( m_ShadowMap == null )
				{
					CreateShadowMap();
				}

				return m_ShadowMap;
			}
		}

		#endregion

		#region Methods

		public LightProxy( int id, WorldProxy theWorld ) : base( id, theWorld )
		{
			CastDynamicShadows = false;
			m_iShadowMapResolution = 1024;
		}

		/// <summary>
		/// Configures a shadow map for the light.
		/// </summary>
		private void CreateShadowMap()
		{
			// No mipmaps, a 24-bit depth buffer for the shadow pass, and PreserveContents so
			// earlier contents survive when the target is bound again.
			m_ShadowMap = new RenderTarget2D( Engine.Instance.Device, m_iShadowMapResolution, m_iShadowMapResolution, false, SurfaceFormat.Single, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents );
		}

		#endregion
	}
}
