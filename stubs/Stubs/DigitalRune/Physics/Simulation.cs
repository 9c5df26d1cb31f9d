// Stand-in for the physics library's simulation, which is not available here. The simulation is
// Jitter2's (NuGet, managed code): Update hands each rigid body on to a body of one Jitter2 world,
// applies the force effects and the speed limits, steps that world, which detects and resolves the
// collisions, and reads poses and velocities back.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;
using DigitalRune.Physics.ForceEffects;
using JitterBody = Jitter2.Dynamics.RigidBody;
using MassInertiaUpdateMode = Jitter2.Dynamics.MassInertiaUpdateMode;
using JitterMotionType = Jitter2.Dynamics.MotionType;
using RigidBodyShape = Jitter2.Collision.Shapes.RigidBodyShape;

namespace DigitalRune.Physics
{
    /// <summary>
    /// Rigid bodies moved over time by force effects and kept apart by Jitter2's collisions.
    /// </summary>
    public class Simulation
    {
        #region Types

        /// <summary>
        /// A rigid body's Jitter2 body, with what it was made from and what it was last given.
        /// </summary>
        private class Link
        {
            public JitterBody Body;
            public Shape Shape;
            public Vector3F Scale;
            public MotionType MotionType;
            public Pose Pose;
            public Vector3F LinearVelocity;
            // Number of the last Update that found the body in RigidBodies.
            public int Update;
        }

        #endregion

        #region Members

        // The longest step; longer Update times are split into steps up to
        // Settings.Timing.MaxNumberOfSteps.
        private const float c_fMaxStepTime = 1.0f / 60.0f;

        protected SimulationSettings m_Settings = new SimulationSettings();
        protected CollisionDomain m_CollisionDomain = new CollisionDomain();
        protected List<ForceEffect> m_ForceEffects = new List<ForceEffect>();
        protected List<RigidBody> m_RigidBodies = new List<RigidBody>();

        private Jitter2.World m_World = new Jitter2.World();
        private Dictionary<RigidBody, Link> m_Links = new Dictionary<RigidBody, Link>();
        private int m_iUpdate;

        #endregion

        #region Accessors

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

        #endregion

        #region Methods

        /// <summary>
        /// Gravity is one of the force effects, so the Jitter2 world has none of its own.
        /// </summary>
        public Simulation()
        {
            m_World.Gravity = Jitter2.LinearMath.JVector.Zero;
        }

        /// <summary>
        /// The Jitter2 world keeps its bodies in unmanaged memory.
        /// </summary>
        ~Simulation()
        {
            m_World.Dispose();
        }

        /// <summary>
        /// Brings the Jitter2 bodies up to date with RigidBodies, then advances the simulation by
        /// fDeltaTime seconds, split into equal steps of at most 1/60 second, but never more than
        /// Settings.Timing.MaxNumberOfSteps steps.
        /// </summary>
        public void Update( float fDeltaTime )
        {
            if( fDeltaTime <= 0 )
                return;

            UpdateLinks();

            int iSteps = Math.Min( (int)Math.Ceiling( fDeltaTime / c_fMaxStepTime ), m_Settings.Timing.MaxNumberOfSteps );
            for( int i = 0; i < iSteps; i++ )
            {
                Step( fDeltaTime / iSteps );
            }
        }

        /// <summary>
        /// A body new in RigidBodies gets a Jitter2 body, one whose shape, scale or motion type
        /// changed a new one, and one gone from the list loses its own. A pose or velocity set
        /// since the last step is pushed to the Jitter2 body.
        /// </summary>
        private void UpdateLinks()
        {
            m_iUpdate++;
            foreach( RigidBody body in m_RigidBodies )
            {
                Link link;
                if( !m_Links.TryGetValue( body, out link ) || link.Shape != body.Shape || link.Scale != body.Scale || link.MotionType != body.MotionType )
                {
                    if( link != null )
                        m_World.Remove( link.Body );
                    link = CreateLink( body );
                }
                else
                {
                    if( body.Pose.Position != link.Pose.Position || body.Pose.Orientation.ToXna() != link.Pose.Orientation.ToXna() )
                        PushPose( link, body );
                    if( body.LinearVelocity != link.LinearVelocity )
                        PushVelocity( link, body );
                }
                link.Update = m_iUpdate;
            }

            // A dictionary allows removing while it is enumerated.
            foreach( KeyValuePair<RigidBody, Link> pair in m_Links )
            {
                if( pair.Value.Update != m_iUpdate )
                {
                    m_World.Remove( pair.Value.Body );
                    m_Links.Remove( pair.Key );
                }
            }
        }

