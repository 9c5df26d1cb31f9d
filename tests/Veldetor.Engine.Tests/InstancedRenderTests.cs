/*
 * Tests RenderInstanceManager by drawing straight into an off-screen target, outside the engine's
 * frame, with a fixed camera and white ambient light. Pixels are sampled at world points through
 * TestScene.At. Proxies are built by hand on a fresh world's proxy and disposed at the end, so
 * nothing is left behind for later tests.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 10: proxies drawn in one instanced call (technique LambertInstanced).</summary>
    [Collection("Engine")]
    public class InstancedRenderTests
    {
        private readonly EngineFixture m_Fixture;

        public InstancedRenderTests(EngineFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>Draws into a target with the default camera under white ambient light.</summary>
        private Color[] Draw(System.Action render)
        {
            GraphicsDevice device = m_Fixture.Game.GraphicsDevice;
            using (RenderTarget2D target = new RenderTarget2D(device, TestGame.Width, TestGame.Height, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                // Depth and opaque blending are set on every draw, so device state left by earlier
                // drawing cannot change the pixels.
                device.DepthStencilState = DepthStencilState.Default;
                device.BlendState = BlendState.Opaque;
                m_Fixture.Engine.ViewMatrix = Matrix.CreateLookAt(Vector3.Zero, -Vector3.UnitZ, Vector3.Up);
                m_Fixture.Engine.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)TestGame.Width / TestGame.Height, 1, 10000);
                // Resetting the cache clears lights from earlier draws. Fog range zero and white
                // ambient leave only the texture's colour.
                GlobalLightCache.Reset();
                GlobalLightCache.AmbientLight = Color.White;
                GlobalLightCache.FogRange = Vector2.Zero;
                render();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[TestGame.Width * TestGame.Height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// One proxy, then three (the instance buffer grows): each instance at its own world
        /// matrix, the third scaled by 1.5; a plain draw afterwards is placed by the proxy's matrix
        /// alone. Parts in the unlit and checkpoint effects draw instanced too, and plain after.
        /// </summary>
        [Fact]
        public void InstancesDrawAtTheirWorldMatrices()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                WorldProxy worldProxy = m_Fixture.Engine.GetWorldProxy(world.Id);
                Name mesh = new Name(TestContent.StaticMesh("l10_box", 1f, TestScene.Lambert("l10_green", Vector3.UnitY)));
                List<StaticMeshProxy> proxies = new[] { -3f, 0f, 3f }.Select(x => new StaticMeshProxy(m_Fixture.Engine.GetRenderProxyId(), worldProxy, mesh) { WorldMatrix = Matrix.CreateTranslation(x, 0, -10) }).ToList();
                Vector3[] faces = { new Vector3(-3, 0, -9), new Vector3(0, 0, -9), new Vector3(3, 0, -9) };
                // Green 191 is 0.75 of 255, the default diffuse grey applied to the green material
                // under full ambient light.
                Color green = new Color(0, 191, 0);
                // The box's front face is at z -9 when it is placed at -10, so its half size is 1.
                // At scale 1.5 it reaches y 1.5 and covers (3, 1.3), which an unscaled box does
                // not.
                proxies[2].Scale = 1.5f;

                RenderInstanceManager instances = new RenderInstanceManager();
                instances.AddRenderProxy(proxies[1]);
                // With only the middle proxy added, the left face position must stay black.
                Color[] pixels = Draw(instances.RenderInstances);
                TestScene.Near(green, TestScene.At(pixels, faces[1]));
                Assert.Equal(Color.Black, TestScene.At(pixels, faces[0]));

                instances.AddRenderProxy(proxies[0]);
                instances.AddRenderProxy(proxies[2]);
                pixels = Draw(instances.RenderInstances);
                foreach (Vector3 face in faces) TestScene.Near(green, TestScene.At(pixels, face));
                // The gap between the left and middle boxes stays black, so each instance gets its
                // own matrix rather than a shared one.
                Assert.Equal(Color.Black, TestScene.At(pixels, new Vector3(-1.5f, 0, -9)));
                TestScene.Near(green, TestScene.At(pixels, new Vector3(3, 1.3f, -9)));

                // A plain Render draws only this proxy, at its own matrix and scale.
                pixels = Draw(proxies[2].Render);
                TestScene.Near(green, TestScene.At(pixels, faces[2]));
                Assert.Equal(Color.Black, TestScene.At(pixels, faces[1]));
                proxies.ForEach(p => p.Dispose());

                string unlit = TestContent.Object("l10_unlit", new MaterialUnlit { Color = Vector3.UnitX });
                string checkpoint = TestContent.Object("l10_checkpoint", new CheckpointIndicatorMaterial());
                StaticMeshProxy mixed = new StaticMeshProxy(m_Fixture.Engine.GetRenderProxyId(), worldProxy, new Name(TestContent.StaticMeshParts("l10_mixed", (new Vector3(-3, 0, 0), 1f, unlit), (new Vector3(3, 0, 0), 1f, checkpoint)))) { WorldMatrix = Matrix.CreateTranslation(0, 0, -10) };
                instances = new RenderInstanceManager();
                instances.AddRenderProxy(mixed);
                // The same expected colours must come out of the instanced path and of the proxy's
                // own Render.
                foreach (System.Action render in new System.Action[] { instances.RenderInstances, mixed.Render })
                {
                    pixels = Draw(render);
                    TestScene.Near(new Color(191, 0, 0), TestScene.At(pixels, faces[0]));
                    TestScene.Near(new Color(255, 51, 38), TestScene.At(pixels, faces[2]));
                }
                mixed.Dispose();
            });
        }
    }
}
