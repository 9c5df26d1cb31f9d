/*
 * Light proxy that adds only a settable color; the constructor just forwards the id and world.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class DirectionalLightProxy : LightProxy
    {
        public Color Color { get; set; }

        public DirectionalLightProxy(int id, WorldProxy theWorld)
            : base( id, theWorld )
        {
        }
    }
}
