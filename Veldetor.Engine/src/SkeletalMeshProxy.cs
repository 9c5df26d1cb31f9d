/*
 * Render proxy that draws a skinned mesh taken by name from the engine, using bone transforms that
 * the world proxy stores under this proxy's Id. It caches whether the mesh, with any material
 * overrides, has alpha-blended or illuminated materials, and recomputes both flags when the mesh
 * or an override changes. The mesh is obtained with GetSkeletalMesh and returned with
 * ReleaseSkeletalMesh on replacement or Dispose.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Veldetor.Engine
{
    public class SkeletalMeshProxy : RenderProxy
    {
        protected bool m_bIsAlphaBlend;
        protected bool m_bIsIluminated;
        protected SkeletalMesh m_SkeletalMesh;

        public SkeletalMeshProxy(int id, WorldProxy theWorld, Name resourceName)
            : base(id, theWorld)
        {
            SetSkeletalMesh(resourceName);
        }

        public override void Dispose()
        {
            if(m_SkeletalMesh != null)
            {
                Engine.Instance.ReleaseSkeletalMesh(m_SkeletalMesh);
                m_SkeletalMesh = null;
            }
            base.Dispose();
        }

        public void SetSkeletalMesh(Name name)
        {
            // Overrides are cleared first, so the flags below are computed from the new mesh's own
            // materials.
            OverridenMaterials = null;
            if(m_SkeletalMesh != null)
            {
                // Flags are reset on release, so an invalid or unknown name leaves the proxy
                // reporting neither alpha blend nor illumination.
                m_bIsAlphaBlend = false;
                m_bIsIluminated = false;
                Engine.Instance.ReleaseSkeletalMesh(m_SkeletalMesh);
                m_SkeletalMesh = null;
            }
            if(name.IsValid)
            {
                m_SkeletalMesh = Engine.Instance.GetSkeletalMesh(name);
            }
            if(m_SkeletalMesh != null)
            {
                m_bIsAlphaBlend = m_SkeletalMesh.HasAlphaBlendMaterials(OverridenMaterials);
                m_bIsIluminated = m_SkeletalMesh.HasIluminatedMaterials(OverridenMaterials);
            }
            // Bounds are marked dirty even when no mesh was loaded; UpdateBoundingSphere clears
            // the flag only once a mesh exists.
            m_bBoundsDirty = true;
        }

        public override void Render()
        {
            if (m_SkeletalMesh != null)
            {
                SkeletalMeshBufferData meshBufferData = m_WorldProxy.GetSkeletalMeshData(Id);
                // Without bone data for this Id the proxy draws nothing this frame.
                if(meshBufferData != null && meshBufferData.BoneTransforms != null)
                {
                    m_SkeletalMesh.Render(meshBufferData.BoneTransforms, OverridenMaterials);
                }
            }
        }

        public override bool UpdateBoundingSphere()
        {
            if(m_SkeletalMesh != null && m_bBoundsDirty)
            {
                // Transforms the mesh's local sphere by the current world matrix; the true result
                // reports that the bounds were recomputed.
                m_SkeletalMesh.BoundingSphere.Transform(ref m_WorldMatrix, out m_BoundingSphere);
                m_bBoundsDirty = false;
                return true;
            }
            return false;
        }

        public override void DestroyBuffer()
        {
            m_WorldProxy.DestroySkeletalMeshData(Id);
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
            if (m_SkeletalMesh == null)
            {
                return 0;
            }
            // One material slot per sub-mesh of the skeletal mesh.
            return m_SkeletalMesh.GetMeshCount();
        }

        public override void SetMaterialOverride(int materialIndex, Material material)
        {
            base.SetMaterialOverride(materialIndex, material);
            // Both flags are recomputed with the updated override set, so they reflect the swapped
            // material.
            m_bIsAlphaBlend = m_SkeletalMesh.HasAlphaBlendMaterials(OverridenMaterials);
            m_bIsIluminated = m_SkeletalMesh.HasIluminatedMaterials(OverridenMaterials);
        }
    }
}
