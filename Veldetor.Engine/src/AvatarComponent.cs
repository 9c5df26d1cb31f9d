/*
 * Drives one avatar on the game side. It holds the appearance, the current animation and an
 * optional physics ragdoll, and it reaches the render side only through queued SRenderCommand
 * values and Owner.World calls keyed by m_RenderProxyId. CreateRenderProxy assigns that id, and
 * the code treats -1 as having no proxy yet, so description changes made before then are only
 * stored. CreatePhysics and SetAvatarDescription build the ragdoll from the current description.
 * Each Update advances the animation and sends a pose whose bones come from the animation, or from
 * the ragdoll once InitRagdoll has enabled it.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Veldetor.Gameplay;

namespace Veldetor.Engine
{
    public class AvatarComponent : PrimitiveComponent
    {
        //
        // Variables
        //
        
        // The avatar appearance
        protected AvatarDescription m_AvatarDescription = null;

        // The avatar animation playing
        protected IAvatarAnimation m_AvatarAnimation = null;

        // The instance of the avatar's ragdoll (if present)
        protected PhysicsAvatarRagdoll m_AvatarRagdoll = null;


        //
        // Accessors
        //
        public bool IsRagdollActive
        {
            // True only when a ragdoll exists and is enabled; a ragdoll switched off by
            // DisableRagdoll still exists but reads false here.
            get { return ( m_AvatarRagdoll != null && m_AvatarRagdoll.Enabled ); }
        }

        public AvatarDescription Description
        {
            get { return m_AvatarDescription; }
        }

        public IAvatarAnimation Animation
        {
            get { return m_AvatarAnimation; }
        }


        //
        // Methods
        //

        public AvatarComponent()
        {
            // m_fScale is the scale InitRagdoll hands to the ragdoll when it poses it.
            m_fScale = 1f;

            // A component always starts with some appearance, but it has no ragdoll or render
            // proxy until CreatePhysics or CreateRenderProxy runs.
            m_AvatarDescription = AvatarDescription.CreateRandom();
        }


        /// <summary>
        /// Create a random avatar
        /// </summary>
        public void CreateRandom()
        {
            SetAvatarDescription( AvatarDescription.CreateRandom() );
        }



        /// <summary>
        /// Assign a specific avatar description to this component
        /// </summary>
        /// <param name="description"></param>
        public void SetAvatarDescription(AvatarDescription description )
        {
            // The ragdoll was built from the old description, so it is released before the
            // description changes and is rebuilt below.
            if ( m_AvatarRagdoll != null )
            {
                m_AvatarRagdoll.Dispose();
                m_AvatarRagdoll = null;
            }
            
            // An invalid description is swapped for a random one, while a null description is
            // stored as null.
            if ( description != null && !description.IsValid )
                m_AvatarDescription = AvatarDescription.CreateRandom();
            else
                m_AvatarDescription = description;

            // The ragdoll is rebuilt only when the component belongs to an owner that is in a
            // world; otherwise CreatePhysics builds it later.
            if (Owner != null && Owner.World != null)
            {
                m_AvatarRagdoll = Owner.World.PhysicWorld.CreateAvatarRagdoll( m_AvatarDescription, this );
            }

            // Without a render proxy the new description is only stored, and CreateRenderProxy
            // sends it when the proxy is made.
            if (m_RenderProxyId != -1)
            {
                Owner.World.SetAvatarDescription( m_RenderProxyId, m_AvatarDescription );
                DescriptionUpdated();
            }
        }


        /// <summary>
        /// Use a predefined animation
        /// </summary>
        /// <param name="preset"></param>
        public void SetPresetAnimation( AvatarAnimationPreset preset )
        {
            // Replaces any current animation, and Update starts advancing the new one on its next
            // call.
            m_AvatarAnimation = new AvatarAnimation( preset );
        }


        /// <summary>
        /// Use a custom animation
        /// </summary>
        /// <param name="animation"></param>
        public void SetAnimation( IAvatarAnimation animation )
        {
            m_AvatarAnimation = animation;
        }


        /// <summary>
        /// Order matters here: the id is taken first because every command and World call below is
        /// keyed by it, and the create command is queued ahead of the SetAvatarDescription command
        /// that DescriptionUpdated adds at the end.
        /// </summary>
        public override void CreateRenderProxy()
        {
            // give us an id
            m_RenderProxyId = Engine.Instance.GetRenderProxyId();

            // send the render command
            SRenderCommand thecmd = new SRenderCommand();
            
            thecmd.CommandType = ERenderCommand.CreateAvatarProxy;
            thecmd.Id          = m_RenderProxyId;
            thecmd.WorldMatrix = WorldMatrix;

            Engine.Instance.AddRenderCommand( thecmd );

            // create the proxy in the world proxy
            base.CreateRenderProxy();

            // actually create the avatar
            Owner.World.SetAvatarDescription( m_RenderProxyId, m_AvatarDescription );

            DescriptionUpdated();
        }


        /// <summary>
        /// Creates the ragdoll only if SetAvatarDescription has not already made one, so calling
        /// both, or calling this twice, still leaves a single ragdoll.
        /// </summary>
        public override void CreatePhysics()
        {
            // create the rigid body
            if (m_AvatarRagdoll == null)
            {
                m_AvatarRagdoll = Owner.World.PhysicWorld.CreateAvatarRagdoll(m_AvatarDescription, this);
            }
        }


        public override void DestroyPhysics()
        {
            // The ragdoll is disposed and dropped before the base class tears down its own
            // physics, and CreatePhysics can build a fresh one afterwards.
            if (m_AvatarRagdoll != null)
            {
                m_AvatarRagdoll.Dispose();
                m_AvatarRagdoll = null;
            }
            
            base.DestroyPhysics();
        }

        public override void Update(float fDeltaTime)
        {
            base.Update( fDeltaTime );

            // update animation
            if (m_AvatarAnimation != null)
            {
                // The elapsed time is the frame delta in seconds, and the true argument makes the
                // animation loop.
                m_AvatarAnimation.Update( TimeSpan.FromSeconds( fDeltaTime ), true );

                // While the ragdoll is active the animation still advances, but the bones shown
                // come from the ragdoll; with no animation set, Update sends no pose at all.
                if (!IsRagdollActive)
                    Owner.World.SetAvatarPose(m_RenderProxyId, m_AvatarAnimation.Expression, m_AvatarAnimation.BoneTransforms);
                else
                    BlendPhysicsAndAnimation();
            }
        }


        /// <summary>
        /// Initialize avatar ragdoll state 
        /// </summary>
        public void InitRagdoll(Vector3 initialVelocity)
        {
            // Does nothing when no ragdoll was ever created.
            if (m_AvatarRagdoll != null)
            {
                // The ragdoll is first posed from the current world matrix, scale and animation so
                // that it starts where the animated avatar stands, then given its velocity, then
                // enabled.
                m_AvatarRagdoll.SetPose( WorldMatrix, m_fScale, m_AvatarAnimation );
                m_AvatarRagdoll.SetVelocity( initialVelocity );
                m_AvatarRagdoll.SetEnabled( true );
                
                SRenderCommand thecmd = new SRenderCommand();

                // Tells the render side, keyed by the proxy id, that this avatar is now
                // ragdoll-driven.
                thecmd.CommandType = ERenderCommand.SetAvatarRagdollActive;
                thecmd.Id = m_RenderProxyId;
                thecmd.RagdollActive = true;
                Engine.Instance.AddRenderCommand( thecmd );
            }
        }

        /// <summary>
        /// Disables avatar ragdoll state. Doesn't change actor's world.
        /// </summary>
        public void DisableRagdoll()
        {
            if ( m_AvatarRagdoll != null )
            {
                // The ragdoll is only disabled, not disposed, so InitRagdoll can enable it again
                // later.
                m_AvatarRagdoll.SetEnabled(false);
                
                SRenderCommand thecmd = new SRenderCommand();

                thecmd.CommandType = ERenderCommand.SetAvatarRagdollActive;
                thecmd.Id = m_RenderProxyId;
                thecmd.RagdollActive = false;
                Engine.Instance.AddRenderCommand( thecmd );
            }
        }


        /// <summary>
        /// Actor asks for his position to be updated using data from AvatarRagdoll
        /// </summary>
        public bool GetPhysicsLocationAndRotation( out Vector3 location, out Matrix rotation  )
        {
            // The outs default to the origin and identity so callers still get defined values when
            // this returns false.
            location = Vector3.Zero;
            rotation = Matrix.Identity;

            // Returns true whenever a ragdoll exists, whether or not it is enabled.
            if ( m_AvatarRagdoll != null )
            {
                m_AvatarRagdoll.GetWorldTransform( out location, out rotation );
                return true;
            }
            else
                return false;
        }


        public void BlendPhysicsAndAnimation()
        {
            if ( IsRagdollActive )
            {
                // MergeAnimation receives the current animation, which may be null, before the
                // ragdoll's bone transforms are read below.
                m_AvatarRagdoll.MergeAnimation(m_AvatarAnimation);
                // The facial expression still comes from the animation (a neutral one without),
                // while the bones come from the ragdoll.
                AvatarExpression expression = (m_AvatarAnimation != null) ? m_AvatarAnimation.Expression : new AvatarExpression();
                Owner.World.SetAvatarPose(m_RenderProxyId, expression, m_AvatarRagdoll.BoneTransforms);
            }
        }


        /// <summary>
        /// Queues a SetAvatarDescription command that carries only the proxy id, because the
        /// description itself has already gone through Owner.World.SetAvatarDescription.
        /// </summary>
        private void DescriptionUpdated()
        {
            // update the preview 
            if (m_RenderProxyId != -1)
            {
                SRenderCommand thecmd = new SRenderCommand();
                thecmd.CommandType = ERenderCommand.SetAvatarDescription;
                thecmd.Id = m_RenderProxyId;

                Engine.Instance.AddRenderCommand(thecmd);
            }
        }
    }
}
