using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
	public class PlayerInput
	{
		public enum EButtonState
		{
			BS_Pressed,
			BS_Repeat,
			BS_Released,
		}
		
		public PlayerInput()
		{
			Reset();
		}

		public virtual void Reset()
		{
			
		}
		
		/// <summary>
		/// Axes are rebuilt every call from keyboard and gamepad together. For example, W held with
		/// the left stick at Y 1 gives AxisForward 2, since the sum is not clamped.
		/// </summary>
		public virtual void Update(PlayerIndex PlayerIndex, float fDeltaTime,
			ref KeyboardState keyboard, ref GamePadState gamepad)
		{
			// Reset axes
			m_fAxisForward = 0f;
			m_fAxisRight = 0f;
			m_fAxisLookUp = 0f;
			m_fAxisLookRight = 0f;

			// Buttons state
			
			IsConnected = gamepad.IsConnected;

			// Axes
			if (keyboard.IsKeyDown(Keys.W))
				m_fAxisForward++;
			if (keyboard.IsKeyDown(Keys.S))
				m_fAxisForward--;

			if (keyboard.IsKeyDown(Keys.D))
				m_fAxisRight++;
			if (keyboard.IsKeyDown(Keys.A))
				m_fAxisRight--;

			if (keyboard.IsKeyDown(Keys.Up))
				m_fAxisLookUp++;
			if (keyboard.IsKeyDown(Keys.Down))
				m_fAxisLookUp--;

			// Left arrow is positive, matching the negated right stick X below.
			if (keyboard.IsKeyDown(Keys.Left))
				m_fAxisLookRight++;
			if (keyboard.IsKeyDown(Keys.Right))
				m_fAxisLookRight--;

			m_fAxisForward += gamepad.ThumbSticks.Left.Y;
			m_fAxisRight += gamepad.ThumbSticks.Left.X;
			m_fAxisLookUp += gamepad.ThumbSticks.Right.Y;
			m_fAxisLookRight += -gamepad.ThumbSticks.Right.X;
		}

		public bool IsConnected;

		public float AxisForward
		{
			get { return m_fAxisForward; }
		}
		protected float m_fAxisForward;

		public float AxisRight
		{
			get { return m_fAxisRight; }
		}
		protected float m_fAxisRight;

		public float AxisLookUp
		{
			get { return m_fAxisLookUp; }
		}
		protected float m_fAxisLookUp;

		public float AxisLookRight
		{
			get { return m_fAxisLookRight; }
		}
		protected float m_fAxisLookRight;
	}
}
