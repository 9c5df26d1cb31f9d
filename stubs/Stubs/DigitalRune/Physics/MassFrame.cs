// Stand-in for the physics library's mass frame, which is not available here. Only the mass is
// kept: the stand-in Simulation gives it to the body's Jitter2 body, whose shapes give the inertia.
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
        /// the mass; Jitter2 takes the inertia from the body's own shape and scale, and needs no
        /// accuracy arguments.
        /// </summary>
        public static MassFrame FromShapeAndMass( Shape shape, Vector3F scale, float fMass, float fRelativeDistanceThreshold, int iIterationLimit )
        {
            return new MassFrame( fMass );
        }
    }
}
