// Stand-in for the physics library's single-precision 3D vector, which is not available here. Only
// the members the engine calls, plus the arithmetic and the Jitter2 conversions the other
// stand-ins need.
using Microsoft.Xna.Framework;
using Jitter2.LinearMath;

namespace DigitalRune.Mathematics.Algebra
{
    /// <summary>
    /// A 3D vector of floats.
    /// </summary>
    public struct Vector3F
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// (0, -1, 0).
        /// </summary>
        public static readonly Vector3F Down = new Vector3F( 0, -1, 0 );

        /// <summary>
        /// (1, 1, 1).
        /// </summary>
        public static readonly Vector3F One = new Vector3F( 1 );

        /// <summary>
        /// (0, 0, 0).
        /// </summary>
        internal static readonly Vector3F Zero = new Vector3F( 0 );

        /// <summary>
        /// All three components set to fValue.
        /// </summary>
        public Vector3F( float fValue )
        {
            X = fValue;
            Y = fValue;
            Z = fValue;
        }

        public Vector3F( float fX, float fY, float fZ )
        {
            X = fX;
            Y = fY;
            Z = fZ;
        }

        /// <summary>
        /// Length of the vector.
        /// </summary>
        internal float Length
        {
            get { return ToXna().Length(); }
        }

        public static Vector3F FromXna( Vector3 v )
        {
            return new Vector3F( v.X, v.Y, v.Z );
        }

        public Vector3 ToXna()
        {
            return new Vector3( X, Y, Z );
        }

        internal static Vector3F FromJitter( JVector v )
        {
            return new Vector3F( v.X, v.Y, v.Z );
        }

        internal JVector ToJitter()
        {
            return new JVector( X, Y, Z );
        }

        public static Vector3F operator +( Vector3F a, Vector3F b )
        {
            return new Vector3F( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
        }

        public static Vector3F operator *( Vector3F v, float f )
        {
            return new Vector3F( v.X * f, v.Y * f, v.Z * f );
        }

        public static bool operator ==( Vector3F a, Vector3F b )
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=( Vector3F a, Vector3F b )
        {
            return !( a == b );
        }

        public override bool Equals( object obj )
        {
            return obj is Vector3F && this == (Vector3F)obj;
        }

        public override int GetHashCode()
        {
            return ToXna().GetHashCode();
        }
    }
}
