using Veldetor.Engine;

namespace Veldetor.Example
{
    /// <summary>
    /// The engine's fly-camera controller (WASD/arrows, gamepad sticks) with the example HUD,
    /// opened when the controller enters the world.
    /// </summary>
    public class ExamplePlayerController : PlayerController
    {
        protected override void CreateHUD( )
        {
            m_Hud = OpenScreen( typeof( HudScreen ) );
        }
    }
}
