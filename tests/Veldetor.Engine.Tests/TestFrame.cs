using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Frame loop and back-buffer read-back as a game does them (call inside EngineFixture.Run).
    /// </summary>
    public static class TestFrame
    {
        public const float Dt = 1f / 60f;

        /// <summary>
        /// Runs body on the fixture's thread with the fixture's engine, or with a new
        /// multi-threaded one that is shut down (its bloom component removed) afterwards. Views
        /// still open at the end are deleted.
        /// </summary>
        public static void WithEngine(EngineFixture fixture, bool bMultithread, System.Action<Engine, TestGame> body)
        {
            try
            {
                fixture.Run(() =>
                {
                    Engine engine = bMultithread ? new Engine(fixture.Game, fixture.Game.Content, true) : fixture.Engine;
                    try { body(engine, fixture.Game); }
                    finally
                    {
                        // Views the body left open would draw in later tests.
                        foreach (View view in (List<View>)typeof(Engine).GetField("m_Views", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine))
                        {
                            view.PendingDelete = true;
                        }
                        Run(engine, fixture.Game);
                        if (bMultithread)
                        {
                            engine.Shutdown();
                            // Disposed here, on the device's thread: its finalizer would wait for this thread.
                            BloomComponent bloom = System.Linq.Enumerable.Last(System.Linq.Enumerable.OfType<BloomComponent>(fixture.Game.Components));
                            fixture.Game.Components.Remove(bloom);
                            bloom.Dispose();
                        }
                    }
                });
            }
            finally
            {
                if (bMultithread) fixture.Restore();
            }
        }

        public static void Run(Engine engine, TestGame game, int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                engine.MainThreadUpdate(Dt);
                engine.Tick(Dt, Dt);
                game.DrawFrame();
                engine.Synchronize();
            }
        }

        /// <summary>Runs frames of the fixture's engine.</summary>
        public static void Run(EngineFixture fixture, int frames = 1)
        {
            Run(fixture.Engine, fixture.Game, frames);
        }

        /// <summary>The back buffer after the last frame.</summary>
        public static Color[] Pixels(TestGame game)
        {
            Color[] pixels = new Color[TestGame.Width * TestGame.Height];
            game.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        /// <summary>Runs a frame and reads the centre pixel back.</summary>
        public static Color Centre(Engine engine, TestGame game)
        {
            Run(engine, game);
            return Pixels(game)[TestGame.Height / 2 * TestGame.Width + TestGame.Width / 2];
        }

        /// <summary>Brightness (R+G+B) at x, y of a read-back.</summary>
        public static int Lum(Color[] pixels, int x, int y)
        {
            Color c = pixels[y * TestGame.Width + x];
            return c.R + c.G + c.B;
        }

        /// <summary>Whether any pixel of area in a read-back matches.</summary>
        public static bool Any(Color[] pixels, Rectangle area, System.Func<Color, bool> match)
        {
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(pixels[y * TestGame.Width + x])) return true;
            return false;
        }

        /// <summary>A StaticMeshActor with the given mesh asset at location.</summary>
        public static StaticMeshActor Mesh(World world, string asset, Vector3 location)
        {
            StaticMeshActor actor = new StaticMeshActor();
            actor.StaticMeshComponent.StaticMeshName = new Name(asset);
            actor.SetLocation(location);
            world.AddActor(actor);
            return actor;
        }

        /// <summary>A world with a directional light shining along -Z, shown in a full-screen view.</summary>
        public static View LitView(Engine engine, out World world)
        {
            world = engine.CreateWorld();
            world.AddActor(new DirectionalLightActor());
            View view = engine.CreateView(new Rectangle(0, 0, TestGame.Width, TestGame.Height));
            view.World = world;
            return view;
        }

        /// <summary>A local player added to the engine, with a view (full screen unless bounds) of world.</summary>
        public static LocalPlayer AddPlayer(Engine engine, PlayerIndex index, World world, Rectangle? bounds = null)
        {
            View view = engine.CreateView(bounds ?? new Rectangle(0, 0, TestGame.Width, TestGame.Height));
            view.World = world;
            LocalPlayer player = new LocalPlayer(index);
            player.SetView(view);
            engine.LocalPlayers.Add(player);
            return player;
        }

        /// <summary>Removes the local players and deletes their views (gone after the frame this runs).</summary>
        public static void RemovePlayers(Engine engine, TestGame game, params LocalPlayer[] players)
        {
            foreach (LocalPlayer player in players)
            {
                engine.LocalPlayers.Remove(player);
                player.PlayerView.PendingDelete = true;
            }
            Run(engine, game);
        }

        /// <summary>Deletes the view (gone after the next Synchronize) so later tests don't draw it.</summary>
        public static void Close(Engine engine, TestGame game, params View[] views)
        {
            foreach (View view in views) view.PendingDelete = true;
            Run(engine, game);
        }
    }
}
