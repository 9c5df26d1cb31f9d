using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// The game the tests run the engine in: a real window and GraphicsDevice (under Xvfb).
    /// DrawFrame runs the game's own Draw, so its components (bloom) draw as in a game.
    /// </summary>
    public class TestGame : Game
    {
        public const int Width = 320;
        public const int Height = 240;

        public GraphicsDeviceManager Graphics;

        public TestGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = Width;
            Graphics.PreferredBackBufferHeight = Height;
            Content.RootDirectory = Path.Combine(AppContext.BaseDirectory, "Content");
        }

        public void CreateDevice()
        {
            ((IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
        }

        /// <summary>
        /// What Game.Run does before the first frame once the device exists: initializes the
        /// components and registers them for Draw (without it DrawFrame draws no component, and
        /// the bloom's scene target is never put on the back buffer).
        /// </summary>
        public void Start()
        {
            typeof(Game).GetMethod("DoInitialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(this, null);
        }

        public void DrawFrame()
        {
            Draw(new GameTime());
        }
    }

    /// <summary>
    /// One Game and one single-threaded Engine for all tests. The GL context belongs to the thread
    /// that made it, so every call that touches the device goes through Run, on that thread.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly Thread m_Thread;

        public TestGame Game;
        public Engine Engine;

        public EngineFixture()
        {
            m_Thread = new Thread(() =>
            {
                foreach (Action action in m_Queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            m_Thread.Start();

            Run(() =>
            {
                Game = new TestGame();
                Game.CreateDevice();
                Engine = new Engine(Game, Game.Content, false);
                Game.Start();
            });
        }

        public void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                m_Queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Makes Engine.Instance this fixture's engine again after a test built its own.
        /// </summary>
        public void Restore()
        {
            Run(() => typeof(Engine).GetField("m_Instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, Engine));
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            m_Queue.CompleteAdding();
            m_Thread.Join();
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}
