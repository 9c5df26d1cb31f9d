using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Veldetor.Engine
{
    public class UILabel : UIObject
    {
        // the displayed color
        public Color Color { get; set; }

        // The font
        public SpriteFont Font
        {
            get { return m_Font; }
            set
            {
                if (m_Font != value)
                {
                    m_Font = value;
                    TextUpdated();
                }
            }
        }

        // Centered labels
        public bool Centered { get; set; }


        //
        // Variables
        //
        
        // The text this label is displaying
        protected string m_Text;

        // The size of the current text to be displayed
        protected Vector2 m_TextSize;
        
        // The font
        protected SpriteFont m_Font;


        //
        // Accessors
        //
        public string Text
        {
            get { return m_Text; }
            set
            {
                m_Text = value;
                TextUpdated();
            }
        }


        //
        // Methods
        //
        public UILabel()
        {
            Color = Color.White;
            Centered = false;
        }


        public override void Render( SpriteBatch batch )
        {
            Vector2 DrawLocation = this.AbsolutePosition;

            // Falls back to the engine font when none is set.
            SpriteFont FinalFont = ( Font != null ) ? Font : Engine.Instance.DefaultFont;

            // offset if needed
            if (Centered)
            {
                // Centering uses the measured size. For example, a 100x20 text drawn at (200,50)
                // starts at (150,40).
                DrawLocation -= m_TextSize * 0.5f;
            }

            batch.DrawString( FinalFont, this.Text, DrawLocation, this.Color );

            base.Render( batch );
        }


        protected virtual void TextUpdated()
        {
            // Measured with the font Render draws with, the engine font when none is set. No text
            // measures zero.
            SpriteFont font = ( m_Font != null ) ? m_Font : Engine.Instance.DefaultFont;
            m_TextSize = m_Text != null ? font.MeasureString( m_Text ) : Vector2.Zero;
        }
    }
}
