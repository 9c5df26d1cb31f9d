// Stand-in for the physics library's mass frame, which is not available here. The stand-in
// simulation only applies accelerations, so only the mass is kept.
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Physics
{
    /// <summary>
    /// Mass properties of a rigid body.
    /// </summary>
    public class MassFrame
    {
        protected float m_fMass;

        public float Mass
        {
            get { return m_fMass; }
        }

        private MassFrame( float fMass )
        {
            m_fMass = fMass;
        }

        /// <summary>
        /// Mass properties of the scaled shape with the given total mass. The stand-in keeps only
        /// the mass; shape, scale and the accuracy arguments have no use without collisions.
        /// </summary>
        public static MassFrame FromShapeAndMass( Shape shape, Vector3F scale, float fMass, float fRelativeDistanceThreshold, int iIterationLimit )
        {
            return new MassFrame( fMass );
        }
    }
}
