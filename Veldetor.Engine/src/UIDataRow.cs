using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
    /// <summary>
    /// A list entry. It starts empty, and subclasses are expected to clear m_bIsEmpty once they
    /// hold data.
    /// </summary>
    public class UIDataRow : UIObject
    {
        // our width in pixels
        public int Width;

        // our height in pixels
        public int Height;

        // true if we are empty
        protected bool m_bIsEmpty;

        // is this row focused ?
        protected bool m_bIsFocused;

        // is this row empty ?
        public bool IsEmpty
        {
            get { return m_bIsEmpty; }
        }

        // Is this row focused ?
        public bool IsFocused
        {
            get { return m_bIsFocused; }
        }

        // The method called when row has been clicked
        public OnClickDelegate OnClick { get; set; }


        public UIDataRow()
        {
            m_bIsEmpty = true;
        }


        /// <summary>
        /// Will clear the current row (marks it as empty and removes its focus)
        /// </summary>
        public virtual void Empty()
        {
            this.m_bIsEmpty = true;
            // An empty row must never stay focused, so emptying also drops the focus.
            this.SetFocus( false );
        }


        /// <summary>
        /// Changes focused state for this row
        /// </summary>
        /// <param name="bFocus"></param>
        public virtual void SetFocus( bool bFocus )
        {
            m_bIsFocused = bFocus;
        }


        /// <summary>
        /// This method is called when row has been clicked.
        /// </summary>
        public virtual bool Click()
        {
            // call on click delegate
            if (OnClick != null)
                OnClick();

            // Always returns true, even with no delegate.
            return true;
        }
    }
}
