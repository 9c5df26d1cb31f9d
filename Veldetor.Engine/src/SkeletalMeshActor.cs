/*
 * An actor with one skeletal mesh component, driven by an AnimationPlayer that plays a clip chosen
 * by name. Setting AnimationName while the actor is in a world starts the clip at once. Otherwise
 * the name is only stored, and AddedToWorld applies it later. Scene properties can also give the
 * mesh a lightmap path relative to the world's folder.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class SkeletalMeshActor : Actor
	{
		protected string m_AnimationName;
		public string AnimationName
		{
			get { return m_AnimationName; }
			set
			{
				// The comparison ignores case, so setting "Run" after "run" does not restart the
				// clip.
				if (string.Compare(value, m_AnimationName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					m_AnimationName = value;
					SetAnimation(m_AnimationName);
				}
			}
		}

		protected SkeletalMeshComponent m_SkeletalMeshComponent;
		public SkeletalMeshComponent SkeletalMeshComponent
		{
			get
			{
				return m_SkeletalMeshComponent;
			}
		}
		
		public SkeletalMeshActor()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				m_SkeletalMeshComponent = null;
			}
			base.Dispose(disposing);
		}

		public override void AddedToWorld(World world)
		{
			base.AddedToWorld(world);

			SetAnimation(AnimationName);
		}

		protected void SetAnimation(string animation)
		{
			// Outside a world nothing happens; AddedToWorld applies the stored name later.
			if (World != null)
			{
				// The Animator casts rely on CreateComponents having installed an AnimationPlayer.
				// If no clip is found, the current clip is cleared.
				AnimationClip clip = m_SkeletalMeshComponent.FindAnimation(animation);
				if (clip != null)
				{
					((AnimationPlayer)m_SkeletalMeshComponent.Animator).StartClip(clip);
				}
				else
				{
					((AnimationPlayer)m_SkeletalMeshComponent.Animator).ClearClip();
				}
			}
		}

		override protected void CreateComponents()
		{
			m_SkeletalMeshComponent = new SkeletalMeshComponent();
			m_SkeletalMeshComponent.SetAnimator(new AnimationPlayer());
			AddComponent(m_SkeletalMeshComponent);
		}

		public override void ParseProperties(Dictionary<string, string> PropertyBuffer, World LoadingWorld)
		{
			base.ParseProperties(PropertyBuffer, LoadingWorld);

			if (PropertyBuffer.ContainsKey("Lightmap"))
			{
				// For example, WorldPath "maps/a" with Lightmap "lm0" gives the Name "maps/a/lm0".
				string lightmapName = LoadingWorld.WorldPath + "/" + PropertyBuffer["Lightmap"];
				m_SkeletalMeshComponent.Lightmap = new Name(lightmapName);
			}
		}
	}
}
