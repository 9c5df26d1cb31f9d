using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 2: resource cache with reference counts.</summary>
    [Collection("Engine")]
    public class ResourceCacheTests
    {
        private readonly EngineFixture m_Fixture;

        public ResourceCacheTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// A static mesh is shared per name with its "_collision" model; freed at the last
        /// release, and loaded whole again by the next Get.
        /// </summary>
        [Fact]
        public void StaticMeshIsSharedFreedAndReloaded()
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                Name name = new Name(TestContent.StaticMesh("cachebox", 2f));
                StaticMesh mesh = engine.GetStaticMesh(name);
                Assert.Same(mesh, engine.GetStaticMesh(name));
                Assert.Equal(2, mesh.RefCount);
                Assert.Equal(4f, ((CollisionBox)mesh.CollisionModel.CollisionShapes[0]).Width);
                Assert.Equal(new Vector3(0, 4, 0), ((CollisionSphere)mesh.CollisionModel.CollisionShapes[1]).Location);

                engine.ReleaseStaticMesh(mesh);
                Assert.Single(mesh.ModelParts);
                engine.ReleaseStaticMesh(mesh);
                Assert.Empty(mesh.ModelParts);

                StaticMesh again = engine.GetStaticMesh(name);
                Assert.Equal(1, again.RefCount);
                Assert.Equal(12, again.ModelParts[0].TriangleCount);
                Assert.False(again.ModelParts[0].VertexBuffer.IsDisposed);
                Assert.Equal(2, again.CollisionModel.CollisionShapes.Count);
                engine.ReleaseStaticMesh(again);

                // No "_collision" file: the mesh keeps its own (empty) collision model.
                StaticMesh bare = engine.GetStaticMesh(new Name(TestContent.StaticMesh("cachebare", 1f, null, null, false)));
                Assert.Empty(bare.CollisionModel.CollisionShapes);
                engine.ReleaseStaticMesh(bare);
            });
        }

        /// <summary>
        /// Materials are shared per name and their parts' material is taken from the cache;
        /// instances are separate clones; a material freed at its last release is loaded anew; a
        /// missing texture gives null; the engine defaults load.
        /// </summary>
        [Fact]
        public void MaterialsTexturesAndDefaults()
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                string matName = TestScene.Lambert("cachered", new Vector3(1, 0, 0));
                StaticMesh mesh = engine.GetStaticMesh(new Name(TestContent.StaticMesh("cachered_box", 1f, matName)));
                MaterialLambert material = (MaterialLambert)engine.GetMaterial(new Name(matName));
                Assert.Same(material, mesh.ModelParts[0].Material);
                Assert.Equal(2, material.RefCount);

                engine.ReleaseMaterial(material);
                engine.ReleaseStaticMesh(mesh);
                Assert.Equal(0, material.RefCount);
                Material again = engine.GetMaterial(new Name(matName));
                Assert.Equal(1, again.RefCount);
                engine.ReleaseMaterial(again);

                // A skeletal mesh freed and loaded again still resolves its part's material.
                string glass = TestScene.Lambert("cacheglass", Vector3.One, true);
                Name skinned = new Name(TestContent.SkinnedModel("cacheskin", new[] { -1 }, new[] { Matrix.Identity }, 0, 1f, glass));
                engine.ReleaseSkeletalMesh(engine.GetSkeletalMesh(skinned));
                SkeletalMesh skeletal = engine.GetSkeletalMesh(skinned);
                Assert.True(skeletal.HasAlphaBlendMaterials(null));
                engine.ReleaseSkeletalMesh(skeletal);

                Assert.Null(engine.GetTexture(new Name("testdata/nosuchtexture")));
                Color[] white = new Color[engine.WhiteTexture.Width * engine.WhiteTexture.Height];
                engine.WhiteTexture.GetData(white);
                Assert.All(white, c => Assert.Equal(Color.White, c));
                Assert.Equal("Lambert", engine.DefaultMaterial.Shader.Effect.CurrentTechnique.Name);
            });
        }
    }
}
