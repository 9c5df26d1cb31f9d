using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class LoadingScreenTests
    {
        private readonly EngineFixture m_Fixture;
        public LoadingScreenTests(EngineFixture fixture) { m_Fixture = fixture; }

        public class LoadingScreen : UIScreenTests.Screen
        {
            public LoadingScreen()
            {
                AddUIObject(new UIColorQuad { Width = 320, Height = 240, Color = Color.Lime }, Vector2.Zero, true);
            }
        }

        private Color Frame(Engine e)
        {
            TestFrame.Run(e, m_Fixture.Game);
            Color[] px = TestFrame.Pixels(m_Fixture.Game);
            return px[120 * TestGame.Width + 160];
        }

        [Fact]
        public void WorldLoadShowsTheLoadingScreenForFiveFramesAndDestroysThatWorldsScreens()
        {
            string map = ReaderTests.WriteScene("TestData/Loading/Empty", 0);
            try
            {
                m_Fixture.Run(() =>
                {
                    TestGame game = m_Fixture.Game;
                    Engine e = new Engine(game, game.Content, true);
                    try
                    {
                        World world = e.CreateWorld();
                        View view = e.CreateView(new Rectangle(0, 0, 320, 240));
                        view.World = world;
                        LocalPlayer player = new LocalPlayer(PlayerIndex.One);
                        player.SetView(view);
                        e.LocalPlayers.Add(player);
                        LoadingScreen loading = (LoadingScreen)e.UIManager.SetLoadingScreen(typeof(LoadingScreen));
                        UIScreenTests.Screen menu = (UIScreenTests.Screen)e.UIManager.OpenScreen(player, typeof(UIScreenTests.Screen));
                        Assert.Equal(Color.Black, Frame(e));
                        Assert.Equal(1, menu.Opens);

                        World loaded = null;
                        Assert.True(world.RequestLoad(map, null, w => loaded = w));
                        Assert.False(world.RequestLoad(map, null, null));
                        Assert.Equal(Color.Lime, Frame(e));
                        Assert.Same(world, loaded);
                        Assert.Equal(1, menu.Destroys);
                        Assert.Equal(1, loading.Opens);
                        Assert.True(loading.Updates > 0);

                        for (int i = 0; i < 4; i++) Assert.Equal(Color.Lime, Frame(e));
                        Assert.True(loading.IsPendingClose());
                        Assert.Equal(Color.Black, Frame(e));
                    }
                    finally
                    {
                        e.Shutdown();
                        BloomComponent bloom = game.Components.OfType<BloomComponent>().Last();
                        game.Components.Remove(bloom);
                        bloom.Dispose();
                    }
                });
            }
            finally
            {
                m_Fixture.Restore();
            }
        }
    }
}
