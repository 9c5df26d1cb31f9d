using Microsoft.Xna.Framework;


namespace Veldetor.Engine
{
	/// <summary>
	/// An Actor can have a single CollisionComponent added to it, to enable
	/// detailed collision test for specific polygons of him.
	/// E.g.: the player actor can have a CollisionComponent that describes his model
	///		  as a simple capsule shape. As a result, only the capsule will be
	///		  effected by collisions with the World BSP and other rigid bodies.
	/// </summary>
	public class CollisionComponent : ActorComponent
	{
		/// <summary>
		/// A base type for components that give an actor collision shapes.
		/// </summary>
		public CollisionComponent()
		{

		}
	}
}
