/*
 * Makes a static-mesh actor movable and simulated by rigid-body physics, so the physics result
 * drives where the actor sits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Veldetor.Engine
{
    public class DynamicSMActor : StaticMeshActor
    {
        public DynamicSMActor()
        {
            m_bStatic = false;
            m_bRigidBodyPhysics = true;
        }

        public override void SyncActorToRigidBody()
        {
            m_bUpdatePhysicsTransform = m_bTransformDirty;
            Vector3 Location; Matrix Orientation;
            // When the actor's own transform is dirty, physics is flagged for update instead of
            // overwriting that change; otherwise the simulated location and orientation are copied
            // onto the actor.
            if (!m_bUpdatePhysicsTransform && m_StaticMeshCollisionComponent.GetPhysicsLocationAndRotation(out Location, out Orientation))
            {
                SetLocation(Location);
                SetRotation(Quaternion.CreateFromRotationMatrix(Orientation));
            }
        }
    }
}
