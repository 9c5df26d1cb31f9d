/*
 * Adds nothing to the default Lambert shader and behaves exactly like it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class BaseBuildingShader : DefaultLambertShader
    {
    }
}
