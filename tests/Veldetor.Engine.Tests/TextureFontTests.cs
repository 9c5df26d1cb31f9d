/*
 * Checks a texture font end to end: a subclass with a fixed glyph table is registered with the UI
 * manager, drawn by a label and read back from the frame, whose pixels are indexed as rows of 320,
 * and is also measured, wrapped and hit-tested directly.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    /// <summary>
    /// xUnit runs classes of one collection one after another, never in parallel with each other.
    /// </summary>
    [Collection("Engine")]
    public class TextureFontTests
    {
        private readonly EngineFixture m_Fixture;
        public TextureFontTests(EngineFixture fixture) { m_Fixture = fixture; }

        /// <summary>
        /// Every glyph 10x12 except 'i', 5x12, all cut from a white texture (Name lower-cases the path, so it must be a lower-case asset here).
        /// </summary>
        private class BlockFont : UITextureFont
        {
            public BlockFont() : base(new Name("textures/noise"), 14, 2)
            {
                // The table starts at character 32, so 96 entries cover codes 32 to 127 and 'i'
                // sits at 'i' - 32.
                CharRects = new Rectangle[96];
                for (int i = 0; i < CharRects.Length; i++) CharRects[i] = new Rectangle(0, 0, 10, 12);
                CharRects['i' - 32] = new Rectangle(0, 0, 5, 12);
            }
        }

        [Fact]
        public void LabelWritesGlyphsThroughTheRegisteredFont()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                LocalPlayer player = TestFrame.AddPlayer(e, PlayerIndex.One, e.CreateWorld());
                BlockFont font = new BlockFont();
                e.UIManager.RegisterTextureFont(9, font);
                UIBaseScreen screen = e.UIManager.OpenScreen(typeof(UIBaseScreen));
                UITextureFontLabel label = new UITextureFontLabel { Font = e.UIManager.GetTextureFont(9), Text = "Ai", Color = Color.Red };
                screen.AddUIObject(label, new Vector2(20, 50), true);
                Color[] px = TestScene.Frame(m_Fixture);

                // 11 is 8 for 'A' plus 3 for 'i': each glyph is expected to advance two pixels
                // less than its rectangle's width.
                Assert.Equal(11f, label.TextWidth);
                // 'A' covers x 20 to 29, 'i' starts at 28 after A's 8-pixel advance and ends at
                // 32, and both fill y 48 to 59, two rows above the label's y of 50; one pixel past
                // each edge must stay black.
                foreach (Point p in new[] { new Point(20, 48), new Point(29, 59), new Point(32, 48) })
                    Assert.Equal(Color.Red, px[p.Y * 320 + p.X]);
                foreach (Point p in new[] { new Point(19, 50), new Point(20, 47), new Point(20, 60), new Point(33, 50) })
                    Assert.Equal(Color.Black, px[p.Y * 320 + p.X]);

                label.Visible = false;
                px = TestScene.Frame(m_Fixture, 1);
                Assert.Equal(Color.Black, px[50 * 320 + 25]);

                screen.Close();
                TestFrame.RemovePlayers(e, m_Fixture.Game, player);
            });
        }

        [Fact]
        public void FontMeasuresWrapsAndHitTestsText()
        {
            m_Fixture.Run(() =>
            {
                BlockFont font = new BlockFont();
                Assert.Equal(12, font.Height);
                Assert.Equal(8 + 3 + 8, font.GetTextWidth("Ai\tB\u00ff"));

                // Space advances 8 like the letters, so "aa bb" (40) fits in 45 while adding " cc"
                // would not; a word too long for the width is cut after 5 letters (40), and empty
                // text still yields one empty line.
                Assert.Equal(new List<string> { "aa bb", "cc" }, font.SplitText("aa bb cc", 45));
                Assert.Equal(new List<string> { "aa", "bbbb" }, font.SplitText("aa bbbb", 45));
                Assert.Equal(new List<string> { "aaaaa", "aa" }, font.SplitText("aaaaaaa", 45));
                Assert.Equal(new List<string> { "" }, font.SplitText("", 45));

                // The expected box is 16 times 2 wide and 12 high: uncentred it spans x 100 to
                // 131, so 132 misses; centred it starts at (84, 94), so 83 misses.
                Assert.True(font.IsMouseOverText(100, 100, "AB", new Vector2(2, 1), false, new Vector2(131, 111)));
                Assert.False(font.IsMouseOverText(100, 100, "AB", new Vector2(2, 1), false, new Vector2(132, 105)));
                Assert.True(font.IsMouseOverText(100, 100, "AB", new Vector2(2, 1), true, new Vector2(84, 94)));
                Assert.False(font.IsMouseOverText(100, 100, "AB", new Vector2(2, 1), true, new Vector2(83, 94)));
                font.Dispose();
            });
        }
    }
}
