using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    /// <summary>
    /// Oriented box centred on Position. Orientation holds only the rotation, and SideLengths are
    /// the full extents along the box's local X, Y and Z axes.
    /// </summary>
    public class Box
    {
        public Box( Vector3 position , Matrix orientation , Vector3 sideLengths )
        {
            m_Position = position;
            m_Orientation = orientation;
            m_SideLengths = sideLengths;
        }

        /// <summary>
        /// The point is moved into the box's local frame by the inverse rotation (the transpose of
        /// the orientation) and tested against the half extents. Points on a face count as inside.
        /// </summary>
        public bool IsPointInside ( Vector3 point )
        {
            Vector3 local = Vector3.Transform ( point - m_Position , Matrix.Transpose ( m_Orientation ) );
            Vector3 halfLengths = m_SideLengths * 0.5f;

            return System.Math.Abs ( local.X ) <= halfLengths.X
                && System.Math.Abs ( local.Y ) <= halfLengths.Y
                && System.Math.Abs ( local.Z ) <= halfLengths.Z;
        }

        public Vector3 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Matrix Orientation
        {
            get { return m_Orientation; }
            set { m_Orientation = value; }
        }

        public Vector3 SideLengths
        {
            get { return m_SideLengths; }
            set { m_SideLengths = value; }
        }

        protected Vector3 m_Position;
        protected Matrix m_Orientation;
        protected Vector3 m_SideLengths;
    }
}
