// Stand-in for the physics library's rigid body, which is not available here. It carries what the
// stand-in Simulation hands on to its Jitter2 body and reads back, and what debug drawing reads.
using DigitalRune.Geometry;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;
using DigitalRune.Physics.Materials;

namespace DigitalRune.Physics
{
    /// <summary>
    /// A body with a shape, a pose and a linear velocity.
    /// </summary>
    public class RigidBody
    {
        public string Name { get; set; }

        public Pose Pose { get; set; }

        public MotionType MotionType { get; set; }

        public Shape Shape { get; set; }

        /// <summary>
        /// Scale of the shape; the pose holds none.
        /// </summary>
        public Vector3F Scale { get; set; }

        public Vector3F LinearVelocity { get; set; }

        public MassFrame MassFrame { get; set; }

        public UniformMaterial Material { get; set; }

        /// <summary>
        /// A dynamic unit box at the origin.
        /// </summary>
        public RigidBody()
            : this( new BoxShape( 1, 1, 1 ) )
        {
        }

        /// <summary>
        /// A dynamic body of the given shape at the origin.
        /// </summary>
        public RigidBody( Shape shape )
            : this( shape, null, null )
        {
        }

        public RigidBody( Shape shape, MassFrame massFrame, UniformMaterial material )
        {
            Shape = shape;
            MassFrame = massFrame;
            Material = material;
            Pose = Pose.Identity;
            MotionType = MotionType.Dynamic;
            Scale = Vector3F.One;
            LinearVelocity = Vector3F.Zero;
        }
    }
}
