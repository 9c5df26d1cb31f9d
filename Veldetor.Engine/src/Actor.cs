/*
 * An actor holds a location, a rotation and a list of components, and passes world membership,
 * per-frame updates and transform changes on to those components. Setting the location or rotation
 * marks the cached world matrix and the transform as stale. If the actor is in a world, it is also
 * queued once on that world's dirty list. UpdateTransform then pushes the transform to each
 * component and clears the queued flag, so the next change can queue the actor again. Destroy only
 * sets a flag, which stops later updates, component additions and queuing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class Actor : IDisposable
	{
		/// <summary>
		/// The name suffix is the engine's id for this runtime type: an id of 3 for a Door subclass
		/// gives "Door_3". CreateComponents runs last, once the component list exists, so overrides
		/// can add components. It still runs before the derived constructor's body.
		/// </summary>
		public Actor()
		{
			int actorId = Engine.Instance.GetActorId(this.GetType());
			string name = this.GetType().Name + "_" + actorId;
			m_Name = new Name(name);
			
			Tag = "";

			m_Rotation = Quaternion.Identity;
			m_Components = new List<ActorComponent>();

			m_bWorldMatrixDirty = true;
			m_bStatic = true;
			m_bRigidBodyPhysics = false;

			// -1 means no state has been entered yet, and GotoState skips EndState while the state
			// is -1.
			m_iState = -1;
			
			CreateComponents();
		}

		/// <summary>
		/// Passes false, so components are not disposed during finalization.
		/// </summary>
		~Actor()
		{
			Dispose(false);
		}

		public Name Name
		{
			get { return m_Name; }
		}
		protected Name m_Name;

		public string ExportName { get; set; }

		public string Tag { get; set; }

		public Vector3 Location
		{
			get { return m_Location; }
		}
		private Vector3 m_Location;

		public Quaternion Rotation
		{
			get { return m_Rotation; }
		}
		private Quaternion m_Rotation;

		public List<ActorComponent> Components
		{
			get { return m_Components; }
		}

		public World World
		{
			get { return m_World; }
		}

		public Matrix WorldMatrix
		{
			get 
			{
				// Rebuilt only when stale. Rotation is applied before translation, so the actor
				// turns about its own origin and then moves to Location.
				if(m_bWorldMatrixDirty)
				{
					m_WorldMatrix = Matrix.CreateFromQuaternion(m_Rotation) * Matrix.CreateTranslation(m_Location);
					
					m_bWorldMatrixDirty = false;
				}

				return m_WorldMatrix;
			}
		}
		private Matrix m_WorldMatrix;
		
		public bool IsStatic
		{
			get { return m_bStatic; }
		}

		public bool TransformDirty
		{
			get { return m_bTransformDirty;}
		}

		public bool DeleteMe
		{
			get { return m_bDeleteMe; }
		}

		public bool RigidBodyPhysics
		{
			get { return m_bRigidBodyPhysics; }
		}

		public bool UpdatePhysicsTransform
		{
			get { return m_bUpdatePhysicsTransform; }
		}

		public int State
		{
			get { return m_iState; }
		}
		
		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Components are disposed only on an explicit Dispose, not from the finalizer.
			if (disposing)
			{
				foreach (ActorComponent comp in m_Components)
				{
					comp.Dispose();
				}
			}
		}

		public void AddComponent(ActorComponent component)
		{
			// Rejects null, a component already in the list, and any addition after Destroy.
			if (!m_bDeleteMe && component != null &&
			    m_Components.IndexOf(component) == -1)
			{
				m_Components.Add(component);
				component.AddedToActor(this);
			}
		}

		public void RemoveComponent(ActorComponent component)
		{
			int index = m_Components.IndexOf(component);

			if (index != -1)
			{
				m_Components.RemoveAt(index);
				component.RemovedFromActor();
			}
		}

		/// <summary>
		/// Every component is registered with the new world. The matrix rebuild and a queued
		/// transform update are forced here because changes made before joining a world were never
		/// queued; AddActorToDirtyList needs a world.
		/// </summary>
		public virtual void AddedToWorld(World world)
		{
			m_World = world;

			//register render components
			foreach (ActorComponent comp in Components)
			{
				m_World.RegisterActorComponent(comp);
			}

			m_bWorldMatrixDirty = true;
			m_bTransformDirty = true;
			AddActorToDirtyList();
		}

		public virtual void RemovedFromWorld()
		{
			// Needs AddedToWorld to have run first, because m_World is dereferenced without a
			// check.
			foreach (ActorComponent comp in Components)
			{
				m_World.UnregisterActorComponent(comp);
			}

			m_World = null;
		}

		public virtual void Update(float fDeltaTime)
		{
			if (!m_bDeleteMe)
			{
				//update components
				foreach (ActorComponent comp in m_Components)
				{
					comp.Update(fDeltaTime);
				}
			}
		}

		public void SetLocation(Vector3 newLocation)
		{
			m_Location = newLocation;

			m_bWorldMatrixDirty = true;
			m_bTransformDirty = true;
			AddActorToDirtyList();
		}

		public void SetRotation(Quaternion newRotation)
		{
			m_Rotation = newRotation;

			m_bWorldMatrixDirty = true;
			m_bTransformDirty = true;
			AddActorToDirtyList();
		}

		public void Destroy()
		{
			m_bDeleteMe = true;
		}
		
		public void AddActorToDirtyList()
		{
			// m_bInDirtyList makes queuing happen once: several SetLocation or SetRotation calls
			// in one frame add the actor only once, until UpdateTransform clears the flag.
			if (!m_bDeleteMe && !m_bInDirtyList && m_World != null)
			{
				m_bInDirtyList = true;
				m_World.AddActorToDirtyList(this);
			}
		}
		
		public void UpdateTransform()
		{
			//update components' transform
			if (!m_bDeleteMe && m_World != null)
			{
				foreach (ActorComponent comp in Components)
				{
					comp.UpdateTransform();
				}
			}

			// These flags are cleared even when the actor is destroyed or has no world, so it is
			// never left marked as queued.
			m_bTransformDirty = false;
			m_bInDirtyList = false;

			m_bUpdatePhysicsTransform = false;
		}

		public virtual void ParseProperties(
			Dictionary<string, string> PropertyBuffer, World LoadingWorld)
		{
			// Location is applied before Rotation, and both go through the setters so the actor is
			// queued if it already has a world. The "Properties" block is handled last.
			if(PropertyBuffer.ContainsKey("Location"))
			{
				SetLocation(Utils.ParseVector3(PropertyBuffer["Location"]));
			}
			
			if(PropertyBuffer.ContainsKey("Rotation"))
			{
				SetRotation(Utils.ParseQuaternion(PropertyBuffer["Rotation"]));
			}
			
			if(PropertyBuffer.ContainsKey("Properties"))
			{
				ProcessClassProperties(PropertyBuffer["Properties"], LoadingWorld);
			}
		}

		public virtual void SyncActorToRigidBody()
		{
		}

		public void GotoState(int newState)
		{
			// Asking for the current state does nothing. EndState gets the new state, and
			// BeginState gets the previous one after m_iState has already changed. Going from -1
			// to 2 skips EndState and calls BeginState(-1).
			if (m_iState != newState)
			{
				int prevState = m_iState;

				if (m_iState != -1)
				{
					EndState(newState);
				}

				m_iState = newState;

				BeginState(prevState);
			}
		}
		
		public virtual void BeginState(int prevState)
		{
			
		}

		public virtual void EndState(int nextState)
		{
			
		}

		public virtual void Touch(Actor instigator)
		{

		}

		public virtual void Untouch(Actor instigator)
		{

		}
		
		protected virtual void CreateComponents()
		{
			
		}

		protected void ProcessClassProperties(string strProperties, World LoadingWorld)
		{
			// CRLF is normalised to LF and empty lines are skipped. Each line splits at its first
			// '=', so "Speed=5=x" gives the name "Speed" and the value "5=x". A non-empty line
			// with no '=' makes Substring throw ArgumentOutOfRangeException.
			strProperties = strProperties.Replace("\r\n", "\n");
			string[] Lines = strProperties.Split(new char[]{'\n'});

			for (int i = 0; i < Lines.Length; i++)
			{
				if (Lines[i].Length > 0)
				{
					int idx = Lines[i].IndexOf('=');
					string PropName = Lines[i].Substring(0, idx);
					string PropValue = Lines[i].Substring(idx+1);
					
					Utils.ProcessObjectProperty(this, PropName, PropValue);
				}
			}
		}
		
		public virtual void SetActorProperty(string propertyName, string propertyValue)
		{
			// Get the property
			PropertyInfo prop = GetType().GetProperty(propertyName);
			
			if (prop != null)
			{
				object value = Utils.ConvertType(propertyValue, prop.PropertyType);
				prop.SetValue(this, value, null);
			}
		}
		
		protected World m_World;

		protected bool m_bTransformDirty;
		protected bool m_bInDirtyList;
		
		protected bool m_bWorldMatrixDirty;

		protected List<ActorComponent> m_Components;
		
		protected bool m_bStatic;

		protected bool m_bDeleteMe;

		protected bool m_bRigidBodyPhysics;
		protected bool m_bUpdatePhysicsTransform;

		private int m_iState;
	}
}
