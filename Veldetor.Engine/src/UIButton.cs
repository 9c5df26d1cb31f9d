/*
 * A basic focusable, clickable button. Its property setters store the size, caption and enabled
 * state and call empty virtual hooks that subclasses override to react. SetFocus switches the
 * state between Normal and Focused, and Click invokes the OnClick delegate when one is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
    public class UIButton : UIObject
    {

        //
        // Variables
        //
        protected int    m_iWidth;
        protected int    m_iHeight;

        protected bool   m_bEnabled;
        protected string m_Caption;
        
        // Button state
        protected UIButtonState m_eState;


        //
        // Accessors
        //
        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                // EnableChanged fires only when the value actually changes.
                if ( m_bEnabled != value )
                {
                    m_bEnabled = value;
                    EnableChanged();
                }
            }
        }

        public string Caption
        {
            get { return m_Caption; }
            // Routed through SetCaption so a subclass can react to new text.
            set { SetCaption( value ); }
        }

        public UIButtonState State
        {
            get { return m_eState; }
        }

        public int Width
        {
            get { return m_iWidth; }
            set
            {
                // Unlike Enabled, this setter calls SizeChanged on every set, even when the value
                // is the same.
                m_iWidth = value;
                SizeChanged();
            }
        }

        public int Height
        {
            get { return m_iHeight; }
            set
            {
                m_iHeight = value;
                SizeChanged();
            }
        }

        // The method called when button has been clicked
        public OnClickDelegate OnClick { get; set; }


        //
        // Methods
        //
        public UIButton()
        {
            // A button starts enabled and unfocused, and its width, height and caption keep their
            // defaults of zero and null until set.
            m_bEnabled = true;
            m_eState = UIButtonState.Normal;
        }

        // set focus state
        public virtual void SetFocus(bool bFocused)
        {
            // Focus is shown as the Focused state. StateChanged fires only when the state differs.
            UIButtonState NewState = ( bFocused ? UIButtonState.Focused : UIButtonState.Normal );

            if ( NewState != m_eState )
            {
                m_eState = NewState;
                StateChanged();
            }
        }


        // click the button
        public virtual bool Click()
        {
            // call on click delegate
            if (OnClick != null)
                OnClick();

            // Always reports the click as handled, with or without a delegate, and Enabled is not
            // consulted here.
            return true;
        }


        //
        // Event methods
        //
        protected virtual void SetCaption( string newCaption )
        {
            m_Caption = newCaption;
        }

        /// <summary>
        /// These empty hooks are where a derived button reacts to size, enable or state changes.
        /// </summary>
        protected virtual void SizeChanged() {}
        protected virtual void EnableChanged() {}
        protected virtual void StateChanged() {}
    }
}
