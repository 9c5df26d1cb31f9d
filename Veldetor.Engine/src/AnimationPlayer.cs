using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	/// <summary>
	/// Plays one clip at a time on the skeleton of the owner's mesh, looping over the clip's
	/// duration. Keyframes are applied in time order without interpolation; a bone keeps its bind
	/// pose until a keyframe of the clip sets it. The skin transforms include the owner's world
	/// matrix, since skinned techniques take no separate world matrix.
	/// </summary>
	public class AnimationPlayer : IAnimator
	{
		#region Members

		protected SkeletalMeshComponent	m_Owner;
		protected SkinningData			m_SkinningData;

		protected AnimationClip			m_CurrentClip;
		protected TimeSpan				m_CurrentTime;
		protected int					m_iCurrentKeyframe;

		protected Matrix[]				m_BoneTransforms;
		protected Matrix[]				m_WorldTransforms;
		protected Matrix[]				m_SkinTransforms;

		#endregion

		#region Methods

		public AnimationPlayer()
		{
		}

		/// <summary>
		/// Binds to the owner's current mesh. Called again whenever the mesh changes; without a
		/// mesh the player holds no transforms.
		/// </summary>
		public void Init(SkeletalMeshComponent owner)
		{
			m_Owner = owner;

			SkeletalMesh mesh = owner.GetSkeletalMesh();
			m_SkinningData = mesh != null ? mesh.GetSkinningData() : null;

			if (m_SkinningData != null)
			{
				int iBoneCount = m_SkinningData.BindPose.Count;
				m_BoneTransforms = new Matrix[iBoneCount];
				m_WorldTransforms = new Matrix[iBoneCount];
				m_SkinTransforms = new Matrix[iBoneCount];
			}
			else
			{
				m_BoneTransforms = null;
				m_WorldTransforms = null;
				m_SkinTransforms = null;
			}

			RestartClip();
		}

		/// <summary>
		/// Plays the clip from its start.
		/// </summary>
		public void StartClip(AnimationClip clip)
		{
			m_CurrentClip = clip;
			RestartClip();
		}

		/// <summary>
		/// Stops playing; the skeleton returns to its bind pose.
		/// </summary>
		public void ClearClip()
		{
			m_CurrentClip = null;
			RestartClip();
		}

		/// <summary>
		/// Advances the clip by the elapsed time, then rebuilds the world and skin transforms.
		/// </summary>
		public void UpdateAnimation(TimeSpan time)
		{
			if (m_SkinningData == null)
			{
				return;
			}

			UpdateBoneTransforms(time);
			UpdateWorldTransforms();
			UpdateSkinTransforms();
		}

		/// <summary>
		/// Bone transforms in world space, one per bone of the skeleton.
		/// </summary>
		public Matrix[] GetWorldTransforms()
		{
			return m_WorldTransforms;
		}

		/// <summary>
		/// Inverse bind pose times world transform, one per bone: the Bones of a skinned technique.
		/// </summary>
		public Matrix[] GetSkinTransforms()
		{
			return m_SkinTransforms;
		}

		/// <summary>
		/// Rewinds to the start of the clip with every bone back in its bind pose.
		/// </summary>
		protected void RestartClip()
		{
			m_CurrentTime = TimeSpan.Zero;
			m_iCurrentKeyframe = 0;

			if (m_SkinningData != null)
			{
				m_SkinningData.BindPose.CopyTo(m_BoneTransforms, 0);
			}
		}

		/// <summary>
		/// The time wraps over the clip's duration. Wrapping back restarts from the bind pose, then
		/// every keyframe up to the new time is applied.
		/// </summary>
		protected void UpdateBoneTransforms(TimeSpan time)
		{
			if (m_CurrentClip == null)
			{
				return;
			}

			time += m_CurrentTime;

			long lDurationTicks = m_CurrentClip.Duration.Ticks;
			if (lDurationTicks > 0)
			{
				time = TimeSpan.FromTicks(time.Ticks % lDurationTicks);
			}

			if (time < m_CurrentTime)
			{
				RestartClip();
			}

			m_CurrentTime = time;

			List<Keyframe> keyframes = m_CurrentClip.Keyframes;
			while (m_iCurrentKeyframe < keyframes.Count)
			{
				Keyframe keyframe = keyframes[m_iCurrentKeyframe];

				if (keyframe.Time > m_CurrentTime)
				{
					break;
				}

				m_BoneTransforms[keyframe.Bone] = keyframe.Transform;
				m_iCurrentKeyframe++;
			}
		}

		/// <summary>
		/// Parents come before their children in the hierarchy. A bone without a parent (negative
		/// index) is placed by the owner's world matrix.
		/// </summary>
		protected void UpdateWorldTransforms()
		{
			Matrix rootTransform = m_Owner.WorldMatrix;
			IList<int> hierarchy = m_SkinningData.SkeletonHierarchy;

			for (int i = 0; i < m_WorldTransforms.Length; i++)
			{
				int iParent = hierarchy[i];
				if (iParent < 0)
				{
					m_WorldTransforms[i] = m_BoneTransforms[i] * rootTransform;
				}
				else
				{
					m_WorldTransforms[i] = m_BoneTransforms[i] * m_WorldTransforms[iParent];
				}
			}
		}

		protected void UpdateSkinTransforms()
		{
			IList<Matrix> inverseBindPose = m_SkinningData.InverseBindPose;

			for (int i = 0; i < m_SkinTransforms.Length; i++)
			{
				m_SkinTransforms[i] = inverseBindPose[i] * m_WorldTransforms[i];
			}
		}

		#endregion
	}
}
