// Stand-in for the physics library's simulation, which is not available here. It is no physics
// engine: Update moves the bodies by their velocities under the force effects, with the speed
// limit; there is no collision detection or response.
using System;
using System.Collections.Generic;
using DigitalRune.Geometry;
using DigitalRune.Physics.ForceEffects;

namespace DigitalRune.Physics
{
    /// <summary>
    /// Rigid bodies moved over time by force effects.
    /// </summary>
    public class Simulation
    {
        // The longest step; longer Update times are split into steps up to
        // Settings.Timing.MaxNumberOfSteps.
        private const float c_fMaxStepTime = 1.0f / 60.0f;

        protected SimulationSettings m_Settings = new SimulationSettings();
        protected CollisionDomain m_CollisionDomain = new CollisionDomain();
        protected List<ForceEffect> m_ForceEffects = new List<ForceEffect>();
        protected List<RigidBody> m_RigidBodies = new List<RigidBody>();

        public SimulationSettings Settings
        {
            get { return m_Settings; }
        }

        public CollisionDomain CollisionDomain
        {
            get { return m_CollisionDomain; }
        }

        public List<ForceEffect> ForceEffects
        {
            get { return m_ForceEffects; }
        }

        public List<RigidBody> RigidBodies
        {
            get { return m_RigidBodies; }
        }

        /// <summary>
        /// Advances the simulation by fDeltaTime seconds, split into equal steps of at most 1/60
        /// second, but never more than Settings.Timing.MaxNumberOfSteps steps.
        /// </summary>
        public void Update( float fDeltaTime )
        {
            if( fDeltaTime <= 0 )
                return;

            int iSteps = Math.Min( (int)Math.Ceiling( fDeltaTime / c_fMaxStepTime ), m_Settings.Timing.MaxNumberOfSteps );
            for( int i = 0; i < iSteps; i++ )
            {
                Step( fDeltaTime / iSteps );
            }
        }

        /// <summary>
        /// Static bodies stay. Dynamic bodies take every force effect, then their speed is clamped.
        /// Kinematic and dynamic bodies then move by their velocity.
        /// </summary>
        private void Step( float fDeltaTime )
        {
            foreach( RigidBody body in m_RigidBodies )
            {
                if( body.MotionType == MotionType.Static )
                    continue;

                if( body.MotionType == MotionType.Dynamic )
                {
                    foreach( ForceEffect effect in m_ForceEffects )
                    {
                        effect.Apply( body, fDeltaTime );
                    }

                    float fSpeed = body.LinearVelocity.Length;
                    if( fSpeed > m_Settings.Motion.MaxLinearVelocity )
                        body.LinearVelocity *= m_Settings.Motion.MaxLinearVelocity / fSpeed;
                }

                Pose pose = body.Pose;
                pose.Position += body.LinearVelocity * fDeltaTime;
                body.Pose = pose;
            }
        }
    }
}
