using System;
using DigitalRune.Physics;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Veldetor.Engine;


namespace Veldetor.Engine
{
    /// <summary>
    /// One keyframe of an avatar expression clip: the expression parameters to apply when playback
    /// reaches Time.
    /// </summary>
    public class AvatarExpressionKeyFrame
    {
        /// <summary>
        /// Stores the desired expression parameters at this point in time.
        /// </summary>
        public AvatarExpression Expression;
        /// <summary>
        /// The position of this keyframe in the playing back expression clip.
        /// At each keyframe, the expression will be adjusted to match the
        /// parameters stored in the Expression property.
        /// </summary>
        public TimeSpan Time;

        /// <summary>
        /// Constructs a new keyframe object with the specified expression and
        /// time settings.
        /// </summary>
        public AvatarExpressionKeyFrame(TimeSpan time, AvatarExpression expression)
        {
            Time = time;
            Expression = expression;
        }
    }
}
