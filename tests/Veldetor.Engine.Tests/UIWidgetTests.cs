/*
 * Exercises button lists, data grids, labels and world-anchored 3D UI objects, some on a live
 * screen with rendered frames and some by calling Update directly. The helpers build buttons of
 * heights 20, 21, 22 and list every focused index, so each step can check that exactly one button
 * holds focus. The checks pin down the 2-pixel stacking gap, how focus moves, wraps, clamps or is
 * repaired after removals, and how a 3D anchor tracks its world point.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Veldetor.UI;
using Xunit;

namespace Veldetor.Engine.Tests
{
    [Collection("Engine")]
    public class UIWidgetTests
    {
        private readonly EngineFixture m_Fixture;
        public UIWidgetTests(EngineFixture fixture) { m_Fixture = fixture; }

        private class Row : UIDataRow
        {
            /// <summary>
            /// Height 20 gives a fixed row pitch; an unfilled row counts as empty and focus skips
            /// it.
            /// </summary>
            public Row(bool filled) { m_bIsEmpty = !filled; Height = 20; }
        }

        private static UIButtonList List(int count, out UIButton[] buttons)
        {
            UIButtonList list = new UIButtonList();
            // Heights grow by one per button so the stacked positions reveal both the heights and
            // the gap between them.
            buttons = Enumerable.Range(0, count).Select(i => new UIButton { Height = 20 + i }).ToArray();
            foreach (UIButton b in buttons) list.AddButton(b);
            return list;
        }

        private static int[] FocusedOnes(UIButton[] buttons)
        {
            // Returns every focused index, not just the first, so a stale focus left on a second
            // button would show up.
            return Enumerable.Range(0, buttons.Length).Where(i => buttons[i].State == UIButtonState.Focused).ToArray();
        }

        [Fact]
        public void ButtonListOnAScreenLaysOutFocusesAndClicks()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                LocalPlayer player = TestFrame.AddPlayer(e, PlayerIndex.One, e.CreateWorld());
                UIBaseScreen screen = e.UIManager.OpenScreen(typeof(UIBaseScreen));
                UIButtonList list = List(3, out UIButton[] buttons);
                int clicked = -1;
                buttons[1].OnClick = () => clicked = 1;
                screen.AddUIObject(list, new Vector2(10, 10), true);
                TestFrame.Run(m_Fixture);

                // A gap of 2 pixels: 0, then 20 + 2 = 22, then 22 + 21 + 2 = 45; under the list's
                // (10, 10) that puts button 2 at (10, 55).
                Assert.Equal(new[] { 0f, 22f, 45f }, buttons.Select(b => b.Position.Y));
                Assert.Equal(new Vector2(10, 55), buttons[2].AbsolutePosition);
                Assert.Equal(new[] { 0 }, FocusedOnes(buttons));
                Assert.True(list.NavigateNextElement());
                TestFrame.Run(m_Fixture);
                Assert.Equal(new[] { 1 }, FocusedOnes(buttons));
                // The handler fires at once, with no frame in between.
                Assert.True(list.ClickFocusedElement());
                Assert.Equal(1, clicked);

                // A label given its font before its text, centred on (200, 120).
                UILabel label = new UILabel { Font = e.DefaultFont, Centered = true };
                label.Text = "Centred";
                screen.AddUIObject(label, new Vector2(200, 120), true);
                TestFrame.Run(m_Fixture);
                Color[] pixels = TestFrame.Pixels(m_Fixture.Game);
                // A centred label reaches left of its anchor, so the area x 170 to 199, y 110 to
                // 129 must hold some drawn text.
                Assert.True(TestFrame.Any(pixels, new Rectangle(170, 110, 30, 20), c => c != Color.Black));

                screen.Close();
                TestFrame.RemovePlayers(e, m_Fixture.Game, player);
            });
        }

        [Fact]
        public void ButtonListFocusCyclesOrClampsAndSurvivesRemovals()
        {
            UIButtonList list = List(3, out UIButton[] b);
            // By default previous from index 0 wraps to the last button and next from the last
            // wraps to 0; each move shows after Update.
            list.Update(0f);
            list.NavigatePrevElement();
            list.Update(0f);
            Assert.Equal(2, list.FocusedIndex);
            list.NavigateNextElement();
            list.Update(0f);
            Assert.Equal(new[] { 0 }, FocusedOnes(b));

            // With cycling off both ends clamp: previous stays at 0 and next stays at 2.
            list.CycleFocus = false;
            list.NavigatePrevElement();
            list.Update(0f);
            Assert.Equal(0, list.FocusedIndex);
            list.FocusedIndex = 2;
            list.NavigateNextElement();
            list.Update(0f);
            Assert.Equal(new[] { 2 }, FocusedOnes(b));

            // Removing the focused last button moves focus to the new last one and returns the
            // removed button to Normal.
            list.RemoveButtonAt(2);
            list.Update(0f);
            Assert.Same(b[1], list.Focused);
            Assert.Equal(new[] { 1 }, FocusedOnes(b));
            Assert.Equal(UIButtonState.Normal, b[2].State);

            list.AddButton(b[2]);
            list.AddButton(new UIButton());
            // Removing an earlier button shifts indices, yet focus stays on b[1], which now sits
            // at 0 with b[2] at 21 + 2 = 23.
            list.RemoveButtonAt(0);
            list.Update(0f);
            Assert.Same(b[1], list.Focused);
            Assert.Equal(new[] { 1 }, FocusedOnes(b));
            Assert.Equal(new[] { 0f, 23f }, new[] { b[1].Position.Y, b[2].Position.Y });

            // Setting -1 clears focus at once, without an Update.
            list.FocusedIndex = -1;
            Assert.Null(list.Focused);
            Assert.Empty(FocusedOnes(b));

            UIButtonList fresh = List(2, out UIButton[] c);
            // Removing index 0 before any Update still ends with the remaining button focused.
            fresh.RemoveButtonAt(0);
            fresh.Update(0f);
            Assert.Same(c[1], fresh.Focused);

            // With focus disabled nothing stays focused, and navigation and clicks report false.
            list.FocusEnabled = false;
            list.Update(0f);
            Assert.Empty(FocusedOnes(b));
            Assert.Null(list.Focused);
            Assert.False(list.NavigateNextElement());
            Assert.False(list.ClickFocusedElement());
        }

        [Fact]
        public void DataGridStacksRowsUnderItsHeaderAndFocusesOnlyFilledRows()
        {
            UIDataGrid grid = new UIDataGrid();
            grid.SetHeader(new Row(false) { Height = 30 });
            Row[] rows = { new Row(false), new Row(true), new Row(true), new Row(false) };
            foreach (Row r in rows) grid.AddRow(r);
            int clicks = 0;
            rows[2].OnClick = () => clicks++;
            grid.Update(0f);

            // Header 30 plus the 2-pixel gap puts the first row at 32, and each 20-pixel row adds
            // 22.
            Assert.Equal(new[] { 32f, 54f, 76f, 98f }, rows.Select(r => r.Position.Y));
            // Row 0 is empty, so focus starts on the first filled row, 1; next reaches 2, then
            // fails at empty row 3, and previous likewise fails past row 1.
            Assert.Equal(1, grid.FocusedIndex);
            Assert.True(rows[1].IsFocused);
            Assert.True(grid.NavigateNextElement());
            Assert.False(rows[1].IsFocused);
            Assert.False(grid.NavigateNextElement());
            Assert.True(grid.NavigatePrevElement());
            Assert.False(grid.NavigatePrevElement());
            grid.FocusedIndex = 2;
            Assert.True(grid.ClickFocusedRow());
            Assert.Equal(1, clicks);

            // After ClearData nothing is focused, the index is -1 and a click does nothing.
            grid.ClearData();
            grid.Update(0f);
            Assert.Equal(-1, grid.FocusedIndex);
            Assert.DoesNotContain(rows, r => r.IsFocused);
            Assert.False(grid.ClickFocusedRow());
        }

        [Fact]
        public void Object3DOnAScreenFollowsItsWorldPointAndHidesBehindTheCamera()
        {
            m_Fixture.Run(() =>
            {
                Engine e = m_Fixture.Engine;
                World world = e.CreateWorld();
                LocalPlayer player = TestFrame.AddPlayer(e, PlayerIndex.One, world);
                PlayerController pc = new PlayerController();
                player.SetPlayerController(pc);
                world.AddActor(pc);
                UIBaseScreen screen = pc.OpenScreen(typeof(UIBaseScreen));
                UIObject3D marker = new UIObject3D { Location = new Vector3(0, 0, -10) };
                marker.AddChildObject(new UIColorQuad { Width = 6, Height = 6, Centered = true, Color = Color.Red, Visible = true });
                screen.AddUIObject(marker, Vector2.Zero, true);
                Color[] px = TestScene.Frame(m_Fixture);
                // A point 10 units along -Z projects to the frame centre, (160, 120).
                Assert.Equal(Color.Red, px[120 * 320 + 160]);

                // Shifting the point 2.76 along X moves the drawing 80 pixels, to x 240, and the
                // marker's Position follows it.
                marker.Location = new Vector3(5.52f / 2, 0, -10);
                px = TestScene.Frame(m_Fixture, 1);
                Assert.Equal(Color.Black, px[120 * 320 + 160]);
                Assert.Equal(Color.Red, px[120 * 320 + 240]);
                Assert.Equal(240f, marker.Position.X, 0);

                // The same point behind the camera draws nothing at all.
                marker.Location = new Vector3(5.52f / 2, 0, 10);
                px = TestScene.Frame(m_Fixture, 1);
                Assert.DoesNotContain(px, c => c == Color.Red);

                screen.Close();
                TestFrame.RemovePlayers(e, m_Fixture.Game, player);
            });
        }
    }
}
