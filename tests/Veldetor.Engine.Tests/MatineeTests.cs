using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class MatineeTests
    {
        private readonly EngineFixture m_Fixture;
        public MatineeTests(EngineFixture fixture) { m_Fixture = fixture; }

        private class CutsceneController : PlayerController
        {
            public MatineeActor Matinee;
            public override void CalcCamera(Camera camera) { Matinee.CalcCamera(camera); }
        }

        private Color[] Frame(World world)
        {
            Engine e = m_Fixture.Engine;
            DebugDrawer d = world.GetDebugDrawer();
            d.DrawDebugLine(new Vector3(90, -1, 0), new Vector3(90, 1, 0), Color.Red);
            d.DrawDebugLine(new Vector3(90, 0, -1), new Vector3(90, 0, 1), Color.Red);
            TestFrame.Run(e, m_Fixture.Game);
            Color[] px = TestFrame.Pixels(m_Fixture.Game);
            return px;
        }

        private static bool RedNear(Color[] px, int cx, int cy)
        {
            for (int y = cy - 3; y <= cy + 3; y++)
                for (int x = cx - 3; x <= cx + 3; x++)
                    if (px[y * TestGame.Width + x] == Color.Red) return true;
            return false;
        }

        [Fact]
        public void MatineeActorDrivesThePlayersViewEveryFrame()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                World world = e.CreateWorld();
                View view = e.CreateView(new Rectangle(0, 0, 320, 240));
                view.World = world;
                MatineeActor matinee = new MatineeActor();
                matinee.SetLocation(new Vector3(100, 0, 0));
                matinee.SetRotation(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2));
                CutsceneController pc = new CutsceneController { Matinee = matinee };
                LocalPlayer player = new LocalPlayer(PlayerIndex.Three);
                player.SetView(view);
                player.SetPlayerController(pc);
                e.LocalPlayers.Add(player);
                world.AddActor(matinee);
                world.AddActor(pc);

                Color[] px = Frame(world);
                Matrix expected = Matrix.CreateLookAt(new Vector3(100, 0, 0), new Vector3(99, 0, 0), Vector3.Up);
                Matrix actual = e.GetViewProxy(view.Id).ViewMatrix;
                for (int i = 0; i < 16; i++) Assert.Equal(expected[i], actual[i], 4);
                Assert.True(RedNear(px, 160, 120));

                matinee.SetLocation(new Vector3(100, 0, 2));
                px = Frame(world);
                Assert.False(RedNear(px, 160, 120));
                Assert.True(RedNear(px, 218, 120));

                e.LocalPlayers.Remove(player);
                view.PendingDelete = true;
                Frame(world);
            });
        }
    }
}
