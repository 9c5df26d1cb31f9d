using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 6: views and cameras, split screen, fades.</summary>
    [Collection("Engine")]
    public class ViewTests
    {
        private readonly EngineFixture m_Fixture;

        public ViewTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// Two views of one world side by side: a proxy owned by the left view shows only there,
        /// an unowned one in both; a fade covers its view only; a deleted view is gone after
        /// Synchronize and its half is no longer drawn.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SplitScreenOwnerViewFadeAndDelete(bool bMultithread)
        {
            TestFrame.WithEngine(m_Fixture, bMultithread, (engine, game) =>
            {
                World world = engine.CreateWorld();
                world.AddActor(new DirectionalLightActor());
                View left = engine.CreateView(new Rectangle(0, 0, 160, 240));
                View right = engine.CreateView(new Rectangle(160, 0, 160, 240));
                left.World = right.World = world;
                string mesh = TestContent.StaticMesh("splitbox" + bMultithread);
                TestFrame.Mesh(world, mesh, new Vector3(0, 0, -10)).StaticMeshComponent.OwnerViewId = left.Id;
                TestFrame.Mesh(world, mesh, new Vector3(0, 3, -10));
                TestFrame.Run(engine, game, 3);
                Color[] pixels = TestFrame.Pixels(game);
                Assert.True(TestFrame.Lum(pixels, 80, 120) > 600);
                Assert.Equal(0, TestFrame.Lum(pixels, 240, 120));
                Assert.True(TestFrame.Lum(pixels, 80, 30) > 600);
                Assert.True(TestFrame.Lum(pixels, 240, 30) > 600);

                right.FadeColor = new Color(255, 0, 0, 255);
                TestFrame.Run(engine, game, 2);
                pixels = TestFrame.Pixels(game);
                Assert.Equal(new Color(255, 0, 0, 255), pixels[120 * TestGame.Width + 240]);
                Assert.Equal(Color.Black, pixels[200 * TestGame.Width + 20]);

                right.PendingDelete = true;
                TestFrame.Run(engine, game, 2);
                Assert.Null(engine.GetViewProxy(right.Id));
                pixels = TestFrame.Pixels(game);
                Assert.Equal(0, TestFrame.Lum(pixels, 240, 30));
                Assert.True(TestFrame.Lum(pixels, 80, 30) > 600);
            });
        }
    }
}
