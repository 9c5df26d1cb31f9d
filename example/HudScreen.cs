using Microsoft.Xna.Framework;
using Veldetor.Engine;

namespace Veldetor.Example
{
    /// <summary>
    /// Heads-up display: one label with the local player's name ("Player_One" when nobody is
    /// signed in), in the engine's default font.
    /// </summary>
    public class HudScreen : UIBaseScreen
    {
        protected UILabel m_NameLabel;

        public override void Open( LocalPlayer localPlayer )
        {
            base.Open( localPlayer );

            m_NameLabel = new UILabel( );
            m_NameLabel.Text = localPlayer.PlayerName;
            AddUIObject( m_NameLabel, new Vector2( 40, 30 ), true );
        }
    }
}
