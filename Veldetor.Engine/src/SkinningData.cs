using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	/// <summary>
	/// Skinning arrays that the content pipeline reads through the private constructor and the
	/// private setters. The members are Lists, not ILists: MonoGame's reflective reader finds a
	/// reader by the declared type and has none for an interface.
	/// </summary>
	public class SkinningData
	{
		[ContentSerializer]
		public List<Matrix> BindPose { get; private set; }

		[ContentSerializer]
		public List<Matrix> InverseBindPose { get; private set; }

		/// <summary>
		/// Holds one entry per bone.
		/// </summary>
		[ContentSerializer]
		public List<int> SkeletonHierarchy { get; private set; }

		public SkinningData(List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
		{
			BindPose = bindPose;
			InverseBindPose = inverseBindPose;
			SkeletonHierarchy = skeletonHierarchy;
		}

		private SkinningData() { }
	}
}
