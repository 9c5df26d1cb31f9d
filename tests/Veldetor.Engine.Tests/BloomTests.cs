/*
 * Renders an empty world in front of a mid-grey clear colour and reads the centre pixel. With
 * bloom on, the pixel must be brighter and still grey; with bloom off, it must equal the clear
 * colour exactly; with the given settings, it must be about half of 128. The finally block resets
 * the engine's shared clear colour, bloom settings and view for the tests that follow.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class BloomTests
    {
        private readonly EngineFixture m_Fixture;
        public BloomTests(EngineFixture fixture) { m_Fixture = fixture; }

        [Fact]
        public void BloomBrightensTheSceneAndOffLeavesItPlain()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                View view = e.CreateView(new Rectangle(0, 0, 320, 240));
                view.World = e.CreateWorld();
                e.ClearColor = new Color(128, 128, 128);
                try
                {
                    Color on = TestFrame.Centre(e, m_Fixture.Game);
                    Assert.True(on.R > 170 && on.R == on.G && on.G == on.B, on.ToString());

                    e.SetBloomEnabled(false);
                    // With bloom off, the clear colour must come through unchanged, with no
                    // rounding.
                    Assert.Equal(new Color(128, 128, 128), TestFrame.Centre(e, m_Fixture.Game));

                    e.SetBloomEnabled(true);
                    e.SetBloomSettings(new BloomSettings(1f, 4f, 1f, 0.5f, 1f, 1f));
                    Color half = TestFrame.Centre(e, m_Fixture.Game);
                    Assert.InRange(half.R, 63, 65);
                }
                finally
                {
                    e.ClearColor = Color.Black;
                    e.SetBloomEnabled(true);
                    e.SetBloomSettings(BloomSettings.PresetSettings[0]);
                    TestFrame.Close(e, m_Fixture.Game, view);
                }
            });
        }
    }
}
