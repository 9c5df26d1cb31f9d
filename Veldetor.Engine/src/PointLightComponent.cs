/*
 * Point light whose colour is mirrored to the renderer through queued render commands keyed by the
 * component's proxy id. A colour set before a proxy exists is only stored. CreateRenderProxy then
 * sends the create command followed by the current colour.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class PointLightComponent : LightComponent
	{
		protected Color m_Color;
		public Color Color
		{
			get { return m_Color; }
			set
			{
				// An unchanged colour sends nothing, and a proxy id of -1 means no proxy exists
				// yet.
				if (m_Color != value)
				{
					m_Color = value;
					if (m_RenderProxyId != -1)
					{
						SRenderCommand renderCommand = new SRenderCommand();
						renderCommand.CommandType = ERenderCommand.SetPointLightColor;
						renderCommand.Id = m_RenderProxyId;
						renderCommand.Color = m_Color;
						Engine.Instance.AddRenderCommand(renderCommand);
					}
				}
			}
		}

		public PointLightComponent()
		{
			m_Color = Color.White;
		}

		override public void CreateRenderProxy()
		{
			m_RenderProxyId = Engine.Instance.GetRenderProxyId();
			SRenderCommand renderCommand = new SRenderCommand();
			renderCommand.CommandType = ERenderCommand.CreatePointLightProxy;
			renderCommand.Id = m_RenderProxyId;
			renderCommand.WorldMatrix = WorldMatrix;
			Engine.Instance.AddRenderCommand(renderCommand);

			// Queued after the create command, so the colour applies to the proxy just created.
			renderCommand = new SRenderCommand();
			renderCommand.CommandType = ERenderCommand.SetPointLightColor;
			renderCommand.Id = m_RenderProxyId;
			renderCommand.Color = m_Color;
			Engine.Instance.AddRenderCommand(renderCommand);

			base.CreateRenderProxy();
		}
	}
}
