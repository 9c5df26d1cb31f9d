/*
 * Base for objects with an optional rigid body in a physics simulation. It keeps the desired world
 * pose separately, so a pose set before the body exists is applied once a subclass creates the
 * body and calls UpdateObjectLocationRotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DigitalRune.Geometry;
using DigitalRune.Mathematics;
using DigitalRune.Mathematics.Algebra;
using DigitalRune.Physics;



namespace Veldetor.Engine
{
    public class PhysicsObject
    {
        protected ActorComponent m_Owner;

        protected Simulation m_Simulation;

        protected RigidBody m_Body;

        protected Pose m_WorldMatrix;

        protected bool m_bDynamic;


        public PhysicsObject( Simulation simulation, bool bDynamic, ActorComponent theOwner )
        {
            m_Owner = theOwner;
            m_Simulation = simulation;
            m_WorldMatrix = Pose.Identity;
            m_bDynamic = bDynamic;
        }

        /// <summary>
        /// Removes the body from the simulation and drops the simulation, so nothing that needs
        /// either works afterward.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_Body != null)
            {
                m_Simulation.RigidBodies.Remove(m_Body);
                m_Body = null;
            }
            m_Simulation = null;
        }

        public virtual void SetWorldMatrix(Matrix worldMatrix)
        {
            m_WorldMatrix = Pose.FromMatrix(worldMatrix);
            UpdateObjectLocationRotation();
        }

        /// <summary>
        /// Needs a body. Splits its pose into a location and a rotation-only matrix with zero
        /// translation.
        /// </summary>
        public virtual void GetWorldTransform( out Vector3 location, out Matrix rotation )
        {
            rotation = m_Body.Pose.ToXna();
            location = rotation.Translation;
            rotation.Translation = Vector3.Zero;
        }


        protected virtual void UpdateObjectLocationRotation()
        {
            if (m_Body != null)
            {
                m_Body.Pose = m_WorldMatrix;
            }
        }
    }

}
