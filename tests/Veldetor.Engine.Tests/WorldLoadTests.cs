using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>Job 3: world loading from a scene.</summary>
    [Collection("Engine")]
    public class WorldLoadTests
    {
        private readonly EngineFixture m_Fixture;

        public WorldLoadTests(EngineFixture fixture) { m_Fixture = fixture; }

        public class TestGameInfo : GameInfo
        {
            public int Updates;
            public System.Action Spawn;
            public override void Update(float fDeltaTime) { Updates++; Spawn?.Invoke(); Spawn = null; }
        }

        public class LoadingScreen : UIScreenTests.Screen
        {
            public LoadingScreen()
            {
                AddUIObject(new UIColorQuad { Width = 320, Height = 240, Color = Color.Lime }, Vector2.Zero, true);
            }
        }

        private static TestContent.SceneActor Box(string name, string mesh, string location)
        {
            return new TestContent.SceneActor("StaticMeshActor", "Name", name, "Location", location, "Properties", "StaticMeshComponent.StaticMeshName=" + mesh);
        }

        /// <summary>
        /// RequestLoad builds the scene's actors by class name and properties, then the GameInfo,
        /// then calls the delegate; an actor the delegate moves is drawn where it was moved to.
        /// The meshes are not in the cache, so multi-threaded the game thread creates them, as it
        /// does for an actor spawned during play.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RequestLoadBuildsSceneAndCallsDelegate(bool bMultithread)
        {
            TestFrame.WithEngine(m_Fixture, bMultithread, (engine, game) =>
            {
                string mt = bMultithread ? "mt" : "";
                string mesh = TestContent.StaticMesh("loadbox" + mt);
                string map = TestContent.Scene("loadmap" + mt,
                    Box("Box1", mesh, "{X:0 Y:0 Z:50}"),
                    new TestContent.SceneActor("DirectionalLightActor", "Name", "Sun", "Color", "( 255 255 255)"),
                    new TestContent.SceneActor("PlayerStart", "Name", "Start", "Location", "{X:1 Y:2 Z:3}"));
                View view = engine.CreateView(new Rectangle(0, 0, TestGame.Width, TestGame.Height));
                World world = engine.CreateWorld();
                view.World = world;
                int loaded = 0;
                Assert.True(world.RequestLoad(map, typeof(TestGameInfo), w =>
                {
                    loaded++;
                    Assert.IsType<TestGameInfo>(w.GameInfo);
                    w.FindActorByExportName("box1").SetLocation(new Vector3(0, 0, -10));
                }));
                Assert.False(world.RequestLoad(map, null, null));

                engine.MainThreadUpdate(TestFrame.Dt);
                engine.Tick(TestFrame.Dt, TestFrame.Dt);
                game.DrawFrame();
                engine.Synchronize();
                Assert.Equal(1, loaded);
                Assert.Equal(3, world.Actors.Count);
                Assert.Equal(new Vector3(1, 2, 3), world.FindPlayerStart().Location);

                TestFrame.Run(engine, game, 6);
                Assert.Equal(1, loaded);
                Assert.True(((TestGameInfo)world.GameInfo).Updates > 0);
                Color[] pixels = TestFrame.Pixels(game);
                Assert.True(TestFrame.Lum(pixels, 160, 120) > 600);
                Assert.Equal(0, TestFrame.Lum(pixels, 40, 120));

                string spawned = TestContent.StaticMesh("spawnbox" + mt);
                ((TestGameInfo)world.GameInfo).Spawn = () => TestFrame.Mesh(world, spawned, new Vector3(-3, 0, -10));
                TestFrame.Run(engine, game, 3);
                Assert.True(TestFrame.Lum(TestFrame.Pixels(game), 80, 120) > 600);
            });
        }

        /// <summary>
        /// Multi-threaded, a load shows the loading screen (drawn over the whole screen, not in the
        /// player's left-half view) while it runs and for five frames after, and destroys the
        /// screens opened for that world.
        /// </summary>
        [Fact]
        public void WorldLoadShowsTheLoadingScreenForFiveFramesAndDestroysThatWorldsScreens()
        {
            string map = TestContent.Scene("loadingempty");
            TestFrame.WithEngine(m_Fixture, true, (engine, game) =>
            {
                World world = engine.CreateWorld();
                LocalPlayer player = TestFrame.AddPlayer(engine, PlayerIndex.One, world, new Rectangle(0, 0, 160, 240));
                LoadingScreen loading = (LoadingScreen)engine.UIManager.SetLoadingScreen(typeof(LoadingScreen));
                UIScreenTests.Screen menu = (UIScreenTests.Screen)engine.UIManager.OpenScreen(player, typeof(UIScreenTests.Screen));
                Assert.Equal(Color.Black, TestFrame.Centre(engine, game));
                Assert.Equal(1, menu.Opens);

                World loaded = null;
                // The game's HUD, opened once loaded, keeps the player's view in the UI.
                Assert.True(world.RequestLoad(map, null, w => { loaded = w; engine.UIManager.OpenScreen(player, typeof(UIScreenTests.Screen)); }));
                Assert.False(world.RequestLoad(map, null, null));
                Assert.Equal(Color.Lime, TestFrame.Centre(engine, game));
                Assert.Same(world, loaded);
                Assert.Equal(1, menu.Destroys);
                Assert.Equal(1, loading.Opens);
                Assert.True(loading.Updates > 0);

                for (int i = 0; i < 4; i++) Assert.Equal(Color.Lime, TestFrame.Centre(engine, game));
                Assert.True(loading.IsPendingClose());
                Assert.Equal(Color.Black, TestFrame.Centre(engine, game));
            });
        }

        /// <summary>Loading another map into a world replaces its actors and what is drawn, and frees the old proxies.</summary>
        [Fact]
        public void LoadingAgainReplacesTheWorld()
        {
            TestFrame.WithEngine(m_Fixture, false, (engine, game) =>
            {
                TestFrame.LitView(engine, out World world);
                string mesh = TestContent.StaticMesh("reloadbox");
                TestContent.SceneActor sun = new TestContent.SceneActor("DirectionalLightActor", "Name", "Sun");
                world.RequestLoad(TestContent.Scene("reload1", Box("A", mesh, "{X:0 Y:0 Z:-10}"), sun), null, null);
                TestFrame.Run(engine, game, 2);
                Assert.True(TestFrame.Lum(TestFrame.Pixels(game), 160, 120) > 600);

                world.RequestLoad(TestContent.Scene("reload2", Box("B", mesh, "{X:-3 Y:0 Z:-10}"), sun), null, null);
                TestFrame.Run(engine, game, 2);
                Assert.Null(world.FindActorByExportName("A"));
                Assert.NotNull(world.FindActorByExportName("B"));
                Assert.Equal(2, world.Actors.Count);
                Color[] pixels = TestFrame.Pixels(game);
                Assert.Equal(0, TestFrame.Lum(pixels, 160, 120));
                Assert.True(TestFrame.Lum(pixels, 80, 120) > 600);
                StaticMesh held = engine.GetStaticMesh(new Name(mesh));
                Assert.Equal(3, held.RefCount); // B's collision and proxy, and this Get: A's proxy gave its own back
                engine.ReleaseStaticMesh(held);
            });
        }
    }
}
