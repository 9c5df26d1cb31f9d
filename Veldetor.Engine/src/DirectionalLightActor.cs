/*
 * A light actor that creates a directional light component, stores it both in its own field and in
 * the base light field, and reads an optional "Color" property on top of the base light
 * properties.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class DirectionalLightActor : LightActor
	{
		#region Members

		protected DirectionalLightComponent m_DirectionalLightComponent;

		#endregion

		#region Accessor Methods

		public DirectionalLightComponent DirectionalLightComponent
		{
			get { return m_DirectionalLightComponent; }
		}

		#endregion

		#region Methods

		public override void ParseProperties( Dictionary< string, string > PropertyBuffer, World LoadingWorld )
		{
			base.ParseProperties(PropertyBuffer, LoadingWorld);

			// Base parsing runs first; without a "Color" key the component keeps its constructor
			// color, white.
			if( PropertyBuffer.ContainsKey( "Color" ) )
			{
				m_DirectionalLightComponent.Color = Utils.ParseColor( PropertyBuffer[ "Color" ] );
			}
		}

		protected override void CreateComponents()
		{
			m_DirectionalLightComponent = new DirectionalLightComponent();

			// valid also for LightActor.
			m_LightComponent = m_DirectionalLightComponent;

			AddComponent( m_DirectionalLightComponent );
		}

		#endregion
	}
}
