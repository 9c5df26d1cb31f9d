using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// A UI object anchored at a point of the 3D world. The screen projects it through its
    /// player's view before rendering, and its children are drawn relative to the projected point.
    /// </summary>
    public class UIObject3D : UIObject
    {
        public UIObject3D ()
        {
            Location = Vector3.Zero;
        }

        /// <summary>
        /// World position the object follows.
        /// </summary>
        public Vector3 Location { get; set; }

        /// <summary>
        /// Projects Location through the camera of the view the screen's player looks through. X
        /// and Y are in pixels relative to the view's top-left corner, which is where the sprite
        /// batch draws once the view's viewport is set, and they become Position. Z is the depth:
        /// 0 to 1 between the near and far planes, above 1 behind the camera or beyond the far
        /// plane. A screen without a player view gives a depth above 1, so the object is hidden.
        /// </summary>
        public Vector3 ComputeProjectedPosition ()
        {
            View view = null;
            if ( ParentScreen != null && ParentScreen.PlayerController != null && ParentScreen.PlayerController.LocalPlayer != null )
            {
                view = ParentScreen.PlayerController.LocalPlayer.PlayerView;
            }

            if ( view == null )
            {
                return new Vector3 ( Position , float.MaxValue );
            }

            Camera camera = view.Camera;
            Viewport viewport = new Viewport ( 0 , 0 , view.ViewBounds.Width , view.ViewBounds.Height );
            Vector3 projected = viewport.Project ( Location , camera.ProjectionMatrix , camera.ViewMatrix , Matrix.Identity );

            Position = new Vector2 ( projected.X , projected.Y );

            return projected;
        }
    }
}
