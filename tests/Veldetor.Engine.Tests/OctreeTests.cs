using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 7: octree culling.</summary>
    [Collection("Engine")]
    public class OctreeTests
    {
        private readonly EngineFixture m_Fixture;

        public OctreeTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// A mesh away from the origin is drawn where the camera looks at it, with and without
        /// the octree, and counted visible; one behind the camera is culled.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MeshAwayFromOriginIsDrawnAndCounted(bool bOctree)
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                engine.OctreeEnabled = bOctree;
                try
                {
                    View view = TestFrame.LitView(engine, out World world);
                    string mesh = TestContent.StaticMesh("octreebox" + bOctree);
                    TestFrame.Mesh(world, mesh, new Vector3(20, 0, 0));
                    TestFrame.Mesh(world, mesh, new Vector3(20, 0, 30));
                    view.Camera.Location = new Vector3(20, 0, 10);
                    TestFrame.Run(engine, game, 2);
                    Assert.True(TestFrame.Lum(TestFrame.Pixels(game), 160, 120) > 600);
                    Assert.Equal(1, engine.GetWorldProxy(world.Id).VisibleProxies);
                }
                finally
                {
                    engine.OctreeEnabled = true;
                }
            });
        }

        /// <summary>
        /// A mesh moved out of its octree node (left behind the camera) is found in its new node;
        /// new depth and looseness rebuild the trees with the proxies already in them.
        /// </summary>
        [Fact]
        public void MovedMeshAndRebuiltOctreeStayVisible()
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                World world = engine.CreateWorld();
                Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.Pi);
                DirectionalLightActor light = new DirectionalLightActor();
                light.SetRotation(turn);
                world.AddActor(light);
                View view = engine.CreateView(new Rectangle(0, 0, TestGame.Width, TestGame.Height));
                view.World = world;
                StaticMeshActor actor = TestFrame.Mesh(world, TestContent.StaticMesh("octreemove"), new Vector3(0, 0, -10));
                TestFrame.Run(engine, game, 2);
                Assert.Equal(1, engine.GetWorldProxy(world.Id).VisibleProxies);

                // Looking along +Z from z = 200: the node the mesh was in lies behind the camera.
                actor.SetLocation(new Vector3(0, 0, 210));
                view.Camera.Location = new Vector3(0, 0, 200);
                view.Camera.Rotation = turn;
                TestFrame.Run(engine, game, 2);
                Assert.True(TestFrame.Lum(TestFrame.Pixels(game), 160, 120) > 600);
                try
                {
                    engine.OctreeDepth = 4;
                    engine.OctreeLooseness = 2f;
                    TestFrame.Run(engine, game);
                    Assert.True(TestFrame.Lum(TestFrame.Pixels(game), 160, 120) > 600);
                    Assert.Equal(1, engine.GetWorldProxy(world.Id).VisibleProxies);
                }
                finally
                {
                    engine.OctreeDepth = 2;
                    engine.OctreeLooseness = 1.5f;
                }
            });
        }
    }
}
