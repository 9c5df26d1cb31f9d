// Stand-in for the physics library's pose, which is not available here: a position and an
// orientation, without scale.
using Microsoft.Xna.Framework;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry
{
    /// <summary>
    /// Position and orientation of an object in world space. A pose holds no scale.
    /// </summary>
    public struct Pose
    {
        public Vector3F Position;
        public QuaternionF Orientation;

        /// <summary>
        /// At the origin, not rotated.
        /// </summary>
        public static readonly Pose Identity = new Pose( Vector3F.Zero, QuaternionF.Identity );

        public Pose( Vector3F position, QuaternionF orientation )
        {
            Position = position;
            Orientation = orientation;
        }

        /// <summary>
        /// Takes rotation and translation of an XNA world matrix; any scale in it is dropped.
        /// </summary>
        public static Pose FromMatrix( Matrix matrix )
        {
            Vector3 scale, translation;
            Quaternion rotation;
            matrix.Decompose( out scale, out rotation, out translation );
            return new Pose( Vector3F.FromXna( translation ), QuaternionF.FromXna( rotation ) );
        }

        /// <summary>
        /// The pose as an XNA world matrix.
        /// </summary>
        public Matrix ToXna()
        {
            Matrix matrix = Matrix.CreateFromQuaternion( Orientation.ToXna() );
            matrix.Translation = Position.ToXna();
            return matrix;
        }

        public Matrix44F ToMatrix44F()
        {
            return new Matrix44F( ToXna() );
        }
    }
}
