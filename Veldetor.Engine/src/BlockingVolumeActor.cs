/*
 * An actor that creates one box volume component, marks it blocking and exposes it through a
 * read-only accessor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	/// <summary>
	/// A volume that blocks dynamic geometry.
	/// </summary>
	public class BlockingVolumeActor : Actor
	{
		#region  Members

		protected BoxVolumeComponent	m_VolumeComponent;

		#endregion

		#region Accessors Methods

		public BoxVolumeComponent BoxVolumeComponent
		{
			get { return m_VolumeComponent; }
		}

		#endregion

		#region Methods

		protected override void CreateComponents()
		{
			m_VolumeComponent = new BoxVolumeComponent();
			// Blocking is set before AddComponent, so the component is attached with the flag
			// already on.
			m_VolumeComponent.SetBlocking( true );

			AddComponent( m_VolumeComponent );
		}

		#endregion
	}
}
