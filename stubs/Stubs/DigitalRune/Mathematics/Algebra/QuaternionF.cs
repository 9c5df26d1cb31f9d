// Stand-in for the physics library's single-precision quaternion, which is not available here. It
// only carries a rotation between XNA, Jitter2 and the other stand-ins.
using Microsoft.Xna.Framework;
using Jitter2.LinearMath;

namespace DigitalRune.Mathematics.Algebra
{
    /// <summary>
    /// A rotation quaternion of floats.
    /// </summary>
    public struct QuaternionF
    {
        public float W;
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// The rotation that does nothing.
        /// </summary>
        internal static readonly QuaternionF Identity = new QuaternionF( 1, 0, 0, 0 );

        internal QuaternionF( float fW, float fX, float fY, float fZ )
        {
            W = fW;
            X = fX;
            Y = fY;
            Z = fZ;
        }

        public static QuaternionF FromXna( Quaternion q )
        {
            return new QuaternionF( q.W, q.X, q.Y, q.Z );
        }

        public Quaternion ToXna()
        {
            return new Quaternion( X, Y, Z, W );
        }

        internal static QuaternionF FromJitter( JQuaternion q )
        {
            return new QuaternionF( q.W, q.X, q.Y, q.Z );
        }

        internal JQuaternion ToJitter()
        {
            return new JQuaternion( X, Y, Z, W );
        }
    }
}
