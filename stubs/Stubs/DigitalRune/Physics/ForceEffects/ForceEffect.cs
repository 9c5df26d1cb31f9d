// Stand-in for the physics library's force effect base class, which is not available here.
namespace DigitalRune.Physics.ForceEffects
{
    /// <summary>
    /// Something that changes the velocity of every dynamic body of a simulation on each step.
    /// </summary>
    public abstract class ForceEffect
    {
        /// <summary>
        /// Changes the body's velocity over fDeltaTime seconds.
        /// </summary>
        internal abstract void Apply( RigidBody body, float fDeltaTime );
    }
}
