using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// CollisionBox is a cuboid primitive with a width, height and length.
    /// </summary>
    public class CollisionBox : CollisionShape
    {
        /// <summary>
        /// Full extents are passed straight into BoxShape.
        /// </summary>
        public float Width    { get; set; }
        public float Height   { get; set; }
        public float Length   { get; set; }
    }
}
