// Stand-in for the physics library's 4x4 float matrix, which is not available here. It keeps the
// transform as an XNA matrix (row vectors, translation in the last row) and only offers what the
// engine and the other stand-ins call.
using Microsoft.Xna.Framework;

namespace DigitalRune.Mathematics.Algebra
{
    /// <summary>
    /// An affine 4x4 transform.
    /// </summary>
    public struct Matrix44F
    {
        private Matrix m_Matrix;

        internal Matrix44F( Matrix matrix )
        {
            m_Matrix = matrix;
        }

        /// <summary>
        /// A scale along X, Y and Z by the components of scale.
        /// </summary>
        public static Matrix44F CreateScale( Vector3F scale )
        {
            return new Matrix44F( Matrix.CreateScale( scale.ToXna() ) );
        }

        public Matrix ToXna()
        {
            return m_Matrix;
        }

        /// <summary>
        /// Transforms a point (rotation, scale and translation).
        /// </summary>
        internal Vector3F TransformPosition( Vector3F position )
        {
            return Vector3F.FromXna( Vector3.Transform( position.ToXna(), m_Matrix ) );
        }
    }
}
