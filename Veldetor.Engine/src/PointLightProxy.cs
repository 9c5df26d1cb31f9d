using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	/// <summary>
	/// Describes a point light source on the World.
	/// </summary>
	public class PointLightProxy : LightProxy
	{
		#region Properties

		/// <summary>
		/// The colour is kept only on point lights. LightProxy has no colour of its own.
		/// </summary>
		public Color Color { get; set; }

		#endregion

		#region Methods

		public PointLightProxy(int id, WorldProxy theWorld) : base(id, theWorld)
		{

		}

		#endregion
	}
}
