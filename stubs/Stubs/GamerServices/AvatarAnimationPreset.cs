// Stand-in for XNA's AvatarAnimationPreset (Microsoft.Xna.Framework.GamerServices), which exists
// only on the Xbox 360 and is not part of MonoGame. The engine names no value; the stand-in
// animation plays the same bind pose for every preset.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The built-in avatar animations.
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand0
    }
}
