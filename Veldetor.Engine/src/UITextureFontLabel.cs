/*
 * A UI label that draws text through a UITextureFont at its absolute position and then renders its
 * children. Each property setter acts only on a real change and calls a virtual hook. Text, Font,
 * Centered and Scale all lead to ScaleUpdated, which caches the scaled width in m_TextWidth. Color
 * calls ColorUpdated, which is empty here for subclasses to override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class UITextureFontLabel : UIObject
    {

        public UITextureFontLabel()
        {
            // Color.White differs from the field's default value, so this assignment runs
            // ColorUpdated. Because the hooks are virtual, a subclass override runs before the
            // subclass constructor body.
            Color = Color.White;
            Centered = false;
            Scale = Vector2.One;
        }

        public override void Render ( SpriteBatch batch )
        {
            if(Font != null && Text != null)
            {
                // Coordinates are truncated to whole pixels before drawing. Nothing is drawn when
                // Font or Text is null, but the children still render.
                Vector2 absolutePosition = AbsolutePosition;
                if(Centered)
                {
                    Font.WriteTextCentered ( (int)absolutePosition.X , (int)( absolutePosition.Y ) , Text , Color, Scale );
                }
                else
                {
                    Font.WriteText ( (int)absolutePosition.X , (int)( absolutePosition.Y ) , Text , Color, Scale );
                }
            }
            
            // The batch is used only for the children; the label's own text is drawn by the font
            // calls above.
            base.Render ( batch );
        }

        public Color Color 
        { 
            get 
            { 
                return m_Color; 
            } 
            set 
            {
                if(m_Color != value)
                {
                    m_Color = value;
                    ColorUpdated ();
                }
                
            }
        }
        public UITextureFont Font
        {
            get 
            { 
                return m_Font; 
            } 
            set 
            {
                if (m_Font != value)
                {
                    m_Font = value;
                    TextUpdated ();
                }
                
            }
        }

        public bool Centered
        {
            get
            {
                return m_bCentered;
            }
            set
            {
                if(value != m_bCentered)
                {
                    m_bCentered = value;
                    ScaleUpdated ();
                }
            }
        }
        public string Text 
        { 
            get 
            { 
                return m_Text; 
            } 
            set 
            {
                if (m_Text != value)
                {
                    m_Text = value;
                    TextUpdated ();
                }
                
            }
        }

        public Vector2 Scale 
        {
            get
            {
                return m_Scale;
            }
            set
            {
                if(m_Scale != value)
                {
                    m_Scale = value;
                    ScaleUpdated ();
                }
            }
        }

        public float TextWidth
        {
            get
            {
                return m_TextWidth;
            }
        }

        protected virtual void TextUpdated()
        {
            ScaleUpdated ();
        }

        protected virtual void ColorUpdated()
        {

        }

        protected virtual void ScaleUpdated()
        {
            // With no text or font the width is 0. Otherwise, for example, a font width of 20 with
            // Scale.X of 2 gives TextWidth 40; Scale.Y is not used.
            if(m_Text == null || m_Font == null)
            {
                m_TextWidth = 0.0f;
                return;
            }

            m_TextWidth = Font.GetTextWidth ( Text ) * Scale.X;
        }

        

        protected bool m_bCentered;
        protected Color m_Color;
        protected UITextureFont m_Font;
        protected string m_Text;
        protected Vector2 m_Scale;
        protected float m_TextWidth;
    }
}
