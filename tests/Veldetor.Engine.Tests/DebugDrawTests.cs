/*
 * Draws a world line, a view line, view text and world 3D text, then checks pixels of the 320x240
 * view. Drawing a further frame without new calls must give an all-black frame, so debug drawing
 * lasts for a single frame.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class DebugDrawTests
    {
        private readonly EngineFixture m_Fixture;
        public DebugDrawTests(EngineFixture fixture) { m_Fixture = fixture; }

        [Fact]
        public void WorldAndViewDrawersDrawLinesAndTextForOneFrame()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                World world = e.CreateWorld();
                View view = e.CreateView(new Rectangle(0, 0, 320, 240));
                view.World = world;
                TestFrame.Run(m_Fixture);

                // With a 45 degree field of view, the half height at depth 10 is 10*tan(pi/8), and
                // h is half of that. The red line at y = h should fall near row 60, and the lime
                // line at x = -h near column 160 - 160*3/8 = 100 at aspect 4:3.
                float h = 10f * (float)Math.Tan(MathHelper.PiOver4 / 2) / 2;
                world.GetDebugDrawer().DrawDebugLine(new Vector3(-20, h, -10), new Vector3(20, h, -10), Color.Red);
                view.GetDebugDrawer().DrawDebugLine(new Vector3(-h, -20, -10), new Vector3(-h, 20, -10), Color.Lime);
                view.GetDebugDrawer().DrawDebugText(200, 180, "XYZ", Color.Yellow, false);
                // The anchor (h, -h) projects to about column 220, row 180. Cyan is expected only
                // in rows 150 to 180 and not from row 181 on, so the text is drawn above its
                // anchor.
                world.GetDebugDrawer().DrawDebugText3D(new Vector3(h, -h, -10), "O", Color.Cyan);
                Color[] px = TestScene.Frame(m_Fixture, 1);

                Assert.True(TestFrame.Any(px, new Rectangle(20, 58, 1, 5), c => c == Color.Red));
                Assert.True(TestFrame.Any(px, new Rectangle(97, 200, 6, 1), c => c == Color.Lime));
                Assert.True(TestFrame.Any(px, new Rectangle(200, 180, 40, 20), c => c.R > 200 && c.G > 200 && c.B < 60));
                // The text at (200, 180) must not reach the left edge of those rows.
                Assert.False(TestFrame.Any(px, new Rectangle(0, 180, 30, 20), c => c != Color.Black));
                Assert.True(TestFrame.Any(px, new Rectangle(205, 150, 30, 31), c => c.R < 60 && c.G > 200 && c.B > 200));
                Assert.False(TestFrame.Any(px, new Rectangle(205, 181, 30, 20), c => c.G > 200 && c.B > 200 && c.R < 60));

                px = TestScene.Frame(m_Fixture, 1);
                Assert.False(TestFrame.Any(px, new Rectangle(0, 0, 320, 240), c => c != Color.Black));
                TestFrame.Close(e, m_Fixture.Game, view);
            });
        }
    }
}
