/*
 * Wraps a loaded skinned Model as an engine resource: construction swaps each mesh part's string
 * tag for a Material fetched from the engine and merges the meshes' bounding spheres, Dispose
 * hands those materials back, and Render draws every part with the given bone matrices. Materials
 * are chosen per part in one flattened order across all meshes, shared by Render,
 * HasAlphaBlendMaterials and HasIluminatedMaterials and counted by GetMeshCount, so an override
 * array is indexed in that order. The model's own Tag is read as SkinningData for skeleton access.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Veldetor.Engine;

namespace Veldetor.Engine
{
    public class SkeletalMesh : Resource
    {
        /// <summary>
        /// Each MeshPart.Tag holds a string name until InitMaterials replaces it with a Material;
        /// Dispose and the render methods read the material back from there.
        /// </summary>
        protected Model m_Model;
        protected BoundingSphere m_BoundingSphere;


        public BoundingSphere BoundingSphere { get { return m_BoundingSphere; } }


        public SkeletalMesh(Model mesh)
        {
            m_Model = mesh;

            // InitMaterials has to run before Render, since Render casts any non-null part tag to
            // Material.
            InitMaterials();
            ComputeBoundingSphere();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release materials if there's any.

                foreach (var mesh in m_Model.Meshes)
                {
                    foreach (var meshPart in mesh.MeshParts)
                    {
                        // Only Material tags are released and then nulled, so a repeated Dispose
                        // releases nothing, and parts whose tag is still a string are skipped.
                        if (meshPart.Tag is Material)
                        {
                            Engine.Instance.ReleaseMaterial((Material)meshPart.Tag);
                            meshPart.Tag = null;
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }

        public SkinningData GetSkinningData()
        {
            if (m_Model != null)
            {
                // The skinning data is expected in the model's Tag; the cast throws if the Tag
                // holds another type.
                return (SkinningData)m_Model.Tag;
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="SkinTransforms"></param>
        /// <param name="OverridenMaterials"></param>
        public void Render(Matrix[] SkinTransforms, Material[] OverridenMaterials)
        {
            // Setup the shader
            GraphicsDevice device = Engine.Instance.Device;

            // Counts parts across all meshes, not per mesh: with two parts in the first mesh and
            // one in the second, the second mesh's part reads OverridenMaterials[2].
            int iMeshPartIdx = 0;
            Material currentMaterial;

            // Render the model.
            foreach (var mesh in m_Model.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    // Precedence is a non-null override at this index, then the part's own
                    // Material tag, then the engine's default material.
                    currentMaterial = ((OverridenMaterials != null && OverridenMaterials[iMeshPartIdx] != null) ? OverridenMaterials[iMeshPartIdx] :
                                        (meshPart.Tag != null) ? (Material)meshPart.Tag : Engine.Instance.DefaultMaterial);

                    device.SetVertexBuffer(meshPart.VertexBuffer);
                    device.Indices = meshPart.IndexBuffer;

                    // Setup common parameters on the shader
                    currentMaterial.SetupParameters(true, null);
                    // Bones are set on the same shader after SetupParameters, so every pass below
                    // draws with this call's skin transforms.
                    currentMaterial.Shader.SetBones(SkinTransforms);

                    EffectPassCollection passes = currentMaterial.Shader.Effect.CurrentTechnique.Passes;

                    foreach (var pass in passes)
                    {
                        currentMaterial.BeginPass(pass);
                        // The part's VertexOffset is added to each index, and StartIndex with
                        // PrimitiveCount selects this part's triangles within the buffers set
                        // above.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshPart.VertexOffset, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                        currentMaterial.EndPass();
                    }

                    iMeshPartIdx++;
                }
            }
        }

        /// <summary>
        /// <para>Debug skeleton rendering using debug drawer. Cannot be used to render the mesh.</para>
        /// </summary>
        public void RenderSkeleton(Matrix[] WorldTransforms, DebugDrawer debugDrawer)
        {
            if (m_Model != null)
            {
                // WorldTransforms is indexed by bone in the same order as SkeletonHierarchy, which
                // stores each bone's parent index.
                SkinningData skinningData = (SkinningData)m_Model.Tag;

                for (int i = 0; i < skinningData.SkeletonHierarchy.Count; i++)
                {
                    Matrix joint = WorldTransforms[i];

                    int parent = skinningData.SkeletonHierarchy[i];
                    // A root bone has a negative parent, so it gets only its axes and no line.
                    if (parent >= 0)
                    {
                        debugDrawer.DrawDebugLine(joint.Translation, WorldTransforms[parent].Translation, Color.White);
                    }

                    debugDrawer.DrawDebugCoordSys(joint, 4.0f);
                }
            }
        }

        /// <summary>
        /// Returns true if the skeleton is partly/fully alpha blended.
        /// </summary>
        public bool HasAlphaBlendMaterials(Material[] OverridenMaterials)
        {
            int iMeshPartIdx = 0;
            Material currentMaterial;

            foreach (var mesh in m_Model.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    // Same selection as Render, so the answer matches what would be drawn with
                    // these overrides; the first alpha-blended part ends the scan.
                    currentMaterial = ((OverridenMaterials != null && OverridenMaterials[iMeshPartIdx] != null) ? OverridenMaterials[iMeshPartIdx] :
                                        (meshPart.Tag != null) ? (Material)meshPart.Tag : Engine.Instance.DefaultMaterial);

                    if (currentMaterial.AlphaBlend)
                        return true;

                    iMeshPartIdx++;
                }
            }

            return false;
        }

        public bool HasIluminatedMaterials(Material[] OverridenMaterials)
        {
            int iMeshPartIdx = 0;
            Material currentMaterial;

            foreach (var mesh in m_Model.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    // Same override, tag, default precedence as Render; returns on the first
                    // illuminated part.
                    currentMaterial = ((OverridenMaterials != null && OverridenMaterials[iMeshPartIdx] != null) ? OverridenMaterials[iMeshPartIdx] :
                                        (meshPart.Tag != null) ? (Material)meshPart.Tag : Engine.Instance.DefaultMaterial);

                    if (currentMaterial.Iluminated)
                        return true;

                    iMeshPartIdx++;
                }
            }

            return false;
        }


       

        private void ComputeBoundingSphere()
        {
            // Starting at radius zero lets the first mesh's sphere be adopted as is instead of
            // merged with a point at the origin. Example: radius-1 spheres at x=0 and x=4 merge
            // into radius 3 centred at x=2. With no meshes the result stays zero.
            m_BoundingSphere = new BoundingSphere(Vector3.Zero, 0.0f);

            if (m_Model != null)
            {
                foreach (var mesh in m_Model.Meshes)
                {
                    if (m_BoundingSphere.Radius <= 0.0f)
                        m_BoundingSphere = mesh.BoundingSphere;
                    else
                        m_BoundingSphere = BoundingSphere.CreateMerged(m_BoundingSphere, mesh.BoundingSphere);
                }
            }
        }

        private void InitMaterials()
        {
            if (m_Model != null)
            {
                // Go through each submesh and initialize its material.
                foreach (var mesh in m_Model.Meshes)
                {
                    foreach (var meshPart in mesh.MeshParts)
                    {
                        if (meshPart.Tag is string)
                        {
                            string materialName = (string)meshPart.Tag;

                            // The Material obtained here is the one Dispose later hands back
                            // through ReleaseMaterial.
                            meshPart.Tag = Engine.Instance.GetMaterial(new Name(materialName));
                        }
                    }
                }
            }
        }

        public int GetMeshCount()
        {
            int iRet = 0;

            if (m_Model != null)
            {
                // Sums parts over all meshes, which is the length of the flattened index used for
                // override arrays in Render.
                foreach (var mesh in m_Model.Meshes)
                    iRet += mesh.MeshParts.Count;
            }

            return iRet;
        }
    }
} // endns Veldetor.Engine
