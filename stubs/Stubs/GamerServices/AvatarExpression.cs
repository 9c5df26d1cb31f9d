// Stand-in for XNA's AvatarExpression (Microsoft.Xna.Framework.GamerServices), which exists only
// on the Xbox 360 and is not part of MonoGame. The engine only stores and passes expressions, and
// the stand-in renderer draws no face, so it carries no values.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The facial expression of an avatar.
    /// </summary>
    public struct AvatarExpression
    {
    }
}
