using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 11: material kinds, material instances (clones) and tickable materials.</summary>
    [Collection("Engine")]
    public class MaterialTests
    {
        private readonly EngineFixture m_Fixture;

        private static readonly Vector3 Face = new Vector3(0, 0, -9);

        public MaterialTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Each kind on a box without its own texture (the default diffuse texture, 0.75 grey):
        /// unlit colour even without lights (full with a white texture named before Init); cube-map
        /// Lambert lit in its diffuse colour (no cube map: no reflection); the checkpoint indicator's
        /// fixed tint on white placeholder maps.
        /// </summary>
        [Theory]
        [InlineData("unlit", false, 191, 0, 0)]
        [InlineData("unlittextured", false, 255, 0, 0)]
        [InlineData("cubemap", true, 0, 191, 0)]
        [InlineData("checkpoint", false, 255, 51, 38)]
        public void MaterialKindsDraw(string kind, bool bLit, int r, int g, int b)
        {
            TestScene.Show(m_Fixture, bLit, world =>
            {
                Material material = kind == "unlit" ? new MaterialUnlit { Color = Vector3.UnitX }
                    : kind == "unlittextured" ? new MaterialUnlit { Color = Vector3.UnitX, Texture = new Name(TestScene.Texture(m_Fixture, "l11_white", Color.White)) }
                    : kind == "cubemap" ? new MaterialLambertCubeMap { DiffuseColor = Vector3.UnitY, SpecularIntensity = 0 }
                    : new CheckpointIndicatorMaterial();
                TestFrame.Mesh(world, TestContent.StaticMesh("l11_" + kind, 1f, TestContent.Object("l11_" + kind + "_mat", material)), new Vector3(0, 0, -10));
                TestScene.Near(new Color(r, g, b), TestScene.At(TestScene.Frame(m_Fixture), Face));
            });
        }

        /// <summary>
        /// An instance copies its parent's colour, texture (one more texture reference) and alpha
        /// blending and then changes on its own; releasing it hands the texture reference back.
        /// </summary>
        [Fact]
        public void MaterialInstanceIsAnIndependentCopy()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                Engine engine = m_Fixture.Engine;
                string texture = TestScene.Texture(m_Fixture, "l11_white", Color.White);
                string parentName = TestScene.Lambert("l11_parent", Vector3.UnitX, true, texture);
                string mesh = TestContent.StaticMesh("l11_clonebox", 1f, parentName);
                TestFrame.Mesh(world, mesh, new Vector3(-2, 0, -10));
                StaticMeshActor other = TestFrame.Mesh(world, mesh, new Vector3(2, 0, -10));
                TestScene.Frame(m_Fixture, 1);
                TextureResource textureResource = engine.GetTexture(new Name(texture));
                int iTextureRefs = textureResource.RefCount;

                MaterialLambert instance = (MaterialLambert)engine.GetMaterialInstance(engine.GetMaterial(new Name(parentName)));
                Assert.Equal(iTextureRefs + 1, textureResource.RefCount);
                Assert.True(instance.AlphaBlend);
                instance.DiffuseColor = Vector3.UnitY;
                other.StaticMeshComponent.SetMaterialOverride(0, instance);
                Color[] pixels = TestScene.Frame(m_Fixture);
                TestScene.Near(new Color(255, 0, 0), TestScene.At(pixels, new Vector3(-2, 0, -9)));
                TestScene.Near(new Color(0, 255, 0), TestScene.At(pixels, new Vector3(2, 0, -9)));

                other.StaticMeshComponent.SetMaterialOverride(0, null);
                engine.ReleaseMaterialInstance(instance);
                Assert.Equal(iTextureRefs, textureResource.RefCount);
                engine.ReleaseTexture(textureResource);
            });
        }

        /// <summary>
        /// The engine ticks a tickable material every frame, and an instance of it on its own
        /// clock; the time reaches the effect when the material sets up its draw.
        /// </summary>
        [Fact]
        public void TickableMaterialsAdvanceEveryFrame()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                Engine engine = m_Fixture.Engine;
                string tick = TestContent.Object("l11_tick", new CheckpointIndicatorMaterial());
                string mesh = TestContent.StaticMesh("l11_tickbox", 1f, tick);
                TestFrame.Mesh(world, mesh, new Vector3(-2, 0, -10));
                TestScene.Frame(m_Fixture, 3);
                Material material = engine.GetMaterial(new Name(tick));
                Material instance = engine.GetMaterialInstance(material);
                TestFrame.Mesh(world, mesh, new Vector3(2, 0, -10)).StaticMeshComponent.SetMaterialOverride(0, instance);
                TestScene.Frame(m_Fixture, 2);
                // Every checkpoint material draws with the one shared effect, so each is read back
                // right after it set its parameters.
                material.SetupParameters(false, null);
                Assert.Equal(5 * TestFrame.Dt, material.Shader.Effect.Parameters["Time"].GetValueSingle(), 4);
                instance.SetupParameters(false, null);
                Assert.Equal(2 * TestFrame.Dt, instance.Shader.Effect.Parameters["Time"].GetValueSingle(), 4);
                engine.ReleaseMaterial(material);
            });
        }
    
        /// <summary>
        /// A skinned box in the skate material, no textures named: the top layer (the default
        /// diffuse texture, red channel 0.75, opaque) colours it three quarters TopColor2.
        /// </summary>
        [Fact]
        public void SkateMaterialDrawsItsTopLayer()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                string skate = TestContent.Object("l11_skate", new SkateMaterial { TopColor1 = Vector3.UnitX, TopColor2 = Vector3.UnitY, SpecularIntensity = 0 });
                SkeletalMeshTests.Actor(world, skate, null);
                TestScene.Near(new Color(63, 192, 0), TestScene.At(TestScene.Frame(m_Fixture), Face));
            });
        }
    }
}
