/*
 * Holds one view's viewport and camera matrices and draws its world proxy into that viewport.
 * Render installs the viewport and matrices on the engine, culls against a frustum, then draws the
 * world's debug shapes and its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	/// <summary>
	/// Holds the rendering data required to render a player's view/port into the 3D world.
	/// </summary>
	public class ViewProxy
	{
		#region  Members

		protected int				m_proxyId;
		protected DebugDrawer		m_DebugDrawer;

		#endregion

		#region Properties

		public int Id
		{
			get { return m_proxyId; }
		}

		public Viewport				Viewport			{ get; set; }
		public Matrix				ViewMatrix			{ get; set; }
		public Matrix				ProjectionMatrix	{ get; set; }
		public WorldProxy			WorldProxy			{ get; set; }

		public DebugDrawer			DebugDrawer
		{
			get { return m_DebugDrawer; }
			set { m_DebugDrawer = value; }
		}

		#endregion

		#region Methods

		public ViewProxy( int proxyId, Rectangle viewBounds )
		{
			m_proxyId = proxyId;
			Viewport = new Viewport( viewBounds );
		}

		public void Render()
		{
			Engine.Instance.Device.Viewport = Viewport;
			Engine.Instance.ProjectionMatrix = ProjectionMatrix;
			Engine.Instance.ViewMatrix = ViewMatrix;
			Engine.Instance.WorldMatrix = Matrix.Identity;

			// Built after the engine view and projection are set, from the engine's
			// ViewProjectionMatrix.
			BoundingFrustum frustum = new BoundingFrustum( Engine.Instance.ViewProjectionMatrix );

			if( WorldProxy != null )
			{
				WorldProxy.RenderProxies( this, frustum );
			}

			// Proxy rendering can leave a mesh's world matrix on the engine, as StaticMesh.Render
			// sets it, so it is reset before debug drawing.
			Engine.Instance.WorldMatrix = Matrix.Identity;

			if( WorldProxy != null && WorldProxy.DebugDrawer != null )
			{
				WorldProxy.DebugDrawer.Render( false );
			}

			if( m_DebugDrawer != null )
			{
				m_DebugDrawer.Render( true );
			}
		}

		public DebugDrawer GetDebugDrawer()
		{
			if( m_DebugDrawer == null )
			{
				// Created on first request; until then Render skips the view's own debug drawing.
				m_DebugDrawer = new DebugDrawer();
			}

			return m_DebugDrawer;
		}

		#endregion
	}
}
