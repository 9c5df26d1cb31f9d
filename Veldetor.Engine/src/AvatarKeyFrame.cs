using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using DigitalRune;

namespace Veldetor.Engine
{
    /// <summary>
    /// One keyframe of a bone animation track.
    /// </summary>
    public struct AvatarKeyFrame
    {
        // Fields
        public int Bone;

        /// <summary>
        /// Offset of this keyframe from the start of the clip.
        /// </summary>
        public TimeSpan Time;

        /// <summary>
        /// Full bone transform for this frame.
        /// </summary>
        public Matrix Transform;

        /// <summary>
        /// Creates a new AvatarKeyFrame instance.
        /// </summary>
        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
