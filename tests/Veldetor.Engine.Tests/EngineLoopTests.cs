using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 1: engine start, frame loop single- and multi-threaded, shutdown.</summary>
    [Collection("Engine")]
    public class EngineLoopTests
    {
        private readonly EngineFixture m_Fixture;

        public EngineLoopTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// A lit static mesh in front of the camera is drawn where it stands and nowhere else;
        /// multi-threaded, the game thread updates while the render side draws, and Shutdown ends it
        /// (a second Shutdown does nothing).
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FrameLoopDrawsLitMeshWhereItStands(bool bMultithread)
        {
            Engine used = null;
            TestFrame.WithEngine(m_Fixture, bMultithread, (engine, game) =>
            {
                used = engine;
                TestFrame.LitView(engine, out World world);
                TestFrame.Mesh(world, TestContent.StaticMesh("loop" + bMultithread), new Vector3(0, 0, -10));
                TestFrame.Run(engine, game, 3);

                Color[] pixels = TestFrame.Pixels(game);
                Assert.True(TestFrame.Lum(pixels, 160, 120) > 600);
                Assert.Equal(0, TestFrame.Lum(pixels, 100, 120));
                Assert.Equal(0, TestFrame.Lum(pixels, 5, 5));
            });
            if (bMultithread) m_Fixture.Run(() => used.Shutdown());
        }
    }
}
