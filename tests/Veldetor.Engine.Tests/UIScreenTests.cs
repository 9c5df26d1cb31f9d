/*
 * Exercises screen lifecycle and drawing through the UI manager. A counting screen subclass
 * records each open, update, destroy and focus change, so the first test can see that opening
 * waits for the next frame, only the top screen holds focus and closed screens are destroyed. The
 * second draws widgets from two players' screens into split viewports plus a screenless async
 * object, and the third feeds built gamepad states straight into a screen's input mappings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class UIScreenTests
    {
        private readonly EngineFixture m_Fixture;
        public UIScreenTests(EngineFixture fixture) { m_Fixture = fixture; }

        public class Screen : UIBaseScreen
        {
            public int Opens, Updates, Destroys, Gains, Losts;
            public bool HasFocus { get { return m_bHasFocus; } }
            public override void Open(LocalPlayer p) { base.Open(p); Opens++; }
            public override void Update(float dt) { base.Update(dt); Updates++; }
            public override void Destroyed() { Destroys++; }
            protected override void OnGainFocus() { Gains++; }
            protected override void OnLostFocus() { Losts++; }
            /// <summary>
            /// Asks the first stick half of a mapping about a given pad state, so no real
            /// controller is involved.
            /// </summary>
            public bool MappingDown(int mapping, GamePadState pad) { return m_InputMapping[mapping].ThumbSticks[0].IsDown(ref pad); }
        }

        /// <summary>
        /// Shown keeps the last instance built, which is how the test reaches the menu the engine
        /// constructs from the type.
        /// </summary>
        public class DebugMenu : Screen { public static DebugMenu Shown; public DebugMenu() { Shown = this; } }

        [Fact]
        public void ScreensOpenOnUpdateOnlyTheTopOneHasFocusAndClosedOnesAreDestroyed()
        {
            m_Fixture.Run(() =>
            {
                UIManager ui = m_Fixture.Engine.UIManager;
                World world = m_Fixture.Engine.CreateWorld();
                LocalPlayer player = TestFrame.AddPlayer(m_Fixture.Engine, PlayerIndex.Four, world);
                Screen a = (Screen)ui.OpenScreen(player, typeof(Screen));
                // OpenScreen only queues the screen; Open, the first Update and the focus all
                // arrive on the next frame.
                Assert.Equal(0, a.Opens);
                TestFrame.Run(m_Fixture);
                Assert.Equal(new[] { 1, 1, 1 }, new[] { a.Opens, a.Updates, a.Gains });

                Screen b = (Screen)ui.OpenScreen(player, typeof(Screen));
                Screen dropped = (Screen)ui.OpenScreen(player, typeof(Screen));
                // Closed before any frame ran, this screen is never opened and, as asserted below,
                // never destroyed.
                dropped.Close();
                TestFrame.Run(m_Fixture);
                Assert.True(b.HasFocus);
                Assert.False(a.HasFocus);
                Assert.Equal(1, a.Losts);
                // a lost focus to b yet was still updated during that frame.
                Assert.Equal(2, a.Updates);
                Assert.Equal(new[] { 0, 0 }, new[] { dropped.Opens, dropped.Destroys });

                b.Close();
                a.Hide();
                // b is destroyed on this frame; a gets focus back on the following one but its
                // Updates stays at 2, so a hidden screen is not updated.
                TestFrame.Run(m_Fixture);
                Assert.Equal(1, b.Destroys);
                TestFrame.Run(m_Fixture);
                Assert.True(a.HasFocus);
                Assert.Equal(2, a.Updates);

                // With no world in the player's view the queued screen waits, opening on the first
                // frame after the world is put back.
                player.PlayerView.World = null;
                Screen waiting = (Screen)ui.OpenScreen(player, typeof(Screen));
                TestFrame.Run(m_Fixture);
                Assert.Equal(0, waiting.Opens);
                player.PlayerView.World = world;
                TestFrame.Run(m_Fixture);
                Assert.Equal(1, waiting.Opens);
                // The debug menu opens on top and takes the focus.
                m_Fixture.Engine.ShowDebugMenu(typeof(DebugMenu));
                TestFrame.Run(m_Fixture);
                Assert.True(DebugMenu.Shown.HasFocus);

                a.Close();
                waiting.Close();
                DebugMenu.Shown.Close();
                TestFrame.Run(m_Fixture);
                Assert.Equal(1, a.Destroys);
                TestFrame.RemovePlayers(m_Fixture.Engine, m_Fixture.Game, player);
            });
        }

        [Fact]
        public void ScreensDrawInTheirPlayersViewAndTheAsyncObjectOnlyWhileInAsyncProcess()
        {
            m_Fixture.Run(() =>
            {
                UIManager ui = m_Fixture.Engine.UIManager;
                World world = m_Fixture.Engine.CreateWorld();
                // The players split the frame into left and right halves, so the right screen's
                // quad at (10, 10) lands at x 170 to 189.
                LocalPlayer left = TestFrame.AddPlayer(m_Fixture.Engine, PlayerIndex.One, world, new Rectangle(0, 0, 160, 240));
                LocalPlayer right = TestFrame.AddPlayer(m_Fixture.Engine, PlayerIndex.Two, world, new Rectangle(160, 0, 160, 240));
                UIBaseScreen sl = ui.OpenScreen(left, typeof(Screen));
                UIBaseScreen sr = ui.OpenScreen(right, typeof(Screen));
                sl.AddUIObject(new UIColorQuad { Width = 20, Height = 20, Color = Color.Red }, new Vector2(10, 10), true);
                sr.AddUIObject(new UIColorQuad { Width = 20, Height = 20, Color = Color.Lime }, new Vector2(10, 10), true);
                // Widgets draw in the order added: a panel, then twenty dots over it.
                sl.AddUIObject(new UIColorQuad { Width = 100, Height = 10, Color = Color.Blue }, new Vector2(0, 50), true);
                for (int i = 0; i < 20; i++) sl.AddUIObject(new UIColorQuad { Width = 2, Height = 2, Color = Color.White }, new Vector2(5 * i, 54), true);
                // The spinner belongs to no screen; it covers (300, 220) to (309, 229) and is
                // drawn only while the manager is in async process.
                UIColorQuad spinner = new UIColorQuad { Width = 10, Height = 10, Color = Color.Blue, Position = new Vector2(300, 220), Visible = true };
                ui.SetAsyncProcessObject(spinner);
                ui.SetInAsyncProcess(true);
                Color[] px = TestScene.Frame(m_Fixture);
                Assert.Equal(Color.Red, px[15 * 320 + 15]);
                Assert.Equal(Color.Lime, px[15 * 320 + 175]);
                Assert.Equal(Color.Black, px[15 * 320 + 35]);
                Assert.Equal(Color.Blue, px[225 * 320 + 305]);
                // Each dot reads white, so it was drawn over the blue panel added before it.
                for (int i = 0; i < 20; i++) Assert.Equal(Color.White, px[54 * 320 + 5 * i]);

                ui.SetInAsyncProcess(false);
                sr.Hide();
                px = TestScene.Frame(m_Fixture, 1);
                // With async process off the spinner is gone, and the hidden right screen no
                // longer draws its lime quad.
                Assert.Equal(Color.Black, px[225 * 320 + 305]);
                Assert.Equal(Color.Black, px[15 * 320 + 175]);

                ui.SetAsyncProcessObject(null);
                sl.Close();
                sr.Close();
                TestFrame.Run(m_Fixture);
                TestFrame.RemovePlayers(m_Fixture.Engine, m_Fixture.Game, left, right);
            });
        }

        /// <summary>
        /// The screen polls GamePad.GetState itself, so a test cannot hold a button for the repeat
        /// delay; the stick halves of the default DPad mappings are fed built pad states.
        /// </summary>
        [Fact]
        public void LeftStickPastHalfwayCountsAsItsDPadDirectionOnly()
        {
            // 0.6 is past half travel; 0.7 times it, 0.42, is not.
            Vector2 stick = new Vector2(0f, 0.6f);
            int mapping = 4;
            // Only building the screen goes through the fixture; the mapping checks below need no
            // frame.
            Screen screen = m_Fixture.Run(() => new Screen());
            GamePadState past = new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            GamePadState short_ = new GamePadState(new GamePadThumbSticks(stick * 0.7f, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            GamePadState right = new GamePadState(new GamePadThumbSticks(Vector2.Zero, stick), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            // Of mappings 4 to 7 only 4 answers to the left stick pushed along positive Y.
            for (int i = 4; i <= 7; i++)
                Assert.Equal(i == mapping, screen.MappingDown(i, past));
            Assert.False(screen.MappingDown(mapping, short_));
            // The same deflection on the right stick does not count.
            Assert.False(screen.MappingDown(mapping, right));
        }
    }
}
