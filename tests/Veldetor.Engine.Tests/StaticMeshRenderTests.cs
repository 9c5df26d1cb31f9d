using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 9: static meshes drawn with lightmaps, material overrides and the alpha pass.</summary>
    [Collection("Engine")]
    public class StaticMeshRenderTests
    {
        private readonly EngineFixture m_Fixture;

        public StaticMeshRenderTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>A scene's Lightmap is relative to the world's folder; clearing it draws without.</summary>
        [Fact]
        public void LightmapMultipliesAndClears()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                TestScene.Texture(m_Fixture, "l9_scene/lm", new Color(255, 128, 0));
                string box = TestContent.StaticMesh("l9_box", 1f, TestScene.Lambert("l9_white", Vector3.One));
                world.RequestLoad(TestContent.Scene("l9_scene",
                    new TestContent.SceneActor("StaticMeshActor", "Name", "Box", "Location", "{X:0 Y:0 Z:-10}", "Properties", "StaticMeshComponent.StaticMeshName=" + box, "Lightmap", "lm"),
                    new TestContent.SceneActor("DirectionalLightActor", "Name", "Sun")), null, null);
                TestScene.Near(new Color(191, 96, 0), TestScene.At(TestScene.Frame(m_Fixture, 3), new Vector3(0, 0, -9)));
                ((StaticMeshActor)world.FindActorByExportName("Box")).StaticMeshComponent.Lightmap = new Name();
                TestScene.Near(new Color(191, 191, 191), TestScene.At(TestScene.Frame(m_Fixture), new Vector3(0, 0, -9)));
            });
        }

        /// <summary>
        /// Two parts: red at x = -2, engine default (saturated by its specular) at x = +2. An override replaces only its
        /// part, whether set before or after the proxy exists; an index past the parts is ignored;
        /// a new mesh drops the overrides. (Each case has its own meshes: a mesh released to zero
        /// is disposed, and ContentManager would hand that disposed object back.)
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MaterialOverridePerPart(bool bBeforeAdd)
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                string red = TestScene.Lambert("l9_red", Vector3.UnitX);
                string mesh = TestContent.StaticMeshParts("l9_parts" + bBeforeAdd, (new Vector3(-2, 0, 0), 1f, red), (new Vector3(2, 0, 0), 1f, null));
                StaticMeshActor actor = new StaticMeshActor();
                actor.StaticMeshComponent.StaticMeshName = new Name(mesh);
                actor.SetLocation(new Vector3(0, 0, -10));
                Material green = m_Fixture.Engine.GetMaterial(new Name(TestScene.Lambert("l9_green", Vector3.UnitY)));
                if (bBeforeAdd) actor.StaticMeshComponent.SetMaterialOverride(1, green);
                world.AddActor(actor);
                TestScene.Frame(m_Fixture, 1);
                if (!bBeforeAdd) actor.StaticMeshComponent.SetMaterialOverride(1, green);
                actor.StaticMeshComponent.SetMaterialOverride(5, green);
                Color[] pixels = TestScene.Frame(m_Fixture);
                TestScene.Near(new Color(191, 0, 0), TestScene.At(pixels, new Vector3(-2, 0, -9)));
                TestScene.Near(new Color(0, 191, 0), TestScene.At(pixels, new Vector3(2, 0, -9)));
                actor.StaticMeshComponent.StaticMeshName = new Name(TestContent.StaticMeshParts("l9_newparts" + bBeforeAdd, (new Vector3(-2, 0, 0), 1f, red), (new Vector3(2, 0, 0), 1f, null)));
                Assert.Equal(Color.White, TestScene.At(TestScene.Frame(m_Fixture), new Vector3(2, 0, -9)));
            });
        }

        /// <summary>
        /// A half-transparent blue box in front, added first, over an opaque red box: blended only
        /// if the alpha pass comes after all solid proxies (its material or an override blends).
        /// XNA's AlphaBlend takes premultiplied colour: blue + half the red behind.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AlphaBlendProxiesDrawAfterSolidOnes(bool bByOverride)
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                string glass = TestScene.Lambert("l9_glass", Vector3.UnitZ, true, TestScene.Texture(m_Fixture, "l9_half", new Color(255, 255, 255, 128)));
                StaticMeshActor front = TestFrame.Mesh(world, TestContent.StaticMesh(bByOverride ? "l9_box" : "l9_glassbox", 1f, bByOverride ? TestScene.Lambert("l9_white", Vector3.One) : glass), new Vector3(0, 0, -6));
                if (bByOverride) front.StaticMeshComponent.SetMaterialOverride(0, m_Fixture.Engine.GetMaterial(new Name(glass)));
                TestFrame.Mesh(world, TestContent.StaticMesh("l9_bigred", 2f, TestScene.Lambert("l9_red", Vector3.UnitX)), new Vector3(0, 0, -12));
                TestScene.Near(new Color(96, 0, 255), TestScene.At(TestScene.Frame(m_Fixture), new Vector3(0, 0, -5)));
            });
        }

        /// <summary>A destroyed actor leaves the world, is no longer drawn and gives back its mesh, material and lightmap.</summary>
        [Fact]
        public void DestroyedActorLeavesTheWorldAndReleasesMeshMaterialAndLightmap()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                Engine engine = m_Fixture.Engine;
                Name meshName = new Name(TestContent.StaticMesh("l9_rc", 1f, TestScene.Lambert("l9_rc_mat", Vector3.One)));
                Name lightmapName = new Name(TestScene.Texture(m_Fixture, "l9_rc_lm", Color.White));
                StaticMeshActor actor = TestFrame.Mesh(world, meshName.ToString(), new Vector3(0, 0, -10));
                actor.StaticMeshComponent.Lightmap = lightmapName;
                Assert.NotEqual(Color.Black, TestScene.At(TestScene.Frame(m_Fixture), new Vector3(0, 0, -9)));
                StaticMesh mesh = engine.GetStaticMesh(meshName);
                TextureResource lightmap = engine.GetTexture(lightmapName);
                Material material = mesh.ModelParts[0].Material;
                Assert.Equal(3, mesh.RefCount);
                Assert.Equal(3, lightmap.RefCount);
                actor.Destroy();
                Assert.Equal(Color.Black, TestScene.At(TestScene.Frame(m_Fixture), new Vector3(0, 0, -9)));
                Assert.DoesNotContain(actor, world.Actors);
                Assert.Null(actor.World);
                Assert.Equal(1, mesh.RefCount);
                Assert.Equal(1, lightmap.RefCount);
                engine.ReleaseStaticMesh(mesh);
                engine.ReleaseTexture(lightmap);
                Assert.Empty(mesh.ModelParts);
                Assert.Equal(0, material.RefCount);
                Assert.Equal(0, lightmap.RefCount);
            });
        }
    }
}
