/*
 * Light actor whose single component is a point light, reachable both through the typed property
 * here and through the base light component field. In ParseProperties, a scene's Color property
 * sets the light colour.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class PointLightActor : LightActor
	{
		protected PointLightComponent m_PointLightComponent;
		public PointLightComponent PointLightComponent
		{
			get
			{
				return m_PointLightComponent;
			}
		}

		public override void ParseProperties(Dictionary<string, string> PropertyBuffer, World LoadingWorld)
		{
			base.ParseProperties(PropertyBuffer, LoadingWorld);

			// Needs m_PointLightComponent to exist already, and CreateComponents is what creates
			// it.
			if (PropertyBuffer.ContainsKey("Color"))
			{
				m_PointLightComponent.Color = Utils.ParseColor(PropertyBuffer["Color"]);
			}
		}
		protected override void CreateComponents()
		{
			m_PointLightComponent = new PointLightComponent();
			// Also stored in the base field, so LightActor code works on this same component.
			m_LightComponent = m_PointLightComponent;
			AddComponent(m_PointLightComponent);
		}

		public PointLightActor()
		{
		}
	}
}
