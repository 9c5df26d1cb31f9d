// Stand-in for the physics library's damping effect, which is not available here.
using System;

namespace DigitalRune.Physics.ForceEffects
{
    /// <summary>
    /// Slows every dynamic body, like air resistance.
    /// </summary>
    public class Damping : ForceEffect
    {
        /// <summary>
        /// Fraction of the linear velocity removed per second.
        /// </summary>
        public float LinearDamping { get; set; }

        public Damping()
        {
            LinearDamping = 0.1f;
        }

        internal override void Apply( RigidBody body, float fDeltaTime )
        {
            body.LinearVelocity *= Math.Max( 0.0f, 1.0f - LinearDamping * fDeltaTime );
        }
    }
}
