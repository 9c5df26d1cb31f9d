using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    /// <summary>
    /// Base of the primitives of a CollisionModel. Shapes are created by type name and filled
    /// property by property, so every value is a public settable property. Location and Rotation
    /// are the shape's pose relative to the mesh.
    /// </summary>
    public class CollisionShape
    {
        public CollisionShape()
        {
            Location = Vector3.Zero;
            Rotation = Quaternion.Identity;
        }

        public Vector3    Location { get; set; }
        public Quaternion Rotation { get; set; }
    }
}
