/*
 * Gives an actor a box-shaped volume. Containment tests run against m_CollisionBox, which
 * UpdateTransform keeps in line with the world matrix. A separate physics box exists only while
 * the volume is blocking and its owner is in a world, and SetBlocking is what creates or destroys
 * it.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class BoxVolumeComponent : VolumeComponent
    {
        public BoxVolumeComponent()
        {
            // Starts as a zero-size box at the origin with identity orientation; SideLengths and
            // UpdateTransform fill it in later.
            m_CollisionBox = new Box ( Vector3.Zero , Matrix.Identity , Vector3.Zero );
        }

        public override void CreatePhysics ()
        {
            // All three conditions must hold, or no physics object is made. The physics box takes
            // the side lengths current at this moment.
            if(Owner != null && Owner.World != null && m_bIsBlocking)
            {
                m_PhysicObject = Owner.World.PhysicWorld.CreateBoxObject ( SideLengths , false , this );
                m_PhysicObject.SetWorldMatrix ( WorldMatrix );
            }
        }

        public override void DestroyPhysics ()
        {
            if ( m_PhysicObject != null )
            {
                m_PhysicObject.Dispose ();
                m_PhysicObject = null;
            }
        }

        public override void UpdateTransform ()
        {
            // Owner must be non-null here. Only the component's own dirty flag is cleared; the
            // owner's flag is not touched.
            if ( Owner.TransformDirty || m_bTransformDirty )
            {
                Matrix transform = WorldMatrix;
                Vector3 translation = transform.Translation;
                // Zeroing the translation leaves the rotation, and any scale, of the world matrix
                // as the box orientation, while the position is stored separately.
                transform.Translation = Vector3.Zero;

                m_CollisionBox.Position = translation;
                m_CollisionBox.Orientation = transform;

                m_bTransformDirty = false;
            }
        }

        public override bool CheckLocationInsideVolume ( Vector3 position )
        {
            return m_CollisionBox.IsPointInside ( position );
        }

        public override void SetBlocking ( bool bBlocking )
        {
            // Stored before the branch because CreatePhysics reads m_bIsBlocking and would do
            // nothing if it were still false.
            m_bIsBlocking = bBlocking;
            
            if(!m_bIsBlocking)
            {
                if(m_PhysicObject != null)
                {
                    DestroyPhysics ();
                }
            }
            else
            {
                if(m_PhysicObject == null)
                {
                    CreatePhysics ();
                }
            }
        }

        public Box CollisionBox
        {
            get
            {
                return m_CollisionBox;
            }
        }

        public Vector3 SideLengths
        {
            get
            {
                return m_CollisionBox.SideLengths;
            }
            set
            {
                m_CollisionBox.SideLengths = value;
            }
        }

        protected Box m_CollisionBox;
        protected PhysicsObject m_PhysicObject;
    }
}
