using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	/// <summary>
	/// Game-side half of a player's view/port into the 3D world; its ViewProxy (same id) renders
	/// it. The view owns the camera and sends the proxy what changed through render commands.
	/// </summary>
	public class View
	{
		#region  Members

		protected int				m_proxyId;
		protected Rectangle			m_ViewBounds;
		protected World				m_World;
		protected Camera			m_Camera;
		protected Color				m_FadeColor;
		protected bool				m_bPendingDelete;
		protected DebugDrawer		m_DebugDrawer;

		protected bool				m_bWorldDirty;
		protected bool				m_bViewBoundsDirty;

		#endregion

		#region Properties

		public int Id
		{
			get { return m_proxyId; }
		}

		public Rectangle ViewBounds
		{
			get { return m_ViewBounds; }
		}

		public Camera Camera
		{
			get { return m_Camera; }
		}

		/// <summary>
		/// World shown in this view; null shows nothing. A change reaches the proxy on the next
		/// UpdateTransform.
		/// </summary>
		public World World
		{
			get { return m_World; }
			set
			{
				if( m_World != value )
				{
					m_World = value;
					m_bWorldDirty = true;
				}
			}
		}

		/// <summary>
		/// Drawn over the view by the UI; an alpha of 0 draws nothing.
		/// </summary>
		public Color FadeColor
		{
			get { return m_FadeColor; }
			set { m_FadeColor = value; }
		}

		/// <summary>
		/// Once set, Engine.Synchronize removes the view and its proxy.
		/// </summary>
		public bool PendingDelete
		{
			get { return m_bPendingDelete; }
			set { m_bPendingDelete = value; }
		}

		/// <summary>
		/// Swapped with the proxy's drawer every frame by Engine.StartFrame.
		/// </summary>
		public DebugDrawer DebugDrawer
		{
			get { return m_DebugDrawer; }
			set { m_DebugDrawer = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Made by Engine.CreateView, along with its proxy. The camera's aspect ratio is the one
		/// of the bounds, and everything is flagged so a fresh proxy receives it all once.
		/// </summary>
		public View( int proxyId, Rectangle viewBounds )
		{
			m_proxyId = proxyId;
			m_ViewBounds = viewBounds;
			m_Camera = new Camera( 1.0f, 10000.0f, MathHelper.PiOver4, (float)viewBounds.Width / (float)viewBounds.Height );
			m_FadeColor = Color.Transparent;

			m_bWorldDirty = true;
			m_bViewBoundsDirty = true;
		}

		/// <summary>
		/// Game thread, every frame: the controller of the local player looking through this view
		/// fills the camera, then whatever changed is sent to the proxy.
		/// </summary>
		public void UpdateTransform()
		{
			foreach( LocalPlayer player in Engine.Instance.LocalPlayers )
			{
				if( player.PlayerView == this && player.PlayerController != null )
				{
					player.PlayerController.CalcCamera( m_Camera );
				}
			}

			// The Changed flags belong to the view: they are cleared once the matrix is sent.
			if( m_Camera.ViewMatrixChanged )
			{
				SRenderCommand command = new SRenderCommand();
				command.CommandType = ERenderCommand.SetViewViewMatrix;
				command.Id = m_proxyId;
				command.ViewMatrix = m_Camera.ViewMatrix;
				Engine.Instance.AddRenderCommand( command );

				m_Camera.ViewMatrixChanged = false;
			}

			if( m_Camera.ProjectionMatrixChanged )
			{
				SRenderCommand command = new SRenderCommand();
				command.CommandType = ERenderCommand.SetViewProjectionMatrix;
				command.Id = m_proxyId;
				command.ProjectionMatrix = m_Camera.ProjectionMatrix;
				Engine.Instance.AddRenderCommand( command );

				m_Camera.ProjectionMatrixChanged = false;
			}

			if( m_bWorldDirty )
			{
				// -1 tells the proxy there is no world to render.
				SRenderCommand command = new SRenderCommand();
				command.CommandType = ERenderCommand.SetViewWorld;
				command.Id = m_proxyId;
				command.WorldId = ( m_World != null ? m_World.Id : -1 );
				Engine.Instance.AddRenderCommand( command );

				m_bWorldDirty = false;
			}

			if( m_bViewBoundsDirty )
			{
				SRenderCommand command = new SRenderCommand();
				command.CommandType = ERenderCommand.SetViewBounds;
				command.Id = m_proxyId;
				command.ViewBounds = m_ViewBounds;
				Engine.Instance.AddRenderCommand( command );

				m_bViewBoundsDirty = false;
			}
		}

		/// <summary>
		/// Called by Engine.GameUpdate, on the game thread, on every frame in which this view's
		/// world has a load pending. Nothing of the old map is kept here (the controller is found
		/// again each frame), so the base view does nothing; a game view can react, e.g. fade.
		/// </summary>
		public virtual void OnWorldLoadRequested()
		{
		}

		/// <summary>
		/// The debug drawer is created the first time it is requested.
		/// </summary>
		public DebugDrawer GetDebugDrawer()
		{
			if( m_DebugDrawer == null )
			{
				m_DebugDrawer = new DebugDrawer();
			}

			return m_DebugDrawer;
		}

		#endregion
	}
}
