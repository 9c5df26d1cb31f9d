// Stand-in for the physics library's avatar ragdoll, which needs the Xbox 360 avatar system and is
// not available here. It builds no bodies: the ragdoll keeps the pose it was given as its bone
// transforms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DigitalRune.Geometry;

namespace DigitalRune.Physics.Specialized
{
    /// <summary>
    /// Drives an avatar's bones from rigid bodies in a simulation.
    /// </summary>
    public class AvatarRagdollAnimation
    {
        protected Simulation m_Simulation;
        protected List<RigidBody> m_Bodies = new List<RigidBody>();
        protected Matrix[] m_BoneTransforms;
        protected ReadOnlyCollection<Matrix> m_BoneTransformsReadOnly;
        protected bool m_bIsRunning;

        /// <summary>
        /// One body per bone that has one; the stand-in creates none, so the list is empty.
        /// </summary>
        public IList<RigidBody> Bodies
        {
            get { return m_Bodies; }
        }

        /// <summary>
        /// Bone transforms relative to the bind pose, one per avatar bone.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return m_BoneTransformsReadOnly; }
        }

        /// <summary>
        /// Kept as set; there are no joints to limit.
        /// </summary>
        public bool LimitsEnabled { get; set; }

        /// <summary>
        /// Kept as set; there are no joint motors.
        /// </summary>
        public bool MotorsEnabled { get; set; }

        /// <summary>
        /// Starts in the bind pose.
        /// </summary>
        public AvatarRagdollAnimation( AvatarRenderer avatarRenderer, Simulation simulation )
        {
            m_Simulation = simulation;
            m_BoneTransforms = new Matrix[AvatarRenderer.BoneCount];
            for( int i = 0; i < m_BoneTransforms.Length; i++ )
                m_BoneTransforms[i] = Matrix.Identity;
            m_BoneTransformsReadOnly = new ReadOnlyCollection<Matrix>( m_BoneTransforms );
        }

        /// <summary>
        /// Takes the given bone transforms as the ragdoll's pose. The avatar's world pose would
        /// place the bodies; there are none.
        /// </summary>
        public void SetBoneTransforms( Pose pose, IList<Matrix> boneTransforms )
        {
            int iCount = Math.Min( boneTransforms.Count, m_BoneTransforms.Length );
            for( int i = 0; i < iCount; i++ )
                m_BoneTransforms[i] = boneTransforms[i];
        }

        /// <summary>
        /// Puts the bodies into the simulation.
        /// </summary>
        public void Start()
        {
            if( m_bIsRunning )
                return;
            m_bIsRunning = true;
            m_Simulation.RigidBodies.AddRange( m_Bodies );
        }

        /// <summary>
        /// Takes the bodies out of the simulation.
        /// </summary>
        public void Stop()
        {
            if( !m_bIsRunning )
                return;
            m_bIsRunning = false;
            foreach( RigidBody body in m_Bodies )
                m_Simulation.RigidBodies.Remove( body );
        }

        /// <summary>
        /// Would read the bone transforms back from the bodies; without bodies the pose given to
        /// SetBoneTransforms stays.
        /// </summary>
        public void Update( TimeSpan elapsedTime, bool bLoop )
        {
        }
    }
}
