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
        /// Linear speeds above this are clamped to it after every step.
        /// </summary>
        public float MaxLinearVelocity { get; set; }

        /// <summary>
        /// Kept as set; the stand-in bodies have no angular velocity to clamp.
        /// </summary>
        public float MaxAngularVelocity { get; set; }

        public MotionSettings()
        {
            MaxLinearVelocity = 100;
            MaxAngularVelocity = 100;
        }
    }
}
