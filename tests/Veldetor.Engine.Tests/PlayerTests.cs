/*
 * Drives a PlayerController through a LocalPlayer. It checks how keyboard and pad input become
 * axes, how those axes move and turn the controller and its view, and the yaw-pitch-move order of
 * ProcessMove. It also checks possession and the cleanup when the controller is destroyed. Start
 * builds a world, adds player Two with the controller and runs one empty frame. Frame then runs
 * the engine in a fixed order, and each test removes its player at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class PlayerTests
    {
        private readonly EngineFixture m_Fixture;
        public PlayerTests(EngineFixture fixture) { m_Fixture = fixture; }

        private class HudScreen : UIBaseScreen
        {
            public int Destroys;
            /// <summary>
            /// Destroyed calls are counted so the test can assert that the HUD is torn down exactly
            /// once.
            /// </summary>
            public override void Destroyed() { Destroys++; }
        }

        private class HudController : PlayerController
        {
            /// <summary>
            /// The screen is stored in m_Hud, and the test reads it back through pc.HUD.
            /// </summary>
            protected override void CreateHUD() { m_Hud = OpenScreen(typeof(HudScreen)); }
        }

        private World m_World;
        private LocalPlayer m_Player;

        private PlayerController Start(PlayerController pc)
        {
            m_World = m_Fixture.Engine.CreateWorld();
            m_Player = TestFrame.AddPlayer(m_Fixture.Engine, PlayerIndex.Two, m_World);
            m_Player.SetPlayerController(pc);
            m_World.AddActor(pc);
            // One frame with no input runs before any test checks the controller's state.
            Frame(0.016f, new KeyboardState(), new GamePadState());
            return pc;
        }

        private void Frame(float dt, KeyboardState kb, GamePadState pad)
        {
            Engine e = m_Fixture.Engine;
            e.MainThreadUpdate(dt);
            // Input is read after MainThreadUpdate and before Tick, so the tick acts on this
            // frame's axes; Synchronize runs last, after drawing.
            m_Player.UpdatePlayerInput(dt, ref kb, ref pad);
            e.Tick(dt, dt); m_Fixture.Game.DrawFrame(); e.Synchronize();
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, actual + " vs " + expected);
        }

        [Fact]
        public void KeyboardAndPadInputFlyTheControllerAndItsView()
        {
            m_Fixture.Run(() =>
            {
                PlayerController pc = Start(new PlayerController());
                GamePadState pad = new GamePadState(new GamePadThumbSticks(new Vector2(0.5f, 0.5f), new Vector2(0.25f, 0f)), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
                Frame(0.1f, new KeyboardState(Keys.W, Keys.Left), pad);

                // W gives 1, and the left stick's Y adds 0.5, making 1.5. The stick's X gives
                // AxisRight 0.5. The Left key adds 0.5 and the right stick's X adds 0.25, giving
                // AxisLookRight 0.75.
                Assert.Equal(1.5f, pc.Input.AxisForward);
                Assert.Equal(0.5f, pc.Input.AxisRight);
                Assert.Equal(0.75f, pc.Input.AxisLookRight);
                Assert.True(pc.Input.IsConnected);
                // The expected position matches motion along the starting axes at 50 units per
                // second per unit of axis: 1.5 × 50 × 0.1 = 7.5 along -Z, and 0.5 × 50 × 0.1 = 2.5
                // along +X.
                Near(new Vector3(2.5f, 0, -7.5f), pc.Location);
                // The yaw is the look axis times 1.25 radians per second times dt: 0.75 × 1.25 ×
                // 0.1 = 0.09375.
                Quaternion yaw = Quaternion.CreateFromAxisAngle(Vector3.Up, 0.75f * 1.25f * 0.1f);
                Assert.True(Quaternion.Dot(yaw, pc.Rotation) > 0.99999f);
                Matrix r = Matrix.CreateFromQuaternion(pc.Rotation);
                Matrix expected = Matrix.CreateLookAt(pc.Location, pc.Location + r.Forward, r.Up);
                // The view matrix must exactly equal a look-at built from the controller's
                // location and rotation.
                Assert.Equal(expected, m_Fixture.Engine.GetViewProxy(m_Player.PlayerView.Id).ViewMatrix);

                // Opposing keys cancel to 0 on every axis, and an empty pad state adds nothing.
                Frame(0.1f, new KeyboardState(Keys.W, Keys.S, Keys.A, Keys.D, Keys.Up, Keys.Down), new GamePadState());
                Assert.Equal(new[] { 0f, 0f, 0f, 0f }, new[] { pc.Input.AxisForward, pc.Input.AxisRight, pc.Input.AxisLookUp, pc.Input.AxisLookRight });
                TestFrame.RemovePlayers(m_Fixture.Engine, m_Fixture.Game, m_Player);
            });
        }

        [Fact]
        public void ProcessMoveYawsAboutWorldUpPitchesAboutLocalRightThenMovesAlongTheNewFacing()
        {
            m_Fixture.Run(() =>
            {
                PlayerController pc = Start(new PlayerController());
                // A dt of (π/2) / 1.25 makes the 1.25 rad/s yaw rate turn exactly a quarter turn,
                // and the controller does not move.
                Frame(MathHelper.PiOver2 / 1.25f, new KeyboardState(Keys.Left), new GamePadState());
                Near(Vector3.Zero, pc.Location);
                Frame(0.1f, new KeyboardState(Keys.W), new GamePadState());
                // After the quarter turn to the left, forward is -X, so W for 0.1 s moves it 5
                // units to (-5, 0, 0).
                Near(new Vector3(-5, 0, 0), pc.Location);

                // The Up key pitches 45° about the new local right axis, tilting forward to (-√½,
                // √½, 0). The next 5-unit move then adds s = 5√½ in both X and Y.
                Frame(MathHelper.PiOver4 / 1.25f, new KeyboardState(Keys.Up), new GamePadState());
                Frame(0.1f, new KeyboardState(Keys.W), new GamePadState());
                float s = 5f * (float)Math.Sqrt(0.5);
                Near(new Vector3(-5 - s, s, 0), pc.Location);
                TestFrame.RemovePlayers(m_Fixture.Engine, m_Fixture.Game, m_Player);
            });
        }

        [Fact]
        public void PossesHandsPawnsOverAndTheControllerReleasesThemAndItsHudWhenDestroyed()
        {
            m_Fixture.Run(() =>
            {
                PlayerController pc = Start(new HudController());
                HudScreen hud = Assert.IsType<HudScreen>(pc.HUD);
                Assert.Same(pc, hud.PlayerController);

                Pawn a = new Pawn(), b = new Pawn();
                // Possessing b releases a, whose Controller goes back to null.
                pc.Posses(a);
                pc.Posses(b);
                Assert.Null(a.Controller);
                Assert.Same(pc, b.Controller);
                // Possessing null releases the current pawn and clears Pawn.
                pc.Posses(null);
                Assert.Null(b.Controller);
                Assert.Null(pc.Pawn);

                pc.Posses(a);
                // Destroy takes effect by the next frame: the pawn is released, HUD is null and
                // Destroyed has run once.
                pc.Destroy();
                Frame(0.016f, new KeyboardState(), new GamePadState());
                Assert.Null(a.Controller);
                Assert.Null(pc.HUD);
                Assert.Equal(1, hud.Destroys);
                TestFrame.RemovePlayers(m_Fixture.Engine, m_Fixture.Game, m_Player);
            });
        }
    }
}
