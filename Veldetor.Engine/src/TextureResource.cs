/*
 * Wraps a Texture as an engine Resource; the texture is fixed at construction and exposed
 * read-only.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class TextureResource : Resource
    {
        // the texture
        protected Texture m_Texture;

        public Texture Texture
        {
            get { return m_Texture; }
        }

        public TextureResource( Texture texture )
        {
            m_Texture = texture;
        }
    }
}
