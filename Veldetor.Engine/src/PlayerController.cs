/*
 * Moves a controller from local player input. Each Update runs the base update, then ProcessMove
 * turns the PlayerInput axes into a new location and rotation, and CalcCamera copies that
 * transform onto a camera. The HUD is created when the controller is added to a world and closed
 * when it is removed, and OpenScreen opens screens for the local player set by
 * OnAssignedToLocalPlayer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
	public class PlayerController : Controller
	{
		public PlayerController()
		{
			m_fCameraSpeed = 50.0f;
			m_fCameraRotSpeed = 1.25f;

			// CreateInput is virtual and runs before a derived constructor's body; an override
			// must still assign m_PlayerInput, because ProcessMove reads it every update.
			CreateInput();
		}

		public override void AddedToWorld(World world)
		{
			base.AddedToWorld(world);
			
			// open HUD
			CreateHUD();
		}

		public override void RemovedFromWorld()
		{
			// close HUD

			if (m_Hud != null)
			{
				m_Hud.Close();
				m_Hud = null;
			}

			base.RemovedFromWorld();
		}

		public LocalPlayer LocalPlayer
		{
			get { return m_LocalPlayer; }
		}
		protected LocalPlayer m_LocalPlayer;

		public virtual void OnAssignedToLocalPlayer(LocalPlayer localPlayer)
		{
			m_LocalPlayer = localPlayer;
		}

		public PlayerInput Input
		{
			get { return m_PlayerInput; }
		}
		protected PlayerInput m_PlayerInput;

		public UIBaseScreen HUD
		{
			get { return m_Hud; }
		}
		protected UIBaseScreen m_Hud;

		protected bool m_bIgnoreInput;
		protected float m_fCameraSpeed;
		protected float m_fCameraRotSpeed;

		public override void Update(float fDeltaTime)
		{
			base.Update(fDeltaTime);

			// update camera
			ProcessMove(fDeltaTime);
		}
		
		/// <summary>
		/// Moves free-camera style along the current facing, scaled by delta time. For example,
		/// full forward input at speed 50 for 0.1 s moves 5 units.
		/// </summary>
		public virtual void ProcessMove(float fDeltaTime)
		{
			Vector3 newLocation = Location;
			Quaternion newRotation = Rotation;
			
			// Built from the rotation before this frame's turn, so movement and the pitch axis
			// both use the old facing.
			Matrix rotMatrix = Matrix.CreateFromQuaternion(Rotation);

			newLocation += rotMatrix.Forward * 
				m_PlayerInput.AxisForward * m_fCameraSpeed * fDeltaTime ;
			newLocation += rotMatrix.Right * 
				m_PlayerInput.AxisRight * m_fCameraSpeed * fDeltaTime ;

			// Yaw is taken about world up and pitch about the old local right axis, both applied
			// before the current rotation.
			newRotation = Quaternion.CreateFromAxisAngle(
				Vector3.Up, 
				m_PlayerInput.AxisLookRight * m_fCameraRotSpeed * fDeltaTime)
							* newRotation;
			
			newRotation = Quaternion.CreateFromAxisAngle(rotMatrix.Right,
			    m_PlayerInput.AxisLookUp * m_fCameraRotSpeed * fDeltaTime)
							* newRotation;

			// Each setter tries to queue the actor for a transform update; the second finds it
			// already queued and adds nothing.
			SetLocation(newLocation);
			SetRotation(newRotation);
		}

		public virtual void CalcCamera(Camera camera)
		{
			camera.Location = Location;
			camera.Rotation = Rotation;
		}
		
		public UIBaseScreen OpenScreen(Type ScreenClass)
		{
			// m_LocalPlayer stays null until OnAssignedToLocalPlayer has been called.
			return Engine.Instance.UIManager.OpenScreen(m_LocalPlayer, ScreenClass);
		}

		protected virtual void CreateInput()
		{
			m_PlayerInput = new PlayerInput();
		}

		protected virtual void CreateHUD()
		{
			
		}
	}
}
