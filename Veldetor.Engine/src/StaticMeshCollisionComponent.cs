using DigitalRune.Geometry.Shapes;
using DigitalRune.Physics;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class StaticMeshCollisionComponent : CollisionComponent
	{
		#region Members

		protected StaticMesh		m_StaticMesh;

		protected PhysicsMeshObject	m_PhysicObject;

		#endregion

		#region Accessors Methods

		/// <summary>
		/// Static mesh name.
		/// </summary>
		public Name	StaticMeshName
		{
			get
			{
				if( m_StaticMesh != null )
				{
					return m_StaticMesh.ResourceName;
				}
				return new Name();
			}
			set
			{
				// Setting the current name again does nothing and keeps the loaded mesh and
				// physics.
				if( StaticMeshName != value )
				{
					// set collider.
					SetStaticMesh( value );
				}
			}
		}

		#endregion

		#region Methods

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// destroy component physics.
				DestroyPhysics();

				if( m_StaticMesh != null )
				{
					// Every mesh fetched with GetStaticMesh is given back through
					// ReleaseStaticMesh.
					Engine.Instance.ReleaseStaticMesh( m_StaticMesh );
					m_StaticMesh = null;
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Creates the physics for this component.
		/// </summary>
		public override void CreatePhysics()
		{
			// Physics is created only once the component has an owner with a World and a mesh.
			// Otherwise it is left out without any error.
			if( Owner != null && Owner.World != null && m_StaticMesh != null )
			{
				m_PhysicObject = Owner.World.PhysicWorld.CreateKinameticMeshObject( m_StaticMesh, Owner.RigidBodyPhysics, this );
				// The physics object starts at the component's world transform.
				m_PhysicObject.SetWorldMatrix( WorldMatrix );
			}
		}

		/// <summary>
		/// Destroys the component's physics.
		/// </summary>
		public override void DestroyPhysics()
		{
			if( m_PhysicObject != null )
			{
				m_PhysicObject.Dispose();
				m_PhysicObject = null;
			}
		}

		public override void UpdateTransform()
		{
			base.UpdateTransform();

			// Physics follows the transform only when the owner asks for it. Otherwise the physics
			// object keeps its own transform.
			if( m_PhysicObject != null && Owner.UpdatePhysicsTransform == true )
			{
				// update physics.
				m_PhysicObject.SetWorldMatrix( WorldMatrix );
			}
		}

		/// <summary>
		/// Returns the world transform of this component in the physics world.
		/// </summary>
		/// <param name="location">World location coordinates.</param>
		/// <param name="rotation">World rotation matrix.</param>
		/// <returns>Returns true if the resulting variables are valid, false otherwise.</returns>
		public bool GetPhysicsLocationAndRotation( out Vector3 location, out Matrix rotation )
		{
			// The outputs are set to identity when there is no physics object, so callers have to
			// check the return value.
			location = Vector3.Zero;
			rotation = Matrix.Identity;

			if( m_PhysicObject != null )
			{
				m_PhysicObject.GetWorldTransform( out location, out rotation );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the static mesh used for the collision model.
		/// </summary>
		/// <param name="meshName"></param>
		protected void SetStaticMesh( Name meshName )
		{
			// destroy previous physics.
			DestroyPhysics();

			if( m_StaticMesh != null )
			{
				Engine.Instance.ReleaseStaticMesh( m_StaticMesh );
				m_StaticMesh = null;
			}

			// An invalid name leaves the component with no mesh and no physics.
			if( meshName.IsValid )
			{
				m_StaticMesh = Engine.Instance.GetStaticMesh( meshName );

				// re-create new physics.
				CreatePhysics();
			}
		}

		#endregion
	}
}
