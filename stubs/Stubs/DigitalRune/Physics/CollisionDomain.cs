// Stand-in for the physics library's collision domain (Simulation.CollisionDomain), which is not
// available here. The stand-in Simulation's Jitter2 world detects the collisions; only the setting
// is kept here.
namespace DigitalRune.Physics
{
    /// <summary>
    /// Collision detection settings of a simulation.
    /// </summary>
    public class CollisionDomain
    {
        /// <summary>
        /// Whether each Jitter2 step spreads its work over Jitter2's worker threads.
        /// </summary>
        public bool EnableMultithreading { get; set; }
    }
}
