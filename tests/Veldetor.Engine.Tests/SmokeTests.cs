using Xunit;
namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class SmokeTests
    {
        private readonly EngineFixture m_Fixture;
        public SmokeTests(EngineFixture fixture) { m_Fixture = fixture; }
        [Fact]
        public void EngineStarts()
        {
            m_Fixture.Run(() =>
            {
                World world = m_Fixture.Engine.CreateWorld();
                View view = m_Fixture.Engine.CreateView(new Microsoft.Xna.Framework.Rectangle(0, 0, 320, 240));
                view.World = world;
                for (int i = 0; i < 3; i++) { m_Fixture.Engine.MainThreadUpdate(0.016f); m_Fixture.Engine.Tick(0.016f, 0.016f); m_Fixture.Game.DrawFrame(); m_Fixture.Engine.Synchronize(); }
            });
        }
    }
}
