/*
 * Capsule collision shape described by a radius and a length.
 */
using DigitalRune.Geometry.Shapes;

namespace Veldetor.Engine
{
	public class CollisionCapsule : CollisionShape
	{
		public float Radius { get; set; }
		public float Length { get; set; }
	}
}
