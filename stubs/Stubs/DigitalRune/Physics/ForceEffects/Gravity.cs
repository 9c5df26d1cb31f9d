// Stand-in for the physics library's gravity effect, which is not available here.
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Physics.ForceEffects
{
    /// <summary>
    /// Accelerates every dynamic body by the same acceleration, whatever its mass.
    /// </summary>
    public class Gravity : ForceEffect
    {
        /// <summary>
        /// Acceleration in units per second squared; 9.81 down by default.
        /// </summary>
        public Vector3F Acceleration { get; set; }

        public Gravity()
        {
            Acceleration = Vector3F.Down * 9.81f;
        }

        internal override void Apply( RigidBody body, float fDeltaTime )
        {
            body.LinearVelocity += Acceleration * fDeltaTime;
        }
    }
}
