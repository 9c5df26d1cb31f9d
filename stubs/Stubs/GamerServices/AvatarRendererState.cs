// Stand-in for XNA's AvatarRendererState (Microsoft.Xna.Framework.GamerServices), which exists
// only on the Xbox 360 and is not part of MonoGame.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Whether an avatar renderer can be used.
    /// </summary>
    public enum AvatarRendererState
    {
        Ready
    }
}
