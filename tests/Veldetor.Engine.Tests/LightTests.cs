/*
 * Each test builds a scene in a world shown by TestScene.Show and runs frames so actor changes
 * reach the render proxies. It then reads the red channel where the box's front face projects. A
 * face under one full light reads 191 (0.75 of 255), and an unlit face reads 0. Results are
 * checked within ±4.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 8: lights, ambient and fog reaching the pixels of a lit mesh.</summary>
    [Collection("Engine")]
    public class LightTests
    {
        private readonly EngineFixture m_Fixture;

        // A white Lambert box (default diffuse texture: 0.75 grey) with its front face at z = -9.
        private static readonly Vector3 Face = new Vector3(0, 0, -9);

        public LightTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static StaticMeshActor Box(World world, Vector3 location)
        {
            return TestFrame.Mesh(world, TestContent.StaticMesh("l8_box", 1f, TestScene.Lambert("l8_white", Vector3.One)), location);
        }

        [Theory]
        [InlineData(0f, 191)]
        [InlineData(120f, 0)]
        public void DirectionalLightFollowsItsRotation(float fDegrees, int iExpected)
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                Box(world, new Vector3(0, 0, -10));
                DirectionalLightActor light = new DirectionalLightActor();
                world.AddActor(light);
                // One frame is drawn before rotating, so the rotation reaches the light as an
                // update to an existing proxy.
                TestScene.Frame(m_Fixture);
                light.SetRotation(Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(fDegrees)));
                // At 0 degrees the light falls straight on the face, giving 191. At 120 degrees it
                // comes from behind the face, giving 0.
                Assert.InRange(TestScene.At(TestScene.Frame(m_Fixture), Face).R, iExpected - 4, iExpected + 4);
            });
        }

        [Theory]
        [InlineData(-10f, 2f, 8f, 143)]   // fades linearly: 1 - 2/8
        [InlineData(-10f, 10f, 8f, 0)]    // out of range
        [InlineData(-10f, 50f, 0f, 191)]  // radius 0: no falloff, any distance
        public void PointLightFadesWithDistance(float fBoxZ, float fDistance, float fRadius, int iExpected)
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                Box(world, new Vector3(0, 0, fBoxZ));
                PointLightActor light = new PointLightActor();
                light.PointLightComponent.Radius = fRadius;
                // The light stands fDistance in front of the face at z = fBoxZ + 1. Worked
                // example: 191 * (1 - 2/8) ≈ 143.
                light.SetLocation(new Vector3(0, 0, fBoxZ + 1 + fDistance));
                world.AddActor(light);
                Assert.InRange(TestScene.At(TestScene.Frame(m_Fixture), new Vector3(0, 0, fBoxZ + 1)).R, iExpected - 4, iExpected + 4);
            });
        }

        [Fact]
        public void FogTintsByDistanceFromTheEye()
        {
            TestScene.Show(m_Fixture, true, world =>
            {
                world.FogColor = Color.Blue;
                // Fog goes from none at distance 10 to full at 30. The first face is 7 away, so it
                // has no fog. The second is 20 away, halfway, giving 191/2 ≈ 96 red and (191 +
                // 255)/2 ≈ 223 blue. The third is over 60 away, so it is pure fog.
                world.FogRange = new Vector2(10, 30);
                Box(world, new Vector3(-3, 0, -8));
                Box(world, new Vector3(0, 0, -21));
                Box(world, new Vector3(20, 0, -61));
                Color[] pixels = TestScene.Frame(m_Fixture);
                TestScene.Near(new Color(191, 191, 191), TestScene.At(pixels, new Vector3(-3, 0, -7)));
                TestScene.Near(new Color(96, 96, 223), TestScene.At(pixels, new Vector3(0, 0, -20)));
                TestScene.Near(Color.Blue, TestScene.At(pixels, new Vector3(20, 0, -60)));
            });
        }

        /// <summary>
        /// Ambient 0.25 grey; a light reaching the box adds full light. A static light is in the
        /// lightmap (here white) already, so a lightmapped box must not get it again.
        /// </summary>
        [Theory]
        [InlineData(false, false, 1, true, 239)]
        [InlineData(true, false, 1, true, 239)]
        [InlineData(true, true, 1, true, 48)]
        [InlineData(false, true, 1, true, 239)]
        [InlineData(false, false, 2, true, 48)]
        [InlineData(false, false, 1, false, 48)]
        public void LightsReachingAProxy(bool bStaticLighting, bool bLightmap, int iLightMask, bool bEnabled, int iExpected)
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                world.AmbientLight = new Color(64, 64, 64);
                StaticMeshActor box = Box(world, new Vector3(0, 0, -10));
                if (bLightmap) box.StaticMeshComponent.Lightmap = new Name(TestScene.Texture(m_Fixture, "l8_lightmap", Color.White));
                DirectionalLightActor light = new DirectionalLightActor();
                world.AddActor(light);
                // The light is first drawn with its defaults; the properties below then reach its
                // proxy as changes.
                TestScene.Frame(m_Fixture, 1);
                light.DirectionalLightComponent.StaticLighting = bStaticLighting;
                light.DirectionalLightComponent.LightingMask = iLightMask;
                light.DirectionalLightComponent.Enabled = bEnabled;
                Assert.InRange(TestScene.At(TestScene.Frame(m_Fixture), Face).R, iExpected - 4, iExpected + 4);
            });
        }
    
        /// <summary>
        /// Scene properties: Color and Multiplier of a point light, a missing Radius meaning no
        /// falloff at any distance, Enabled "False" switching a directional light off.
        /// </summary>
        [Fact]
        public void LightActorsTakeTheirSceneProperties()
        {
            TestScene.Show(m_Fixture, false, world =>
            {
                string box = TestContent.StaticMesh("l8_box", 1f, TestScene.Lambert("l8_white", Vector3.One));
                world.RequestLoad(TestContent.Scene("l8_scene",
                    new TestContent.SceneActor("StaticMeshActor", "Name", "Box", "Location", "{X:0 Y:0 Z:-10}", "Properties", "StaticMeshComponent.StaticMeshName=" + box),
                    new TestContent.SceneActor("PointLightActor", "Name", "Red", "Location", "{X:0 Y:0 Z:20}", "Color", "(255 255 0 0)", "Multiplier", "0.5"),
                    new TestContent.SceneActor("DirectionalLightActor", "Name", "Off", "Enabled", "False")), null, null);
                // The red point light is 29 from the face and has no radius, so there is no
                // falloff. A multiplier of 0.5 gives 191 * 0.5 ≈ 96 red. The disabled directional
                // light adds nothing.
                TestScene.Near(new Color(96, 0, 0), TestScene.At(TestScene.Frame(m_Fixture, 3), Face));
            });
        }
    }
}
