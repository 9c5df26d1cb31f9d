/*
 * Bitmap font drawn from a texture whose glyph rectangles in CharRects are indexed by character
 * code minus 32. WriteText and WriteTextCentered only queue strings with position, color and
 * scale. WriteAll, given a SpriteBatch, draws the whole queue and clears it, so text must be
 * queued again before each WriteAll call. Measuring, wrapping, hit testing and drawing all advance
 * by glyph width minus 2. The font texture is taken from the engine in the constructor and
 * released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class UITextureFont : IDisposable
    {
        protected int m_FontHeight;
        /// <summary>
        /// Rows subtracted from the font height in Height and used to lift each glyph when drawing.
        /// </summary>
        protected int m_SubRenderHeight;
        protected TextureResource m_FontTexture;

        protected List<FontToRender> m_remTexts;

        public int Height {
            // Example: a font height of 20 with a sub-render height of 4 gives a line height of
            // 16.
            get { return m_FontHeight - m_SubRenderHeight; }
        }

        protected Rectangle[] CharRects;
        #region Constructors
        public UITextureFont(Name fontTexture, int fontHeight, int subRenderHeight)
        {
            m_FontHeight = fontHeight;
            m_SubRenderHeight = subRenderHeight;
            m_remTexts = new List<FontToRender>();

            m_FontTexture = Engine.Instance.GetTexture(fontTexture);
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_FontTexture != null)
            {
                Engine.Instance.ReleaseTexture(m_FontTexture);
                m_FontTexture = null;
            }
        }

        public void WriteText(int x, int y, string text, Color color)
        {
            m_remTexts.Add(new FontToRender(x, y, text, color));
        }

        public void WriteText(int x, int y, string text, Color color, Vector2 scale)
        {
            m_remTexts.Add(new FontToRender(x, y, text, color, scale));
        }

        public void WriteTextCentered(int x, int y, string text, Color color, Vector2 scale)
        {
            int textWidth = GetTextWidth(text);
            // Centers on both axes using the scaled size: a 100-pixel-wide string at scale 1 with
            // line height 16, placed at (200, 50), is queued at (150, 42).
            m_remTexts.Add(new FontToRender(x - (int)Math.Round(textWidth * scale.X / 2), 
                y - (int)Math.Round(Height * scale.Y / 2), text, color, scale));
        }

        public int GetTextWidth(string text)
        {
            int theWidth = 0;
            char[] CharArray = text.ToCharArray();
            // Iterating chars as int yields their character codes; codes below 32 or past the end
            // of the table add nothing.
            foreach(int i in CharArray)
            {
                if(i >= 32 && i - 32 < CharRects.Length)
                {
                    // The advance is two pixels less than the glyph rectangle, so neighbouring
                    // glyphs overlap by that much when drawn.
                    theWidth += (CharRects[i - 32].Width - 2);
                }
            }
            return theWidth;
        }

        /// <summary>
        /// Wraps text greedily at spaces into lines narrower than maxWidth (the test is strict).
        /// Line and WordWidth hold the committed part of the current line; Word and AddedWidth hold
        /// the pending word, including its leading space. Empty text returns one empty line, since
        /// the final line is always added.
        /// </summary>
        public List<string> SplitText(string text, int maxWidth)
        {
            List<string> Lines = new List<string>();
            int WordWidth = 0;
            int AddedWidth = 0;
            string Line = "";
            string Word = "";
            for(int i = 0; i < text.Length; i++)
            {
                string Char = text.Substring(i, 1);
                int CharWidth = GetTextWidth(Char);
                //  Does the Char fit?
                if((WordWidth + AddedWidth + CharWidth) < maxWidth)
                {
                    // Is it the end of a word?
                    if(Char == " ")
                    {
                        // Yes, add the word to the line
                        Line += Word;
                        WordWidth += AddedWidth;

                        // Start a new word
                        AddedWidth = CharWidth;
                        // The space stays at the front of the pending word, so it is output only
                        // if that word ends up on the same line.
                        Word = " ";
                    }
                    else
                    {
                        // No, add the char to the word
                        Word += Char;
                        AddedWidth += CharWidth;
                    }
                }
                else
                {
                    // Char doesn't fit on line
                    if(Char == " ")
                    {
                        // A space that would overflow ends the line with the pending word and is
                        // itself dropped.
                        Lines.Add(Line + Word);
                        Line = "";
                        WordWidth = 0;
                        AddedWidth = 0;
                        Word = "";
                    }
                    // If line has length add it to the strings
                    else if(WordWidth > 0)
                    {
                        // Add word to line
                        Lines.Add(Line);
                        // The committed line has just been emitted; the pending word carries over
                        // to start the next line, minus its leading space.
                        Line = "";
                        WordWidth = 0;

                        // Remove beginning space
                        if(AddedWidth > 0 && Word.Substring(0, 1) == " ")
                        {
                            Word = Word.Substring(1);
                            AddedWidth -= GetTextWidth(" ");
                        }
                        Word += Char;
                        AddedWidth += CharWidth;
                    }
                    else
                    {
                        // Add partial word of new line
                        Lines.Add(Word);
                        // A single word wider than maxWidth is broken here: the part that fit
                        // becomes its own line and the overflowing character starts the rest.
                        Word = Char;
                        AddedWidth = CharWidth;
                    }
                }
            }

            // Add final line
            Lines.Add(Line + Word);

            return Lines;
        }

        public bool IsMouseOverText(int x, int y, string text, Vector2 scale, bool bCentered, Vector2 mousePos)
        {
            // The hit box uses the scaled width and height; when centered it is shifted back by
            // half of each, rounding down, so a width of 101 moves it left by 50.
            int Width = (int)Math.Round(GetTextWidth(text) * scale.X);
            int Height = (int)Math.Round(this.Height * scale.Y);
            Rectangle textRect = new Rectangle(x, y, Width, Height);
            if(bCentered)
            {
                textRect.X -= (Width >> 1);
                textRect.Y -= (Height >> 1);
            }
            // Mouse coordinates are truncated to integers before the test.
            return textRect.Contains(new Point((int)mousePos.X, (int)mousePos.Y));
        }

        internal void WriteAll(SpriteBatch spriteBatch)
        {
            if (m_remTexts.Count == 0)
                return;

            for(int j = 0; j < m_remTexts.Count; j++)
            {
                FontToRender theRender = m_remTexts[j];
                int x = theRender.x;
                int y = theRender.y;
                Color Color = theRender.color;
                char[] CharArray = theRender.text.ToCharArray();
                foreach(int i in CharArray)
                {
                    if(i >= 32 && i - 32 < CharRects.Length)
                    {
                        Rectangle theRect = CharRects[i - 32];
                        // The source rectangle is moved 3 pixels down in the texture before
                        // sampling, while the destination is lifted by the sub-render height.
                        theRect.Y += 3;
                        Rectangle render = new Rectangle(x, y - m_SubRenderHeight, theRect.Width, theRect.Height);
                        render.Width = (int)Math.Round(render.Width * theRender.scale.X);
                        render.Height = (int)Math.Round(render.Height * theRender.scale.Y);
                        spriteBatch.Draw((Texture2D)m_FontTexture.Texture, render, theRect, Color);
                        int theWidth = CharRects[i - 32].Width - 2;
                        // Each glyph's advance is scaled and rounded on its own, so rounding can
                        // add up over long strings at non-unit scales.
                        x += (int)Math.Round(theWidth * theRender.scale.X);
                    }
                }
            }
            // The queue is emptied after drawing, so each queued string is drawn once.
            m_remTexts.Clear();
        }

        /// <summary>
        /// One queued draw request; the shorter constructor uses a scale of one.
        /// </summary>
        protected class FontToRender
        {
            public int x;
            public int y;
            public string text;
            public Color color;
            public Vector2 scale;
            public FontToRender(int setX, int setY, string setText, Color setColor)
            {
                x = setX;
                y = setY;
                text = setText;
                color = setColor;
                scale = Vector2.One;
            }

            public FontToRender(int setX, int setY, string setText, Color setColor, Vector2 setScale)
            {
                x = setX;
                y = setY;
                text = setText;
                color = setColor;
                scale = setScale;
            }
        }
    }
}
