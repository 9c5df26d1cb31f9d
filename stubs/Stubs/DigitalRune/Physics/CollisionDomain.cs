// Stand-in for the physics library's collision domain (Simulation.CollisionDomain), which is not
// available here. The stand-in simulation detects no collisions, so only the setting is kept.
namespace DigitalRune.Physics
{
    /// <summary>
    /// Collision detection settings of a simulation.
    /// </summary>
    public class CollisionDomain
    {
        /// <summary>
        /// Kept as set; there is no collision detection to spread over threads.
        /// </summary>
        public bool EnableMultithreading { get; set; }
    }
}
