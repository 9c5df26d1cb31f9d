// Stand-in for the physics library's motion type, which is not available here.
namespace DigitalRune.Physics
{
    /// <summary>
    /// How the simulation moves a rigid body.
    /// </summary>
    public enum MotionType
    {
        /// <summary>Never moves.</summary>
        Static,
        /// <summary>Moves by its own velocity; force effects do not act on it.</summary>
        Kinematic,
        /// <summary>Moves by its velocity, which the force effects and collisions change.</summary>
        Dynamic
    }
}
