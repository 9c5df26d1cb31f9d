/*
 * Runs the same scenario single-threaded and multi-threaded. A StaticMeshActor at z = -10 starts
 * with no mesh, then gets a box mesh, is hidden, is shown again and is scaled up. After each
 * change, brightness is sampled at the screen centre and at x = 100.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 5: render command queue to render proxies.</summary>
    [Collection("Engine")]
    public class RenderCommandTests
    {
        private readonly EngineFixture m_Fixture;

        public RenderCommandTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// Mesh, hidden and scale changes on a component reach its proxy through the command
        /// queue (executed at once single-threaded, the next frame multi-threaded).
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ComponentChangesReachTheProxy(bool bMultithread)
        {
            TestFrame.WithEngine(m_Fixture, bMultithread, (engine, game) =>
            {
                TestFrame.LitView(engine, out World world);
                StaticMeshActor actor = new StaticMeshActor();
                actor.SetLocation(new Vector3(0, 0, -10));
                world.AddActor(actor);
                // Each change is followed by three frames before pixels are read, more than the
                // delay the queue needs in either mode.
                TestFrame.Run(engine, game, 3);
                // With no mesh name set, nothing is drawn and the centre stays black.
                Assert.Equal(0, TestFrame.Lum(TestFrame.Pixels(game), 160, 120));

                // The asset name includes the mode, so each case builds its own mesh content.
                actor.StaticMeshComponent.StaticMeshName = new Name(TestContent.StaticMesh("commandbox" + bMultithread));
                TestFrame.Run(engine, game, 3);
                Color[] pixels = TestFrame.Pixels(game);
                Assert.True(TestFrame.Lum(pixels, 160, 120) > 600);
                // At scale 1, the box covers the centre but does not reach x = 100.
                Assert.Equal(0, TestFrame.Lum(pixels, 100, 120));

                actor.StaticMeshComponent.Hidden = true;
                TestFrame.Run(engine, game, 3);
                Assert.Equal(0, TestFrame.Lum(TestFrame.Pixels(game), 160, 120));

                actor.StaticMeshComponent.Hidden = false;
                // Clearing Hidden and setting the scale land in the same frames; at twice the
                // size, the box widens far enough to reach x = 100.
                actor.StaticMeshComponent.Scale = 2f;
                TestFrame.Run(engine, game, 3);
                pixels = TestFrame.Pixels(game);
                Assert.True(TestFrame.Lum(pixels, 160, 120) > 600);
                Assert.True(TestFrame.Lum(pixels, 100, 120) > 600);
            });
        }
    }
}
