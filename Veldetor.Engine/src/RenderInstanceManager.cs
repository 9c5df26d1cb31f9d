/*
 * Collects render proxies and draws them all in one instanced call. Each proxy's scaled world
 * matrix becomes one 64-byte instance vertex in a dynamic vertex buffer. The first proxy in the
 * list issues the draw for every instance.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	public class RenderInstanceManager
	{
		private static VertexDeclaration InstanceVertexDeclaration;

		static RenderInstanceManager()
		{
			// Four Vector4 elements at 16-byte steps cover one Matrix row by row, as BlendWeight 0
			// to 3.
			VertexElement[] elements = new VertexElement[]
			{
				new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
				new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
				new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
				new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3)
			};

			InstanceVertexDeclaration = new VertexDeclaration(elements);
		}

		protected DynamicVertexBuffer m_InstanceVertexBuffer;

		protected List<RenderProxy> m_RenderProxies;
		protected Matrix[] m_InstanceTransforms;
		
		public RenderInstanceManager()
		{
			m_RenderProxies = new List<RenderProxy>();
		}

		public void AddRenderProxy(RenderProxy proxy)
		{
			m_RenderProxies.Add(proxy);
		}

		public void RenderInstances()
		{
			if (m_RenderProxies.Count > 0)
			{
				// Array.Resize creates the array on the first call and keeps it on later calls.
				// Every slot is overwritten just below.
				Array.Resize<Matrix>(ref m_InstanceTransforms, m_RenderProxies.Count);
				int transformIndex = 0;
				foreach (RenderProxy proxy in m_RenderProxies)
				{
					// Scaled as StaticMeshProxy.Render scales a single draw.
					m_InstanceTransforms[transformIndex++] = Matrix.CreateScale(proxy.Scale) * proxy.WorldMatrix;
				}

				// The buffer only grows. With 10 proxies and then 6, the 10-vertex buffer is
				// reused and 6 vertices are written. With 12 after that, it is disposed and
				// rebuilt with room for 12.
				if (m_InstanceVertexBuffer == null || m_InstanceTransforms.Length > m_InstanceVertexBuffer.VertexCount)
				{
					if (m_InstanceVertexBuffer != null) m_InstanceVertexBuffer.Dispose();
					m_InstanceVertexBuffer = new DynamicVertexBuffer(Engine.Instance.Device, InstanceVertexDeclaration, m_InstanceTransforms.Length, BufferUsage.WriteOnly);
				}

				// Discard lets the driver hand back fresh memory instead of waiting for a draw
				// that still reads the old data.
				m_InstanceVertexBuffer.SetData<Matrix>(m_InstanceTransforms, 0, m_InstanceTransforms.Length, SetDataOptions.Discard);

				m_RenderProxies[0].RenderInstanced(m_InstanceVertexBuffer, m_InstanceTransforms.Length);
			}
		}
	}
}
