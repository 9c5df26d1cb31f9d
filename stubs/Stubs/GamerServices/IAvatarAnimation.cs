// Stand-in for XNA's IAvatarAnimation (Microsoft.Xna.Framework.GamerServices), which exists only
// on the Xbox 360 and is not part of MonoGame.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An animation that poses an avatar's bones and face.
    /// </summary>
    public interface IAvatarAnimation
    {
        /// <summary>
        /// Bone transforms relative to the bind pose, one per avatar bone.
        /// </summary>
        ReadOnlyCollection<Matrix> BoneTransforms { get; }

        /// <summary>
        /// The facial expression at the current position.
        /// </summary>
        AvatarExpression Expression { get; }

        /// <summary>
        /// Advances the animation by elapsedAnimationTime, looping at its end if bLoop is set.
        /// </summary>
        void Update( TimeSpan elapsedAnimationTime, bool bLoop );
    }
}
