/*
 * Wraps an Actor around an AvatarComponent, which CreateComponents creates and registers, and
 * marks the actor as non-static. Ragdoll is turned on and off through that component.
 * SyncActorToRigidBody first blends physics with animation. Then, unless the actor's own transform
 * is dirty, it copies the component's physics pose back into the actor's location and rotation.
 */
using Microsoft.Xna.Framework;
using DigitalRune.Physics;
using DigitalRune.Physics.Specialized;

namespace Veldetor.Engine
{
    public class AvatarActor : Actor
    {
        protected AvatarComponent m_AvatarComponent = null;

        public AvatarComponent AvatarComponent
        {
            get { return m_AvatarComponent; }
        }

        public AvatarActor()
        {
            m_bStatic = false;
        }

        public void InitRagdoll(Vector3 initialVelocity)
        {
            if (!m_bRigidBodyPhysics)
            {
                m_AvatarComponent.InitRagdoll(initialVelocity);
                return;
            }
            m_bRigidBodyPhysics = false;
            m_AvatarComponent.DisableRagdoll();
            SetLocation(Vector3.Zero);
            SetRotation(Quaternion.Identity);
        }

        public void EndRagdoll()
        {
            m_bRigidBodyPhysics = false;
            m_AvatarComponent.DisableRagdoll();
        }

        public override void SyncActorToRigidBody()
        {
            m_AvatarComponent.BlendPhysicsAndAnimation();

            // A dirty actor transform skips the copy below, so a location or rotation set on the
            // actor this frame is not overwritten by the physics pose.
            m_bUpdatePhysicsTransform = m_bTransformDirty;

            Vector3 location;
            Matrix rotation;
            // The copy also happens only when the component reports a physics pose; a false return
            // leaves the actor's transform as it is.
            if (!m_bUpdatePhysicsTransform && m_AvatarComponent.GetPhysicsLocationAndRotation(out location, out rotation))
            {
                SetLocation(location);
                SetRotation(Quaternion.CreateFromRotationMatrix(rotation));
            }
        }

        protected override void CreateComponents()
        {
            m_AvatarComponent = new AvatarComponent();
            AddComponent(m_AvatarComponent);
        }
    }
}
