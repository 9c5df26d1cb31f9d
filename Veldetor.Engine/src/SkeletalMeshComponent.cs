/*
 * A primitive component that holds one skeletal mesh, an optional animator and a list of animation
 * sets, each acquired through the engine and released in Dispose. Changing the mesh releases the
 * old one and reinitializes the animator with this component. Once a render proxy exists, it also
 * queues a render command naming the new mesh. UpdateAnimation advances the animator and hands its
 * skin transforms to the owner's world, while FindAnimation searches the sets starting from the
 * most recently added.
 */
using System.Collections.Generic;
using System;

using Veldetor.Gameplay;

namespace Veldetor.Engine
{
    public class SkeletalMeshComponent : PrimitiveComponent
    {
        #region Serializable Members
        protected SkeletalMesh              m_SkeletalMesh = null;
        
        protected IAnimator                 m_Animator = null;
        protected List<AnimationSet>        m_AnimSets;
        #endregion

        #region Property

        /// <summary>
        /// The getter yields a default Name when no mesh is loaded. The setter skips
        /// SetSkeletalMesh when the name is unchanged, which avoids releasing and reacquiring the
        /// same mesh.
        /// </summary>
        public Name SkeletalMeshName
        {
            get { return m_SkeletalMesh == null ? new Name() : m_SkeletalMesh.ResourceName; }
            set
            {
                if ( SkeletalMeshName != value )
                {
                    SetSkeletalMesh( value );
                }
            }
        }
        
        public IAnimator Animator
        {
            get { return m_Animator; }
        }
        #endregion

        public SkeletalMeshComponent()
        {
            m_AnimSets      = new List<AnimationSet>();
        }

        #region IDisposable Members
        /// <summary>
        /// The animator is only dropped, not disposed, while every set and the mesh go back to the
        /// engine.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                m_Animator = null;

                foreach ( AnimationSet set in m_AnimSets )
                {
                    Engine.Instance.ReleaseAnimationSet( set );
                }
                m_AnimSets.Clear();

                if ( m_SkeletalMesh != null )
                {
                    Engine.Instance.ReleaseSkeletalMesh( m_SkeletalMesh );
                    m_SkeletalMesh = null;
                }
            }

            base.Dispose( disposing );
        }
        #endregion

        #region Methods
        protected void SetSkeletalMesh( Name meshName )
        {
            m_OverridenMaterials.Clear();

            if ( m_SkeletalMesh != null )
            {
                Engine.Instance.ReleaseSkeletalMesh( m_SkeletalMesh );
                m_SkeletalMesh = null;
            }

            m_SkeletalMesh = Engine.Instance.GetSkeletalMesh( meshName );
            if ( m_Animator != null )
            {
                m_Animator.Init( this );
            }

            // -1 marks a component without a proxy, and CreateRenderProxy sends the mesh id later,
            // so no command is needed now. A missing mesh is sent as resource id -1.
            if ( m_RenderProxyId != -1 )
            {
                SRenderCommand rc = new SRenderCommand();
                rc.CommandType   = ERenderCommand.SetSkeletalMeshMesh;
                rc.Id            = m_RenderProxyId;
                rc.ResourceName  = m_SkeletalMesh == null ? -1 : m_SkeletalMesh.ResourceName.Id;
                Engine.Instance.AddRenderCommand( rc );
            }
        }

        public void UpdateAnimation( float fDeltaTime )
        {
            if ( m_SkeletalMesh != null && m_Animator != null )
            {
                // Delta seconds become a TimeSpan, so 0.016 becomes 16 milliseconds.
                m_Animator.UpdateAnimation( TimeSpan.FromSeconds( fDeltaTime ) );
                Owner.World.SetSkeletalMeshPose( m_RenderProxyId, m_Animator.GetSkinTransforms() );
            }
        }
        #endregion

        #region ActorComponent Members
        /// <summary>
        /// Takes a fresh proxy id before queueing the create command with the world matrix and mesh
        /// id, then runs the base class.
        /// </summary>
        public override void CreateRenderProxy()
        {
            m_RenderProxyId = Engine.Instance.GetRenderProxyId();
            SRenderCommand rc = new SRenderCommand();
            rc.CommandType   = ERenderCommand.CreateSkeletalMeshProxy;
            rc.Id            = m_RenderProxyId;
            rc.WorldMatrix   = WorldMatrix;
            rc.ResourceName  = m_SkeletalMesh == null ? -1 : m_SkeletalMesh.ResourceName.Id;
            Engine.Instance.AddRenderCommand( rc );
			
			base.CreateRenderProxy();
		}
        #endregion

        #region Setting/Getting Functions
        public SkeletalMesh GetSkeletalMesh() { return m_SkeletalMesh; }

        /// <summary>
        /// A null animator is allowed and simply clears the current one. Any other animator is
        /// initialized with this component.
        /// </summary>
        public void SetAnimator( IAnimator animator )
        {
            m_Animator = animator;
            if ( m_Animator != null )
            {
                m_Animator.Init( this );
            }
        }

        /// <summary>
        /// A name already in the list returns early, and a name the engine cannot resolve adds
        /// nothing.
        /// </summary>
        public void AddAnimationSet( Name animSetName )
        {
            // Make sure it doesn't already exist
            foreach ( AnimationSet existingSet in m_AnimSets )
            {
                if ( existingSet.ResourceName == animSetName )
                {
                    return;
                }
            }

            AnimationSet set = Engine.Instance.GetAnimationSet( animSetName );
            if ( set != null)
            {
                m_AnimSets.Add( set );
            }
        }

        public AnimationClip FindAnimation( string animName )
        {
            // The search runs newest first: if set A and then set B were added and both hold Idle,
            // B's clip is returned. Each set matches names without regard to case.
            for ( int i = m_AnimSets.Count - 1; i >= 0; --i )
            {
                AnimationClip clip = m_AnimSets[i].GetAnimation( animName );
                if ( clip != null )
                {
                    return clip;
                }
            }

            return null;
        }
        #endregion
    }
}
