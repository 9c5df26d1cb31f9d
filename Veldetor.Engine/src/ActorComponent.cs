using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	/// <summary>
	/// An actor component can be added to an actor to add extra functionalities.
	/// 
	/// Each actor can hold a single instance of a component type.
	/// E.g.: An actor can have a single CollisionComponent.
	/// </summary>
	public class ActorComponent
	{
		#region Members

		protected Actor				m_Owner;

		// transform properties
		private Vector3				m_Location;
		private Quaternion			m_Rotation;
		private Matrix				m_LocalMatrix;
		protected bool				m_bLocalMatrixDirty;

		protected bool				m_bTransformDirty;
		/// <summary>
		/// A value of -1 means no render proxy exists, and every render command is skipped.
		/// </summary>
		protected int				m_RenderProxyId;

		#endregion

		#region Accessor Methods

		public Actor Owner
		{
			get { return m_Owner; }
		}

		/// <summary>
		/// Local transform matrix of this component.
		/// </summary>
		public Matrix LocalMatrix
		{
			get
			{
				if( m_bLocalMatrixDirty )
				{
					// Rotation is applied first and then translation, following XNA's row-vector
					// order.
					m_LocalMatrix = Matrix.CreateFromQuaternion(m_Rotation ) * Matrix.CreateTranslation( m_Location );
					m_bLocalMatrixDirty = false;
				}
				return m_LocalMatrix;
			}
		}

		/// <summary>
		/// World transform matrix of this component.
		/// Actor world transform is multiplied with component's local transform.
		/// </summary>
		public Matrix WorldMatrix
		{
			get
			{
				if( Owner != null )
				{
					// The local transform is applied before the owner's world transform.
					return  LocalMatrix * Owner.WorldMatrix;
				}
				return LocalMatrix;
			}
		}

		public Vector3 Location
		{
			get { return m_Location; }
		}

		public Quaternion Rotation
		{
			get { return m_Rotation; }
		}

		public ActorComponent()
		{
			m_Owner = null;
			m_bLocalMatrixDirty = true;
			m_Rotation = Quaternion.Identity;
			m_RenderProxyId = -1;
		}

		~ActorComponent()
		{
			Dispose(false);
		}
		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose( bool disposing )
		{
			// Teardown runs only through Dispose(). The finalizer path does nothing, so it never
			// queues commands from the finalizer thread.
			if( disposing )
			{
				DestroyPhysics();
				DestroyRenderProxy();
				m_Owner = null;
			}
		}

		/// <summary>
		/// Updates the component at each frame.
		/// </summary>
		/// <param name="fDeltaTime">Time difference from the last frame.</param>
		public virtual void Update(float fDeltaTime)
		{

		}

		/// <summary>
		/// Method called when the component has been added to the given actior.
		/// </summary>
		/// <param name="actor"></param>
		public void AddedToActor( Actor actor )
		{
			// A component added to an actor that has no World is not registered here.
			m_Owner = actor;

			if( m_Owner != null && m_Owner.World != null )
			{
				m_Owner.World.RegisterActorComponent( this );
			}
		}

		/// <summary>
		/// Method called when the component has been removed from the actor.
		/// </summary>
		public void RemovedFromActor()
		{
			if( m_Owner != null && m_Owner.World != null )
			{
				m_Owner.World.UnregisterActorComponent( this );
			}

			m_Owner = null;
		}

		/// <summary>
		/// Creates the RenderProxy for this component (if any).
		/// </summary>
		public virtual void CreateRenderProxy()
		{

		}

		/// <summary>
		/// Destroys the RenderProxy for this component (if any).
		/// </summary>
		public virtual void DestroyRenderProxy()
		{
			if( m_RenderProxyId != -1 )
			{
				// The destroy request is queued for the renderer and not run right away, and the
				// id is then reset so it is never sent twice.
				SRenderCommand destroyProxyCommand = new SRenderCommand();
				destroyProxyCommand.CommandType = ERenderCommand.DestroyProxy;
				destroyProxyCommand.Id = m_RenderProxyId;

				Engine.Instance.AddRenderCommand( destroyProxyCommand );

				m_RenderProxyId = -1;
			}
		}

		/// <summary>
		/// Creates the Physics structures for this component (if any).
		/// </summary>
		public virtual void	CreatePhysics()
		{
			
		}

		/// <summary>
		/// Destroys the Physics structures for this component (if any).
		/// </summary>
		public virtual void DestroyPhysics()
		{

		}

		/// <summary>
		/// Sets the local location of the component.
		/// </summary>
		/// <param name="newLocation">New component location.</param>
		public void SetLocation( Vector3 newLocation )
		{
			// Marking the owner dirty makes it call UpdateTransform later, which sends the new
			// matrix.
			m_Location = newLocation;
			m_bLocalMatrixDirty = true;
			m_bTransformDirty = true;

			if( Owner != null )
			{
				Owner.AddActorToDirtyList();
			}
		}

		public void SetRotation( Quaternion newRotation )
		{
			m_Rotation = newRotation;
			m_bLocalMatrixDirty = true;
			m_bTransformDirty = true;

			if( Owner != null )
			{
				Owner.AddActorToDirtyList();
			}
		}

		public virtual void UpdateTransform()
		{
			if( m_RenderProxyId != -1 )
			{
				// Owner must not be null once a proxy exists. The owner's dirty flag is also
				// checked, so moving the actor moves its components too.
				if( Owner.TransformDirty || m_bTransformDirty )
				{
					SRenderCommand cmd = new SRenderCommand();
					cmd.CommandType = ERenderCommand.UpdateWorldMatrix;
					cmd.Id = m_RenderProxyId;

					cmd.WorldMatrix = WorldMatrix;
					Engine.Instance.AddRenderCommand( cmd );

					m_bTransformDirty = false;
				}
			}
		}
	}
}
