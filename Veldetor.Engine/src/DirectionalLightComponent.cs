/*
 * Holds a directional light's color and mirrors it to its render proxy as queued render commands.
 * Proxy creation sends the world matrix and the current color, and later color changes are sent
 * only while a proxy id is assigned.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class DirectionalLightComponent : LightComponent
	{
		#region Members

		protected Color				m_Color;

		#endregion

		#region Accessor Methods

		public Color Color
		{
			get { return m_Color; }
			set
			{
				// An equal color sends nothing; with no proxy (id -1) the value is only stored and
				// reaches the renderer when CreateRenderProxy sends it.
				if( m_Color != value )
				{
					m_Color = value;

					if( m_RenderProxyId != -1 )
					{
						SRenderCommand cmd = new SRenderCommand();
						cmd.CommandType = ERenderCommand.SetDirectionalLightColor;
						cmd.Id = m_RenderProxyId;

						cmd.Color = m_Color;

						Engine.Instance.AddRenderCommand( cmd );
					}
				}
			}
		}

		#endregion

		#region Methods

		public DirectionalLightComponent()
		{
			m_Color = Color.White;
		}

		public override void CreateRenderProxy()
		{
			m_RenderProxyId = Engine.Instance.GetRenderProxyId();

			SRenderCommand createDirectionalLightProxyCmd = new SRenderCommand();
			createDirectionalLightProxyCmd.CommandType = ERenderCommand.CreateDirectionalLightProxy;
			createDirectionalLightProxyCmd.Id = m_RenderProxyId;
			createDirectionalLightProxyCmd.WorldMatrix = WorldMatrix;

			Engine.Instance.AddRenderCommand( createDirectionalLightProxyCmd );

			SRenderCommand setDirectionalLightColorCmd = new SRenderCommand();
			setDirectionalLightColorCmd.CommandType = ERenderCommand.SetDirectionalLightColor;
			setDirectionalLightColorCmd.Id = m_RenderProxyId;
			setDirectionalLightColorCmd.Color = m_Color;

			Engine.Instance.AddRenderCommand( setDirectionalLightColorCmd );

			// The base LightComponent call then queues light data and mask, which works because
			// the proxy id is already set above.
			base.CreateRenderProxy();
		}

		#endregion
	}
}
