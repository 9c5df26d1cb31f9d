/*
 * Sphere collision shape described only by its radius.
 */
using DigitalRune.Geometry.Shapes;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class CollisionSphere : CollisionShape
	{
		public float Radius { get; set; }
	}
}
