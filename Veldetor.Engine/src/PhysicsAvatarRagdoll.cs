/*
 * Drives a physics ragdoll for an avatar. SetPose places it above the given matrix and copies an
 * animation's bones into it. SetEnabled(true) starts the ragdoll with joint limits on and motors
 * off. SetVelocity queues a velocity that the next enabled MergeAnimation call adds to every body
 * once. MergeAnimation updates the ragdoll on each call while it is enabled, and BoneTransforms
 * reads the resulting bones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics;
using DigitalRune.Mathematics.Algebra;
using DigitalRune.Physics;
using DigitalRune.Physics.Materials;
using DigitalRune.Physics.Specialized;

namespace Veldetor.Engine
{
    public class PhysicsAvatarRagdoll : PhysicsObject
    {
        protected bool     m_bEnabled;
        protected bool     m_bAddedToSimulation;
        protected float    m_fScale;

        protected bool     m_bHasPendingVelocity;
        protected Vector3  m_PendingVelocity;


        protected AvatarRagdollAnimation m_RagdollAnimation;
        protected AvatarRenderer         m_AvatarRenderer;

        protected List<RigidBody> m_Bodies;


        public bool Enabled
        {
            get { return m_bEnabled; }
        }

        /// <summary>
        /// Read straight from the ragdoll animation, so it reflects its last update.
        /// </summary>
        public IList<Matrix> BoneTransforms
        {
            get { return m_RagdollAnimation.BoneTransforms; }
        }


        /// <summary>
        /// Starts disabled at scale 1; a renderer is built from the description and handed to the
        /// ragdoll animation.
        /// </summary>
        public PhysicsAvatarRagdoll(Simulation simulation, AvatarDescription description, ActorComponent theOwner)
            : base( simulation, true, theOwner) // always dynamic
        {
            m_bEnabled = false;
            m_fScale   = 1;

            m_AvatarRenderer = new AvatarRenderer(description);

            m_RagdollAnimation = new AvatarRagdollAnimation(m_AvatarRenderer, simulation);
        }

        /// <summary>
        /// Stops a running ragdoll before dropping its references and letting the base class remove
        /// any body.
        /// </summary>
        public override void Dispose()
        {
            SetEnabled(false);

            m_AvatarRenderer = null;
            m_RagdollAnimation = null;

            base.Dispose();
        }

        /// <summary>
        /// Only queues the velocity; a later call replaces an earlier one that has not been applied
        /// yet.
        /// </summary>
        public void SetVelocity(Vector3 velocity)
        {
            m_bHasPendingVelocity = true;
            m_PendingVelocity = velocity;
        }


        /// <summary>
        /// Sets the current avatar world matrix and animation.
        /// </summary>
        public void SetPose( Matrix worldMatrix, float fScale, IAvatarAnimation animation )
        {
            // worldMatrix is a copy, so the upward shift does not reach the caller. Pose keeps
            // only position and orientation, which is why the scale is stored on its own.
            worldMatrix.Translation += Vector3.Up * 20.0f; // to prevent linear physics-penetration

            m_fScale = fScale;
            m_WorldMatrix = Pose.FromMatrix(worldMatrix);

            // Without an animation the bones keep the pose they have.
            if (animation != null)
                m_RagdollAnimation.SetBoneTransforms(m_WorldMatrix, animation.BoneTransforms);
        }


        /// <summary>
        /// Enables the physics and the ragdoll.
        /// </summary>
        public void SetEnabled(bool bEnabled)
        {
            // A call with the current state does nothing, so Start and Stop each run once per
            // change.
            if (bEnabled != m_bEnabled)
            {
                m_bEnabled = bEnabled;

                if (m_bEnabled)
                {
                    m_RagdollAnimation.Start();
                    m_RagdollAnimation.LimitsEnabled = true;
                    m_RagdollAnimation.MotorsEnabled = false;
                }
                else
                {
                    m_RagdollAnimation.Stop();
                }
            }
        }


        /// <summary>
        /// Merges the current animation into the ragdoll.
        /// </summary>
        public void MergeAnimation(IAvatarAnimation animation)
        {
            // While disabled nothing happens, and a queued velocity stays pending.
            if (!m_bEnabled) return;

            // Add one-shot velocity.
            if (m_bHasPendingVelocity && m_RagdollAnimation.Bodies != null)
            {
                // Every body gets the same addition: pending (0, 5, 0) on a body moving at (1, 0,
                // 0) leaves it at (1, 5, 0). Without bodies the velocity stays queued for a later
                // call.
                foreach (RigidBody body in m_RagdollAnimation.Bodies)
                    body.LinearVelocity += Vector3F.FromXna(m_PendingVelocity);

                m_bHasPendingVelocity = false;
            }

            m_RagdollAnimation.Update(TimeSpan.Zero, false);
        }

        public override void GetWorldTransform(out Vector3 location, out Matrix rotation)
        {
            location = Vector3.Zero;
            rotation = Matrix.Identity;
        }

        private void CreateBodies()
        {
            m_Bodies = new List<RigidBody>(AvatarRenderer.BoneCount);

            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                m_Bodies.Add(null);

            UniformMaterial material = new UniformMaterial();

            MassFrame massFrame = MassFrame.FromShapeAndMass(new SphereShape(0.2f), new Vector3F(m_fScale), 4 * m_fScale, 0.1f, 1);

            m_Bodies[(int)AvatarBone.Root] = new RigidBody(new BoxShape(0.22f * m_fScale, 0.16f * m_fScale, 0.16f * m_fScale), massFrame, material);
        }

        private void AddToSimulation()
        {
            if (m_bAddedToSimulation) return;
            m_bAddedToSimulation = true;

            foreach (RigidBody body in m_Bodies)
            {
                if (body != null)
                    m_Simulation.RigidBodies.Add(body);
            }
        }

        private void RemoveFromSimulation()
        {
            m_bAddedToSimulation = false;

            foreach (RigidBody body in m_Bodies)
            {
                if (body != null)
                    m_Simulation.RigidBodies.Remove(body);
            }
        }
    }
}
