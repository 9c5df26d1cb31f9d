/*
 * Loads a mesh from a content stream into bounds, drawable parts and collision data, then draws it
 * part by part. Each part picks its material in the order per-part override, own material, engine
 * default; Render and both material queries use this choice, indexing the override array by part
 * position. Instanced drawing reads per-instance matrices from a second vertex stream under a
 * temporary technique. Dispose releases part materials to the engine and frees part buffers, and
 * ReadData calls it first so a reload starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	public class StaticMesh : Resource
	{
		#region Members

		protected BoundingSphere			m_BoundingSphere;
		protected BoundingBox				m_BoundingBox;

		protected List<StaticMeshPart>		m_ModelParts;
		protected CollisionModel			m_CollisionModel;

		#endregion

		#region Accessors Methods

		/// <summary>
		/// Bounding Sphere of the static mesh.
		/// </summary>
		public BoundingSphere BoundingSphere
		{
			get { return m_BoundingSphere; }
		}

		public List<StaticMeshPart> ModelParts
		{
			get { return m_ModelParts; }
		}

		public CollisionModel CollisionModel
		{
			get { return m_CollisionModel; }
		}

		#endregion

		#region Methods

		public StaticMesh()
		{
			m_ModelParts = new List<StaticMeshPart>();
			m_CollisionModel = new CollisionModel();
		}

		/// <summary>
		/// Loads static mesh data from the content reader.
		/// </summary>
		/// <param name="input"></param>
		public void ReadData( ContentReader input )
		{
			// A leading 32-bit value is read and discarded to keep the stream position on the
			// fields below.
			input.ReadInt32();

			// Disposing first lets ReadData reload an existing mesh without leaving parts,
			// buffers, materials or collision data from the earlier load.
			Dispose( true );

			// mesh bounds.
			input.ReadVector3();

			// The vector before this is read and discarded; center and radius here form the sphere
			// returned by BoundingSphere.
			Vector3 boundingSphereCenter = input.ReadVector3();
			float boundingSphereRadius = input.ReadObject<float>( );
			m_BoundingSphere = new BoundingSphere( boundingSphereCenter, boundingSphereRadius );

			Vector3 boundingBoxMin = input.ReadVector3();
			Vector3 boundingBoxMax = input.ReadVector3();
			m_BoundingBox = new BoundingBox( boundingBoxMin, boundingBoxMax );


			// model parts.
			int modelPartsCount = input.ReadInt32( );
			// Each part's fields must be read in this exact order: name, triangle count, vertex
			// count, material name, vertex buffer, index buffer.
			for( int i = 0; i < modelPartsCount; i++ )
			{
				StaticMeshPart part = new StaticMeshPart( this );

				part.Name = new Name( input.ReadString( ) );
				part.TriangleCount = input.ReadInt32( );
				part.VertexCount = input.ReadInt32( );

				Name materialName = new Name( input.ReadString( ) );
				// An invalid material name leaves Material null, so drawing falls back to the
				// engine default; a valid one is fetched through the engine and Dispose releases
				// it again.
				if( materialName.IsValid )
				{
					part.Material = Engine.Instance.GetMaterial( materialName );
				}

				part.VertexBuffer = input.ReadObject<VertexBuffer>( );
				part.Indices = input.ReadObject<IndexBuffer>( );

				m_ModelParts.Add( part );
			}

			// collision data.
			m_CollisionModel.ReadData( input );
		}

		public void	SetCollisionModel( CollisionModel collisionModel )
		{
			m_CollisionModel = collisionModel;
		}

		public void Render( Matrix WorldMatrix, TextureResource Lightmap, Material[] OverridenMaterials )
		{
			GraphicsDevice Device = Engine.Instance.Device;

			Engine.Instance.WorldMatrix = WorldMatrix;

			int mdIndex = 0;

			foreach( StaticMeshPart part in m_ModelParts )
			{
				Material	mat;

				// The override array is indexed by part position, so a non-null array needs a slot
				// for each part; a null slot falls back to the part's own material.
				if( OverridenMaterials != null && OverridenMaterials[ mdIndex ] != null )
				{
					mat = OverridenMaterials[ mdIndex ];
				}
				else if( part.Material != null )
				{
					mat = part.Material;
				}
				else
				{
					mat = Engine.Instance.DefaultMaterial;
				}

				Device.SetVertexBuffer( part.VertexBuffer );
				Device.Indices = part.Indices;

				mat.SetupParameters( false, Lightmap );

				EffectPassCollection Passes = mat.Shader.Effect.CurrentTechnique.Passes;
				foreach( EffectPass pass in Passes )
				{
					mat.BeginPass( pass );

					// Each part draws VertexCount vertices from index 0 and TriangleCount
					// triangles as a triangle list, once per pass of the current technique.
					Device.DrawIndexedPrimitives( PrimitiveType.TriangleList, 0, 0, part.VertexCount, 0, part.TriangleCount );

					mat.EndPass();
				}

				mdIndex++;
			}
		}

		/// <summary>
		/// Draws every part instanceCount times; each instance's world matrix is one vertex of
		/// instanceVertexBuffer (BlendWeight 0-3 rows), read by the "LambertInstanced" technique
		/// every static-mesh effect has, under an identity world. The material's technique is put
		/// back after. Overrides and lightmaps are not used.
		/// </summary>
		public void RenderInstanced( DynamicVertexBuffer instanceVertexBuffer, int instanceCount )
		{
			GraphicsDevice Device = Engine.Instance.Device;
			Engine.Instance.WorldMatrix = Matrix.Identity;

			foreach( StaticMeshPart part in m_ModelParts )
			{
				Material	mat;

				if( part.Material != null )
				{
					mat = part.Material;
				}
				else
				{
					mat = Engine.Instance.DefaultMaterial;
				}

				// Slot 0 steps per vertex, slot 1 once per instance.
				Device.SetVertexBuffers( new VertexBufferBinding( part.VertexBuffer ), new VertexBufferBinding( instanceVertexBuffer, 0, 1 ) );
				Device.Indices = part.Indices;

				mat.SetupParameters( false, null );
				// The current technique is saved before switching and restored after the passes,
				// so later non-instanced draws with this material use it again.
				EffectTechnique technique = mat.Shader.Effect.CurrentTechnique;
				mat.Shader.Technique = "LambertInstanced";

				EffectPassCollection Passes = mat.Shader.Effect.CurrentTechnique.Passes;
				foreach( EffectPass pass in Passes )
				{
					mat.BeginPass( pass );

					// Example: 3 parts and 50 instances give 3 instanced draws of 50 copies each,
					// per pass.
					Device.DrawInstancedPrimitives( PrimitiveType.TriangleList, 0, 0, part.TriangleCount, instanceCount );

					mat.EndPass();
				}
				mat.Shader.Effect.CurrentTechnique = technique;
			}
		}

		/// <summary>
		/// Returns true at the first part whose chosen material blends alpha; false for a mesh with
		/// no parts.
		/// </summary>
		public bool HasAlphaBlendMaterials( Material[] OverridenMaterials )
		{
			int mdIndex = 0;

			foreach( StaticMeshPart part in m_ModelParts )
			{
				Material	mat;

				if( OverridenMaterials != null && OverridenMaterials[ mdIndex ] != null )
				{
					mat = OverridenMaterials[ mdIndex ];
				}
				else if( part.Material != null )
				{
					mat = part.Material;
				}
				else
				{
					mat = Engine.Instance.DefaultMaterial;
				}

				if( mat.AlphaBlend )
				{
					return true;
				}

				mdIndex++;
			}

			return false;
		}

		/// <summary>
		/// Same search as HasAlphaBlendMaterials, but on the Iluminated flag.
		/// </summary>
		public bool HasIluminatedMaterials( Material[] OverridenMaterials )
		{
			int mdIndex = 0;

			foreach( StaticMeshPart part in m_ModelParts )
			{
				Material	mat;

				if( OverridenMaterials != null && OverridenMaterials[ mdIndex ] != null )
				{
					mat = OverridenMaterials[ mdIndex ];
				}
				else if( part.Material != null )
				{
					mat = part.Material;
				}
				else
				{
					mat = Engine.Instance.DefaultMaterial;
				}

				if( mat.Iluminated )
				{
					return true;
				}

				mdIndex++;
			}

			return false;
		}

		public int GetMeshCount()
		{
			if( m_ModelParts == null )
			{
				return 0;
			}

			return m_ModelParts.Count;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The collision model is cleared, not replaced, so one set through
				// SetCollisionModel is emptied too.
				m_CollisionModel.Clear();

				// free all the static mesh parts.
				foreach( StaticMeshPart part in m_ModelParts )
				{
					if( part.Material != null )
					{
						Engine.Instance.ReleaseMaterial( part.Material );
						part.Material = null;
					}

					part.VertexBuffer.Dispose();
					part.Indices.Dispose();
				}

				// Parts are removed after their buffers are freed, so ReadData can refill the same
				// list.
				m_ModelParts.Clear();
			}

			base.Dispose(disposing);
		}
		
		#endregion
	}
}
