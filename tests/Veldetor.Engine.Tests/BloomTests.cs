using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class BloomTests
    {
        private readonly EngineFixture m_Fixture;
        public BloomTests(EngineFixture fixture) { m_Fixture = fixture; }

        private Color Centre()
        {
            Engine e = m_Fixture.Engine;
            TestFrame.Run(e, m_Fixture.Game);
            Color[] px = TestFrame.Pixels(m_Fixture.Game);
            return px[120 * TestGame.Width + 160];
        }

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
                    Color on = Centre();
                    Assert.True(on.R > 170 && on.R == on.G && on.G == on.B, on.ToString());

                    e.SetBloomEnabled(false);
                    Assert.Equal(new Color(128, 128, 128), Centre());

                    e.SetBloomEnabled(true);
                    e.SetBloomSettings(new BloomSettings("Half", 1f, 4f, 1f, 0.5f, 1f, 1f));
                    Color half = Centre();
                    Assert.InRange(half.R, 63, 65);
                }
                finally
                {
                    e.ClearColor = Color.Black;
                    e.SetBloomEnabled(true);
                    e.SetBloomSettings(BloomSettings.PresetSettings[0]);
                    view.PendingDelete = true;
                    Centre();
                }
            });
        }
    }
}
