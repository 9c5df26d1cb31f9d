using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class UISprite : UIObject
    {
        // how much to scale the sprite
        public float Scale { get; set; }

        // the tint color
        public Color Color { get; set; }

        // rotation of the sprite (in radians)
        public float Rotation { get; set; }

        // la définition du sprite
        public SSpriteDef SpriteDef { get; set; }


        /// <summary>
        /// Constructeur
        /// </summary>
        public UISprite()
        {
            Scale = 1.0f;
            Color = Color.White;
            Rotation = 0.0f;
        }


        /// <summary>
        /// Draws the sprite if it has a texture
        /// </summary>
        /// <param name="batch">Graphics batch to draw with</param>
        public override void Render(SpriteBatch batch)
        {
            // SSpriteDef is a struct, so an unset one has a null Texture and draws nothing.
            if (SpriteDef.Texture != null)
            {
                // The pivot is in source pixels and is used as both the rotation and the scale
                // origin.
                batch.Draw( SpriteDef.Texture, 
                            AbsolutePosition, 
                            SpriteDef.SrcRect, 
                            Color,
                            Rotation,
                            SpriteDef.Pivot,
                            Scale,
                            SpriteEffects.None,
                            0.0f );
            }

            base.Render(batch);
        }
    }
}
