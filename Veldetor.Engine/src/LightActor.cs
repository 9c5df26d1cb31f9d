/*
 * Copies optional light settings from a string property table into the light component after base
 * actor parsing. The component field is dereferenced without a null check, so a subclass has to
 * assign it in CreateComponents first.
 */
using System;
using System.Collections.Generic;

namespace Veldetor.Engine
{
	public class LightActor : Actor
	{
		#region Members

		protected LightComponent		m_LightComponent;

		#endregion

		#region Accessor Methods

		#endregion

		#region Methods
		
		public override void ParseProperties( Dictionary< string, string > PropertyBuffer, World LoadingWorld )
		{
			base.ParseProperties(PropertyBuffer, LoadingWorld);

			// enabled.
			if( PropertyBuffer.ContainsKey( "Enabled" ) )
			{
				// Any value other than "true" in any letter case, such as "1" or "yes", turns the
				// light off.
				m_LightComponent.Enabled = String.Compare( "true", PropertyBuffer[ "Enabled" ], StringComparison.InvariantCultureIgnoreCase ) == 0;
			}

			// multiplier.
			if( PropertyBuffer.ContainsKey( "Multiplier" ) )
			{
				m_LightComponent.Multiplier = Utils.ParseFloat( PropertyBuffer[ "Multiplier" ] );
			}

			// radius.
			if( PropertyBuffer.ContainsKey( "Radius" ) )
			{
				m_LightComponent.Radius = Utils.ParseFloat( PropertyBuffer[ "Radius" ] );
			}
			else
			{
				// Unlike the other keys, a missing Radius is not left at the default 256 but set
				// to zero.
				m_LightComponent.Radius = 0.0f;
			}

			// static lighting
			if( PropertyBuffer.ContainsKey( "StaticLighting" ) )
			{
				m_LightComponent.StaticLighting = String.Compare( "true", PropertyBuffer[ "StaticLighting" ], StringComparison.InvariantCultureIgnoreCase ) == 0;
			}
		}

		#endregion
	}
}
