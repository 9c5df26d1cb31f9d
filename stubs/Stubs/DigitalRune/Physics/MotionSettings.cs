// Stand-in for the physics library's motion settings (Simulation.Settings.Motion), which are not
// available here.
namespace DigitalRune.Physics
{
    /// <summary>
    /// Speed limits of the simulation's bodies.
    /// </summary>
    public class MotionSettings
    {
        /// <summary>
        /// Linear speeds above this are clamped to it before every step, after the force effects.
        /// </summary>
        public float MaxLinearVelocity { get; set; }

        /// <summary>
        /// Angular speeds (radians per second) of the Jitter2 bodies above this are clamped to it
        /// before every step.
        /// </summary>
        public float MaxAngularVelocity { get; set; }

        public MotionSettings()
        {
            MaxLinearVelocity = 100;
            MaxAngularVelocity = 100;
        }
    }
}
