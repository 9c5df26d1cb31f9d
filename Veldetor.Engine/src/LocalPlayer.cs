/*
 * Ties one controller index to a player controller and a view. While a controller is set, it
 * forwards each frame's keyboard and gamepad state to that controller's input. The display name
 * comes from the gamer signed in on that index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
    /// <summary>
    /// Local Player handles player input.
    /// </summary>
    public class LocalPlayer
    {
        public PlayerIndex PlayerIndex;

        public bool HasSignedOut;

        protected PlayerController m_PlayerController;
        protected View    m_PlayerView;

        public PlayerController PlayerController
        {
            get { return m_PlayerController; }
        }

        public View PlayerView
        {
            get { return m_PlayerView; }
        }

        /// <summary>
        /// Falls back when nobody is signed in on the index: PlayerIndex.Two gives "Player_Two".
        /// </summary>
        public string PlayerName
        {
            get 
            {
                SignedInGamer TheGamer = SignedInGamer.SignedInGamers[PlayerIndex];
                if (TheGamer != null) return TheGamer.Gamertag;
                else return "Player_"+PlayerIndex.ToString();
            }
        }

        public SignedInGamer TheGamer
        {
            get 
            {
                return SignedInGamer.SignedInGamers[PlayerIndex]; 
            }
        }

        public LocalPlayer(PlayerIndex index)
        {
            PlayerIndex = index;
            HasSignedOut = false;
        }

        public void SetView(View view)
        {
            m_PlayerView = view;
        }

        /// <summary>
        /// The controller is stored before it is notified, so OnAssignedToLocalPlayer already finds
        /// it set on this player. A null controller throws at the notification call.
        /// </summary>
        public void SetPlayerController(PlayerController PC)
        {
            m_PlayerController = PC;
            m_PlayerController.OnAssignedToLocalPlayer(this);
        }


        /// <summary>
        /// Does nothing until a controller is assigned.
        /// </summary>
        public void UpdatePlayerInput( float fDeltaTime, ref KeyboardState keyboard, ref GamePadState gamepad)
        {
            if (m_PlayerController != null)
            {
                m_PlayerController.Input.Update(PlayerIndex, fDeltaTime, ref keyboard, ref gamepad);
            }
        }
    }
}