        /// <summary>
        /// A Jitter2 body of the body's scaled shape and motion type at its pose. A dynamic body's
        /// mass is its MassFrame's, or else that of its shapes at unit density; its linear
        /// damping is the Damping effect's alone. The link is kept before the shapes are made, so
        /// a shape Jitter2 refuses does not make a new body on every Update.
        /// </summary>
        private Link CreateLink( RigidBody body )
        {
            Link link = new Link
                        {
                            Body = m_World.CreateRigidBody(),
                            Shape = body.Shape,
                            Scale = body.Scale,
                            MotionType = body.MotionType
                        };
            m_Links[body] = link;

            List<RigidBodyShape> shapes = new List<RigidBodyShape>();
            if( body.Shape != null )
                body.Shape.AddJitterShapes( shapes, Matrix.CreateScale( body.Scale.ToXna() ) );

            link.Body.MotionType = body.MotionType == MotionType.Static ? JitterMotionType.Static
                                   : body.MotionType == MotionType.Kinematic ? JitterMotionType.Kinematic
                                   : JitterMotionType.Dynamic;
            link.Body.AddShapes( shapes, MassInertiaUpdateMode.Preserve );
            if( body.MotionType == MotionType.Dynamic )
            {
                if( body.MassFrame != null )
                    link.Body.SetMassInertia( body.MassFrame.Mass );
                else
                    link.Body.SetMassInertia();
            }
            link.Body.Damping = ( 0.0f, link.Body.Damping.Item2 );

            PushPose( link, body );
            PushVelocity( link, body );
            return link;
        }

        private void PushPose( Link link, RigidBody body )
        {
            link.Pose = body.Pose;
            link.Body.Position = body.Pose.Position.ToJitter();
            link.Body.Orientation = body.Pose.Orientation.ToJitter();
        }

        /// <summary>
        /// Static bodies have no velocity in Jitter2.
        /// </summary>
        private void PushVelocity( Link link, RigidBody body )
        {
            link.LinearVelocity = body.LinearVelocity;
            if( body.MotionType != MotionType.Static )
                link.Body.Velocity = body.LinearVelocity.ToJitter();
        }

        /// <summary>
        /// Dynamic bodies take every force effect, then their speeds are clamped. The Jitter2
        /// world steps, and moving bodies take their poses and velocities back.
        /// </summary>
        private void Step( float fDeltaTime )
        {
            foreach( KeyValuePair<RigidBody, Link> pair in m_Links )
            {
                RigidBody body = pair.Key;
                JitterBody jitterBody = pair.Value.Body;
                if( body.MotionType != MotionType.Dynamic )
                    continue;

                foreach( ForceEffect effect in m_ForceEffects )
                {
                    effect.Apply( body, fDeltaTime );
                }

                float fSpeed = body.LinearVelocity.Length;
                if( fSpeed > m_Settings.Motion.MaxLinearVelocity )
                    body.LinearVelocity *= m_Settings.Motion.MaxLinearVelocity / fSpeed;
                jitterBody.Velocity = body.LinearVelocity.ToJitter();

                float fAngularSpeed = jitterBody.AngularVelocity.Length();
                if( fAngularSpeed > m_Settings.Motion.MaxAngularVelocity )
                    jitterBody.AngularVelocity *= m_Settings.Motion.MaxAngularVelocity / fAngularSpeed;
            }

            m_World.Step( fDeltaTime, m_CollisionDomain.EnableMultithreading );

            foreach( KeyValuePair<RigidBody, Link> pair in m_Links )
            {
                RigidBody body = pair.Key;
                Link link = pair.Value;
                if( body.MotionType == MotionType.Static )
                    continue;

                body.Pose = new Pose( Vector3F.FromJitter( link.Body.Position ), QuaternionF.FromJitter( link.Body.Orientation ) );
                body.LinearVelocity = Vector3F.FromJitter( link.Body.Velocity );
                link.Pose = body.Pose;
                link.LinearVelocity = body.LinearVelocity;
            }
        }

        #endregion
    }
}
