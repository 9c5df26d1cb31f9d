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

        /// <summary>The back buffer after the last frame.</summary>
        public static Color[] Pixels(TestGame game)
        {
            Color[] pixels = new Color[TestGame.Width * TestGame.Height];
            game.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        /// <summary>Brightness (R+G+B) at x, y of a read-back.</summary>
        public static int Lum(Color[] pixels, int x, int y)
        {
            Color c = pixels[y * TestGame.Width + x];
            return c.R + c.G + c.B;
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


        /// <summary>Deletes the view (gone after the next Synchronize) so later tests don't draw it.</summary>
        public static void Close(Engine engine, TestGame game, params View[] views)
        {
            foreach (View view in views) view.PendingDelete = true;
            Run(engine, game);
        }
    }
}
