/*
 * Checks that a controller which hands its camera to a MatineeActor makes the player's view follow
 * that actor on every frame. The test builds a world with the actor and the controller, then draws
 * a red debug cross. It renders the scene and compares the engine's view matrix, and where the
 * cross lands on screen, before and after the actor moves.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// Tests in the "Engine" collection share one EngineFixture, and xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    [Collection("Engine")]
    public class MatineeTests
    {
        private readonly EngineFixture m_Fixture;
        public MatineeTests(EngineFixture fixture) { m_Fixture = fixture; }

        private class CutsceneController : PlayerController
        {
            public MatineeActor Matinee;
            /// <summary>
            /// Camera setup is delegated entirely to the matinee, so Matinee must be assigned
            /// before the first frame or this call throws a NullReferenceException.
            /// </summary>
            public override void CalcCamera(Camera camera) { Matinee.CalcCamera(camera); }
        }

        /// <summary>A frame with a red cross at (90, 0, 0), read back.</summary>
        private Color[] Frame(World world)
        {
            DebugDrawer d = world.GetDebugDrawer();
            d.DrawDebugLine(new Vector3(90, -1, 0), new Vector3(90, 1, 0), Color.Red);
            d.DrawDebugLine(new Vector3(90, 0, -1), new Vector3(90, 0, 1), Color.Red);
            // The debug lines are queued before the frame is rendered, so they appear in the
            // pixels read back by that same frame.
            return TestScene.Frame(m_Fixture, 1);
        }

        private static bool RedNear(Color[] px, int cx, int cy)
        {
            // The window runs from cx - 3 to cx + 3 and from cy - 3 to cy + 3, which tolerates a
            // few pixels of rasterisation drift.
            return TestFrame.Any(px, new Rectangle(cx - 3, cy - 3, 7, 7), c => c == Color.Red);
        }

        [Fact]
        public void MatineeActorDrivesThePlayersViewEveryFrame()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                World world = e.CreateWorld();
                MatineeActor matinee = new MatineeActor();
                matinee.SetLocation(new Vector3(100, 0, 0));
                // A quarter turn about Up swings the default -Z facing round to -X. The camera at
                // x = 100 then looks toward x = 99, and the cross at x = 90 sits straight ahead.
                matinee.SetRotation(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2));
                CutsceneController pc = new CutsceneController { Matinee = matinee };
                LocalPlayer player = TestFrame.AddPlayer(e, PlayerIndex.Three, world);
                player.SetPlayerController(pc);
                world.AddActor(matinee);
                world.AddActor(pc);

                Color[] px = Frame(world);
                Matrix expected = Matrix.CreateLookAt(new Vector3(100, 0, 0), new Vector3(99, 0, 0), Vector3.Up);
                Matrix actual = e.GetViewProxy(player.PlayerView.Id).ViewMatrix;
                // The matrices are compared element by element to 4 decimal places, because the
                // quarter-turn rotation leaves small rounding noise.
                for (int i = 0; i < 16; i++) Assert.Equal(expected[i], actual[i], 4);
                Assert.True(RedNear(px, 160, 120));

                // After the turn, the camera's right axis is -Z. Moving to z = 2 therefore shifts
                // the camera 2 units to its left, and the cross, 10 units ahead, moves from the
                // centre column 160 over to 218.
                matinee.SetLocation(new Vector3(100, 0, 2));
                px = Frame(world);
                Assert.False(RedNear(px, 160, 120));
                Assert.True(RedNear(px, 218, 120));

                // The added player is removed so the shared fixture is left without it for the
                // other tests.
                TestFrame.RemovePlayers(e, m_Fixture.Game, player);
            });
        }
    }
}
