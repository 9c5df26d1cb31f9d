using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	/// <summary>
	/// Skinning arrays that the content pipeline reads through the private constructor and the
	/// private setters.
	/// </summary>
	public class SkinningData
	{
		[ContentSerializer]
		public IList<Matrix> BindPose { get; private set; }

		[ContentSerializer]
		public IList<Matrix> InverseBindPose { get; private set; }

		/// <summary>
		/// Holds one entry per bone.
		/// </summary>
		[ContentSerializer]
		public IList<int> SkeletonHierarchy { get; private set; }

		public SkinningData(IList<Matrix> bindPose, IList<Matrix> inverseBindPose, IList<int> skeletonHierarchy)
		{
			BindPose = bindPose;
			InverseBindPose = inverseBindPose;
			SkeletonHierarchy = skeletonHierarchy;
		}

		private SkinningData() { }
	}
}
