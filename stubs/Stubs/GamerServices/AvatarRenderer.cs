// Stand-in for XNA's AvatarRenderer (Microsoft.Xna.Framework.GamerServices), which exists only on
// the Xbox 360 and is not part of MonoGame. Avatar models come from the Xbox avatar system, so
// this renderer draws nothing; its bind pose is identity for every bone.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Draws one avatar description.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        /// <summary>
        /// Number of bones of an avatar.
        /// </summary>
        public const int BoneCount = 71;

        protected ReadOnlyCollection<Matrix> m_BindPose;

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Matrix World { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// Always Ready: there is nothing to load.
        /// </summary>
        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        /// <summary>
        /// Bone transforms of the bind pose, one per bone.
        /// </summary>
        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return m_BindPose; }
        }

        public AvatarRenderer( AvatarDescription avatarDescription )
        {
            Matrix[] bindPose = new Matrix[BoneCount];
            for( int i = 0; i < bindPose.Length; i++ )
                bindPose[i] = Matrix.Identity;
            m_BindPose = new ReadOnlyCollection<Matrix>( bindPose );
        }

        /// <summary>
        /// Draws nothing: there is no avatar model.
        /// </summary>
        public void Draw( IList<Matrix> bones, AvatarExpression expression )
        {
        }

        /// <summary>
        /// Holds no resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
