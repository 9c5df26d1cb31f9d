/*
 * Contract for an animator bound to a skeletal mesh, advanced by time, that yields bone matrices.
 */
using System;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public interface IAnimator
	{
		void Init(SkeletalMeshComponent owner);
		void UpdateAnimation(TimeSpan time);
		Matrix[] GetWorldTransforms();
		Matrix[] GetSkinTransforms();
	}
}
