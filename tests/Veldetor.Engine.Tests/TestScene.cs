using System;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Scene helpers for the render tests of jobs 8-14. The default camera sits at the origin and
    /// looks along -Z; bloom is off while a scene is shown, so pixels are the scene's own.
    /// </summary>
    public static class TestScene
    {
        /// <summary>
        /// Runs body on the fixture's thread with a new world in a full-screen view (with
        /// TestFrame's directional light along -Z when bLit), then deletes the view.
        /// </summary>
        public static void Show(EngineFixture fixture, bool bLit, Action<World> body)
        {
            fixture.Run(() =>
            {
                Engine engine = fixture.Engine;
                engine.SetBloomEnabled(false);
                World world = engine.CreateWorld();
                if (bLit) world.AddActor(new DirectionalLightActor());
                View view = engine.CreateView(new Rectangle(0, 0, TestGame.Width, TestGame.Height));
                view.World = world;
                try { body(world); }
                finally { TestFrame.Close(engine, fixture.Game, view); engine.SetBloomEnabled(true); }
            });
        }

        /// <summary>Runs frames (two by default: proxies get the game's data a frame late) and reads the back buffer.</summary>
        public static Color[] Frame(EngineFixture fixture, int frames = 2)
        {
            TestFrame.Run(fixture, frames);
            return TestFrame.Pixels(fixture.Game);
        }

        /// <summary>The pixel the default camera draws a world point at.</summary>
        public static Color At(Color[] pixels, Vector3 p)
        {
            float f = 1f / (float)Math.Tan(MathHelper.PiOver4 / 2) / -p.Z;
            int x = (int)(TestGame.Width / 2 * (1 + p.X * f * TestGame.Height / TestGame.Width));
            int y = (int)(TestGame.Height / 2 * (1 - p.Y * f));
            return pixels[y * TestGame.Width + x];
        }

        /// <summary>A MaterialLambert without specular, so pixels show the diffuse light only.</summary>
        public static string Lambert(string name, Vector3 color, bool bAlphaBlend = false, string texture = "")
        {
            MaterialLambert material = new MaterialLambert { DiffuseColor = color, SpecularIntensity = 0, AlphaBlend = bAlphaBlend, DiffuseTexture = new Name(texture) };
            return TestContent.Object(name, material);
        }

        /// <summary>
        /// A 1x1 texture, loaded before the frames that use it. MonoGame binds a texture it
        /// creates to the active texture unit without telling the device's texture cache, so a
        /// texture first loaded mid-frame would stand in for whatever the cache thinks that unit
        /// holds; the cache is emptied after the load.
        /// </summary>
        public static string Texture(EngineFixture fixture, string name, Color color)
        {
            string asset = TestContent.Texture(name, color);
            fixture.Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture>(asset);
            for (int i = 0; i < 8; i++) fixture.Game.GraphicsDevice.Textures[i] = null;
            return asset;
        }

        /// <summary>The render proxy id a component was given (-1: none).</summary>
        public static int ProxyId(ActorComponent component)
        {
            return (int)typeof(ActorComponent).GetField("m_RenderProxyId", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);
        }

        /// <summary>Asserts each channel of a pixel within tolerance of the expected colour.</summary>
        public static void Near(Color expected, Color actual, int tolerance = 6)
        {
            if (Math.Abs(expected.R - actual.R) > tolerance || Math.Abs(expected.G - actual.G) > tolerance || Math.Abs(expected.B - actual.B) > tolerance)
                throw new Xunit.Sdk.XunitException("Expected " + expected + ", got " + actual);
        }
    }
}
