/*
 * A render proxy stands in for a drawable on the renderer side. It carries an id, a world matrix,
 * a scale, a bounding sphere, visibility and lighting fields, an optional lightmap and per-slot
 * material overrides. Changing Scale or WorldMatrix only sets m_bBoundsDirty; subclasses recompute
 * the sphere in UpdateBoundingSphere. The base class draws nothing and reports zero material
 * slots, so it rejects any non-negative override index with a logged error.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Veldetor.Engine
{
	public class RenderProxy
	{
		public RenderProxy(int id, WorldProxy theWorld)
		{
			m_ProxyId = id;
			m_WorldProxy = theWorld;
			
			m_BoundingSphere = new BoundingSphere();

			Hidden = false;
			m_fScale = 1.0f;
			LightingMask = 1;
			
			OwnerViewId = -1;
		}

		public int Id
		{
			get { return m_ProxyId; }
			set { m_ProxyId = value; }
		}
		protected int m_ProxyId;

		protected WorldProxy m_WorldProxy;

		public float Scale
		{
			get { return m_fScale; }
			set
			{
				m_fScale = value;
				m_bBoundsDirty = true;
			}
		}
		protected float m_fScale;
		
		public Matrix WorldMatrix
		{
			get { return m_WorldMatrix; }
			set
			{
				m_WorldMatrix = value;
				m_bBoundsDirty = true;
			}
		}
		protected Matrix m_WorldMatrix;

		public BoundingSphere BoundingSphere {get {return m_BoundingSphere;}}
		protected BoundingSphere m_BoundingSphere;

		public LooseOctree<RenderProxy> Octree { get; set; }

		public bool Hidden;
		
		public int LightingMask;

		public int OwnerViewId;
		
		public Material[] OverridenMaterials;

		/// <summary>
		/// Removes the proxy from its octree node so culling queries stop returning it after
		/// disposal, and hands back its lightmap.
		/// </summary>
		public virtual void Dispose()
		{
			// Calling SetLightmap with a fresh Name releases any texture that is held. A new
			// texture is fetched only if that Name reports IsValid.
			SetLightmap(new Name());

			m_WorldProxy = null;

			if (Octree != null)
			{
				Octree.Remove(this);
				Octree = null;
			}
		}

		public virtual void Render() {}
		public virtual void RenderInstanced(DynamicVertexBuffer instanceVertexBuffer, int instanceCount) {}

		public virtual bool UpdateBoundingSphere()
		{
			return false;
		}

		public virtual void DestroyBuffer() {}
		
		public TextureResource Lightmap
		{
			get { return m_LightmapTexture; }
		}
		
		public void SetLightmap(Name name)
		{
			// The old texture is released before the new one is fetched, so passing the same name
			// releases the texture and acquires it again. An invalid name just leaves no lightmap.
			if (m_LightmapTexture != null)
			{
				Engine.Instance.ReleaseTexture(m_LightmapTexture);
				m_LightmapTexture = null;
			}

			if (name.IsValid)
			{
				m_LightmapTexture = Engine.Instance.GetTexture(name);
			}
		}

		public virtual bool IsAlphaBlend()
		{
			return false;
		}

		public virtual bool IsIluminated()
		{
			return true;
		}

		public virtual int GetMaterialIdsCount()
		{
			return 0;
		}

		public virtual void SetMaterialOverride(int materialIndex, Material material)
		{
			int numMaterials = GetMaterialIdsCount();
			// The override array is created lazily, sized to the material count at that moment;
			// slots that are never set stay null. Indices that are too large are logged and
			// ignored.
			if (materialIndex < numMaterials)
			{
				if (OverridenMaterials == null)
				{
					OverridenMaterials = new Material[numMaterials];
				}
				
				OverridenMaterials[materialIndex] = material;
			}
			else
			{
				Console.WriteLine("ERROR: SetMaterialOverride() Invalid material index: " + materialIndex);
			}
		}
		
		protected bool m_bBoundsDirty;

		private TextureResource m_LightmapTexture;
	}

}
