/*
 * A class with no members, fields or behavior of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class TextureDictContent
    {
    }
}
