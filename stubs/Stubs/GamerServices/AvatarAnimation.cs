// Stand-in for XNA's AvatarAnimation (Microsoft.Xna.Framework.GamerServices), which exists only on
// the Xbox 360 and is not part of MonoGame. The built-in animation data lives in the Xbox avatar
// system, so every preset plays the bind pose with a neutral expression.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// One of the built-in avatar animations.
    /// </summary>
    public class AvatarAnimation : IAvatarAnimation
    {
        protected ReadOnlyCollection<Matrix> m_BoneTransforms;

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return m_BoneTransforms; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        /// <summary>
        /// Every bone in the bind pose (identity relative to it), whatever the preset.
        /// </summary>
        public AvatarAnimation( AvatarAnimationPreset animationPreset )
        {
            Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
            for( int i = 0; i < boneTransforms.Length; i++ )
                boneTransforms[i] = Matrix.Identity;
            m_BoneTransforms = new ReadOnlyCollection<Matrix>( boneTransforms );
        }

        /// <summary>
        /// Every moment of the animation is the bind pose, so advancing changes nothing.
        /// </summary>
        public void Update( TimeSpan elapsedAnimationTime, bool bLoop )
        {
        }
    }
}
