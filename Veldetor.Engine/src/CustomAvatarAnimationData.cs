/*
 * Holds one named avatar animation: its length, its body keyframes and optional expression
 * keyframes. Its ContentSerializer-marked properties have private setters, and a private
 * parameterless constructor skips the validation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	public class CustomAvatarAnimationData
	{
		[ContentSerializer]
		public string Name
		{
			get;
			private set;
		}

		[ContentSerializer]
		public TimeSpan Length
		{
			get;
			private set;
		}

		[ContentSerializer]
		public List<AvatarKeyFrame> Keyframes
		{
			get;
			private set;
		}

		[ContentSerializer]
		public List<AvatarExpressionKeyFrame> ExpressionKeyframes
		{
			get;
			private set;
		}

		
		private CustomAvatarAnimationData() { }

		
		public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes, List<AvatarExpressionKeyFrame> expressionKeyframes)
		{
			// Rejects a null or empty name, a length of zero or less, and a null or empty keyframe
			// list; an empty list also raises ArgumentNullException. expressionKeyframes may be
			// null, and both lists are stored by reference.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			if (length <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("length", "The length of the animation cannot be zero.");
			if (keyframes == null || keyframes.Count <= 0)
				throw new ArgumentNullException("keyframes");

			this.Name = name;
			this.Length = length;
			this.Keyframes = keyframes;
			this.ExpressionKeyframes = expressionKeyframes;
		}
	}
}
