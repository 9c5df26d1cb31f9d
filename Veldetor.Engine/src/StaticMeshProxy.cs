/*
 * A render proxy backed by a static mesh resource, which is fetched from the engine by name and
 * released back to it. The alpha-blend and illumination flags are cached from the mesh together
 * with the current material overrides, and are recomputed whenever either of them changes. Drawing
 * and bounds both apply the scale before the world matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	public class StaticMeshProxy: RenderProxy
	{
		public StaticMeshProxy(int id, WorldProxy theWorld, Name resourceName)
			: base(id, theWorld)
		{
			SetStaticMesh(resourceName);
		}

		public override void Dispose()
		{
			if (m_StaticMesh != null)
			{
				Engine.Instance.ReleaseStaticMesh(m_StaticMesh);
				m_StaticMesh = null;
			}

			base.Dispose();
		}

		public void SetStaticMesh(Name name)
		{
			// Overrides are cleared because their slots index the previous mesh's parts, so the
			// new flags reflect only the mesh's own materials. The old mesh is released before the
			// new one is acquired. An invalid name leaves no mesh, with both flags false, and the
			// bounds are marked dirty either way.
			OverridenMaterials = null;
			
			if (m_StaticMesh != null)
			{
				m_bIsAlphaBlend = false;
				m_bIsIluminated = false;
				Engine.Instance.ReleaseStaticMesh(m_StaticMesh);
				m_StaticMesh = null;
			}

			if (name.IsValid)
			{
				m_StaticMesh = Engine.Instance.GetStaticMesh(name);
			}

			if (m_StaticMesh != null)
			{
				m_bIsAlphaBlend = m_StaticMesh.HasAlphaBlendMaterials(OverridenMaterials);
				m_bIsIluminated = m_StaticMesh.HasIluminatedMaterials(OverridenMaterials);
			}

			m_bBoundsDirty = true;
		}

		public override void Render()
		{
			if (m_StaticMesh != null)
			{
				// Uniform scale is applied about the mesh origin before the world rotation and
				// translation.
				Matrix mat = Matrix.CreateScale(m_fScale) * m_WorldMatrix;
				m_StaticMesh.Render(mat, Lightmap, OverridenMaterials);
			}
		}

		public override void RenderInstanced(DynamicVertexBuffer instanceVertexBuffer, int instanceCount)
		{
			if (m_StaticMesh != null)
			{
				m_StaticMesh.RenderInstanced(instanceVertexBuffer, instanceCount);
			}
		}
		
		public override bool UpdateBoundingSphere()
		{
			// Returns true only when the sphere was actually recomputed. A local sphere of radius
			// 2 with a scale of 3 and an unscaled world matrix ends up with radius 6.
			if (m_StaticMesh != null && m_bBoundsDirty)
			{
				Matrix Transform = Matrix.CreateScale(m_fScale) * m_WorldMatrix;

				m_StaticMesh.BoundingSphere.Transform(
					ref Transform,
					out m_BoundingSphere);

				m_bBoundsDirty = false;

				return true;
			}

			return false;
		}

		public override bool IsAlphaBlend()
		{
			return m_bIsAlphaBlend;
		}

		public override bool IsIluminated()
		{
			return m_bIsIluminated;
		}

		public override int GetMaterialIdsCount()
		{
			if (m_StaticMesh == null)
			{
				return 0;
			}
			
			return m_StaticMesh.GetMeshCount();
		}

		public override void SetMaterialOverride(int materialIndex, Material material)
		{
			// The base call may log and skip the assignment, but the flags are recomputed either
			// way from the current overrides.
			base.SetMaterialOverride(materialIndex, material);
	
			if (m_StaticMesh != null)
			{
				m_bIsAlphaBlend = m_StaticMesh.HasAlphaBlendMaterials(OverridenMaterials);
				m_bIsIluminated = m_StaticMesh.HasIluminatedMaterials(OverridenMaterials);
			}
		}
		
		protected bool m_bIsAlphaBlend;
		protected bool m_bIsIluminated;
		protected StaticMesh m_StaticMesh;
	}
}
