using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public struct SSpriteDef
    {
        public Vector2 Pivot;
        public Rectangle SrcRect;
        public Texture2D Texture;


        public SSpriteDef(Vector2 _pivot, Rectangle _srcRect, Texture2D _texture)
        {
            Pivot = _pivot;
            SrcRect = _srcRect;
            Texture = _texture;
        }
    }

    public class SpriteDict
    {
       protected Dictionary<int, SSpriteDef>  m_Sprites;


        public SpriteDict()
        {
            m_Sprites = new Dictionary<int, SSpriteDef>();
        }


        /// <summary>
        /// Adds a new sprite definition to this dictionary
        /// </summary>
        /// <param name="id">Unique id</param>
        /// <param name="x">x coordinate in the texture (in pixels)</param>
        /// <param name="y">y coordinate in the texture (in pixels)</param>
        /// <param name="width">width in the texture (in pixels)</param>
        /// <param name="height">height in the texture (in pixels)</param>
        /// <param name="pivotX">x position (in percent relative to the width) of the pivot</param>
        /// <param name="pivotY">y position (in percent relative to the height) of the pivot</param>
        /// <param name="texture">the texture where sprite img is</param>
        public void AddSprite(int id, int x, int y, int width, int height, float pivotX, float pivotY, Texture2D texture)
        {
            // The pivot fractions become pixels. For example, a 64x32 sprite with pivot 0.5,1 gets
            // a pivot of (32,32).
            SSpriteDef TheSprite = new SSpriteDef( new Vector2(width * pivotX, height * pivotY), new Rectangle(x, y, width, height), texture);

            // Adding an id that already exists replaces the old definition without error.
            m_Sprites[id] = TheSprite;
        }


        /// <summary>
        /// Fetches a sprite from this dictionary
        /// </summary>
        /// <param name="id">the sprite's unique id</param>
        /// <returns></returns>
        public SSpriteDef GetSprite(int id)
        {
            // Throws KeyNotFoundException for an id that was never added.
            return m_Sprites[id];
        }
    }
}
