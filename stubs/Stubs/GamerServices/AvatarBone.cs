// Stand-in for XNA's AvatarBone (Microsoft.Xna.Framework.GamerServices), which exists only on the
// Xbox 360 and is not part of MonoGame. Only the bone the engine names; an avatar has
// AvatarRenderer.BoneCount bones.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Indices of avatar bones.
    /// </summary>
    public enum AvatarBone
    {
        Root = 0
    }
}
