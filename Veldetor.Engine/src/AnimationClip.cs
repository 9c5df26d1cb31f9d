using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    /// <summary>
    /// An animation clip is the runtime representation of an animation.
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// Total length of the clip.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// All the keyframes in the clip, supporting arbitrary length and arbitrary spacing between keys.
        /// They must be sorted in time order.
        /// </summary>
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }

        /// <summary>
        /// Constructs a new animation clip object.
        /// </summary>
        public AnimationClip( TimeSpan duration, List<Keyframe> keyframes )
        {
            // The keyframe list is stored by reference, not copied. It must already be sorted by
            // time.
            Duration = duration;
            Keyframes = keyframes;
        }


        /// <summary>
        /// Private constructor for use by the XNB deserializer.
        /// </summary>
        private AnimationClip()
        {
        }
    }
}
