using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    /// <summary>
    /// This is a generic UI element that draws a quad with a specific color. 
    /// </summary>
    public class UIColorQuad : UIObject
    {

        // Width of this elements (in screen space units)
        public int Width { get; set; }

        // Height of this element (in screen space units)
        public int Height { get; set; }

        // The color of this element
        public Color Color { get; set; }

        // Centered pivot
        public bool Centered { get; set; }


        public UIColorQuad()
        {
            this.Width  = 128;
            this.Height = 128;
            // The default is a half-transparent black panel.
            this.Color  = new Color( 0.0f, 0.0f, 0.0f, 0.5f );

            this.Centered = false;
        }


        public override void Render( SpriteBatch batch )
        {
            Vector2 Location = this.AbsolutePosition;

            if (Centered)
            {
                // Halves the size with a shift. An odd size drops the remainder, so 129 offsets by
                // 64.
                Location.X -= Width >> 1;
                Location.Y -= Height >> 1;
            }

            // Stretches the engine's white texture over the rectangle so the tint color becomes
            // the fill.
            batch.Draw( Engine.Instance.WhiteTexture, 
                        new Rectangle( (int)Location.X, (int)(Location.Y), Width, Height ), 
                        this.Color );
            
            base.Render( batch );
        }
    }
}
