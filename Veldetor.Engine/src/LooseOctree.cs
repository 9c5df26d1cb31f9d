/*
 * A loose octree, built to its full depth when it is constructed. Each node is a cube centred on
 * its octant but enlarged by the looseness factor, so objects that straddle a split plane can
 * still sink to a deeper node. Add stores an object in the deepest reachable node whose loose box
 * fully contains the object's bounding cube. It returns that node so the caller can later call
 * Remove on it, since Remove only affects the node it is called on. Frustum queries collect
 * objects from every intersecting node and recurse into children even when the parent does not
 * intersect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class LooseOctree<T>
	{
		public LooseOctree(float fWorldSize, float fLooseness, int iDepth)
			:this(fWorldSize, fLooseness, iDepth, 0, Vector3.Zero)
		{
			
		}

		public LooseOctree<T> Add(T o, Vector3 center, float radius)
		{
			// The object is treated as a cube with half-size radius. If the cube is not wholly
			// inside the root, null is returned and nothing is stored.
			Vector3 min = center - new Vector3(radius);
			Vector3 max = center + new Vector3(radius);

			BoundingBox bounds = new BoundingBox(min, max);

			if (m_Bounds.Contains(bounds) == ContainmentType.Contains)
			{
				return Add(o, bounds, center);
			}

			return null;
		}

		public void Remove(T o)
		{
			m_Objects.Remove(o);
		}

		public BoundingBox Bounds
		{
			get { return m_Bounds; }
		}

		public void QueryObjectsWithinFrustum(ref BoundingFrustum frustum, ref List<T> objects)
		{
			if (frustum.Intersects(m_Bounds))
			{
				// Results are appended to objects, which is never cleared here.
				objects.AddRange(m_Objects);
			}

			if (m_Children != null)
			{
				foreach (LooseOctree<T> child in m_Children)
				{
					child.QueryObjectsWithinFrustum(ref frustum, ref objects);
				}
			}
		}

		public void QueryObjectsWithinFrustumDebug(int debugDepth, ref BoundingFrustum frustum, ref List<T> objects)
		{
			// A debugDepth of -1 means every depth; otherwise only nodes at exactly that depth
			// contribute.
			if (debugDepth == -1 || m_iDepth == debugDepth)
			{
				if (frustum.Intersects(m_Bounds))
				{
					objects.AddRange(m_Objects);
				}
			}

			if (m_Children != null)
			{
				foreach (LooseOctree<T> child in m_Children)
				{
					child.QueryObjectsWithinFrustumDebug(debugDepth, ref frustum, ref objects);
				}
			}
		}

		public void DebugDrawOctree(LooseOctree<T> octree, int debugDepth, DebugDrawer drawer)
		{
			// The box drawn comes from the octree argument rather than this node; the recursion
			// passes each child as both.
			if (m_iDepth == debugDepth || debugDepth == -1)
			{
				drawer.DrawDebugBox(octree.m_Bounds, Color.Blue);
			}

			if (m_Children != null)
			{
				foreach (LooseOctree<T> child in m_Children)
				{
					child.DebugDrawOctree(child, debugDepth, drawer);
				}
			}
		}
		
		private LooseOctree(float fWorldSize, float fLooseness, int iDepth, int iCurDepth, Vector3 center)
		{
			m_fWorldSize = fWorldSize;
			m_fLooseness = fLooseness;
			m_iDepth = iCurDepth;
			m_Center = center;

			// Edge length is looseness × worldSize / 2^depth. With a world of 1000 and a looseness
			// of 2, the root is 2000 wide and depth-1 nodes are 1000 wide. Splitting continues
			// while the current depth is below iDepth, so a depth of 0 gives a single leaf and
			// depth d gives 8^d leaves.
			m_fLength = m_fLooseness * m_fWorldSize / (float)Math.Pow(2, m_iDepth);

			float radius = m_fLength * 0.5f;
			
			Vector3 min = m_Center + new Vector3(-radius);
			Vector3 max = m_Center + new Vector3( radius);

			m_Bounds = new BoundingBox(min, max);

			if (m_iDepth < iDepth)
			{
				Split(iDepth);
			}
		}

		private void Split(int iMaxDepth)
		{
			m_Children = new LooseOctree<T>[8];

			int newDepth = m_iDepth + 1;

			// m_fLength / looseness is the tight edge, and a quarter of it is the offset to each
			// octant centre. A tight edge of 1000 puts the children at ±250 on each axis.
			float width = (m_fLength / m_fLooseness) * 0.25f;

			m_Children[0] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3(-width, width, -width));
			m_Children[1] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3( width, width, -width));
			m_Children[2] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3(-width, width,  width));
			m_Children[3] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3( width, width,  width));
			m_Children[4] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3(-width, -width, -width));
			m_Children[5] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3( width, -width, -width));
			m_Children[6] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3(-width, -width,  width));
			m_Children[7] = new LooseOctree<T>(m_fWorldSize, m_fLooseness, iMaxDepth, newDepth, m_Center + new Vector3( width, -width,  width));
		}

		private LooseOctree<T> Add(T o, BoundingBox bounds, Vector3 center)
		{
			if (m_Children != null)
			{
				// The index adds 1 when X is above the centre, 2 when Z is above, and 4 when Y is
				// below, which matches the order in Split. A centre at offset (+,−,−) gives 1+4+0
				// = 5. Ties go to the lower side on X and Z, and to the upper side on Y.
				int iIndex = (center.X <= m_Center.X ? 0 : 1) + (center.Y >= m_Center.Y ? 0 : 4) + (center.Z <= m_Center.Z ? 0 : 2);

				// Only the one child picked by the centre is tried. If its box cannot hold the
				// bounds, the object stays at this node.
				if (m_Children[iIndex].m_Bounds.Contains(bounds) == ContainmentType.Contains)
				{
					return m_Children[iIndex].Add(o, bounds, center);
				}
			}

			m_Objects.Add(o);

			return this;
		}

		private float m_fLooseness;
		private float m_fWorldSize;
		private int m_iDepth;
		private float m_fLength;
		private Vector3 m_Center = Vector3.Zero;
		private BoundingBox m_Bounds = new BoundingBox();
		private List<T> m_Objects = new List<T>();
		private LooseOctree<T>[] m_Children;
	}

	public class RenderProxyOctree : LooseOctree<RenderProxy>
	{
		public RenderProxyOctree(float fWorldSize, float fLooseness, int iDepth)
			:base(fWorldSize, fLooseness, iDepth)
		{
			
		}
	}
}
