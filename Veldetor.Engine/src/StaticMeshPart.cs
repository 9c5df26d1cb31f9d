/*
 * Plain data for one piece of a static mesh: a back-reference to the owning mesh plus a name,
 * counts, a material and GPU buffers, all assigned from outside.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	public class StaticMeshPart
	{
		public StaticMeshPart(StaticMesh owner)
		{
			m_Owner = owner;
		}
		
		protected StaticMesh m_Owner;
		
		public Name Name { get; set; }
		public int TriangleCount { get; set; }
		public int VertexCount { get; set; }
		public Material Material { get; set; }
		public VertexBuffer VertexBuffer { get; set; }
		public IndexBuffer Indices { get; set; }
		
		protected VertexBuffer m_VertexBuffer;
		protected IndexBuffer m_IndexBuffer;
	}
}
