/*
 * Lays buttons out in a vertical column and tracks which one has focus. Changes are deferred:
 * adding, removing or respacing only raises m_bRebuildLayout, and navigation only writes the
 * pending index m_iNewFocusedButton. Update then rebuilds the layout, and UpdateFocus moves focus
 * from m_iFocusedButton to the pending index by calling SetFocus on both buttons. FocusedIndex
 * applies focus at once, and RemoveButtonAt unfocuses a removed focused button directly. An index
 * of -1 means no button is focused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Veldetor.Engine;


namespace Veldetor.UI
{
    public class UIButtonList : UIObject
    {
        public int ButtonSpacing
        {
            get { return m_iButtonSpacing; }
            set 
            { 
                m_iButtonSpacing = value;
                // The new spacing takes effect on the next Update that has at least one button.
                m_bRebuildLayout = true;
            }
        }

        public int FocusedIndex
        {
            get { return m_iFocusedButton; }
            set 
            { 
                // -1 clears the focus. Not range-checked otherwise; an index outside the list throws
                // in UpdateFocus.
                m_iNewFocusedButton = value;
                // Applied at once rather than on the next Update, so Focused reflects it
                // immediately while focus is enabled.
                UpdateFocus();
            }
        }

        public int ButtonCount { get { return m_Buttons.Count; } }
        public UIButton Focused
        {
            get 
            {
                // Returns null while focus is disabled or before any focus is applied, even if a
                // pending index exists.
                if (!FocusEnabled || m_iFocusedButton == -1)
                    return null;

                return m_Buttons[m_iFocusedButton]; 
            }
        }





        /// <summary>
        /// When true, navigation wraps past either end; when false it stops at the first or last
        /// button.
        /// </summary>
        public bool CycleFocus;
        public bool FocusEnabled;

        protected bool m_bRebuildLayout;
        protected int m_iButtonSpacing;
        /// <summary>
        /// m_iFocusedButton is the button that currently has focus; m_iNewFocusedButton is the
        /// requested one that UpdateFocus applies.
        /// </summary>
        protected int m_iFocusedButton, m_iNewFocusedButton;
        protected List<UIButton> m_Buttons;



        public UIButtonList()
        {
            FocusEnabled = true;
            m_bRebuildLayout = false;

            m_Buttons = new List<UIButton>();

            // Set through the property, which raises m_bRebuildLayout again after it was set false
            // above, so the first Update lays the buttons out.
            ButtonSpacing = 2;
            CycleFocus = true;
            m_iFocusedButton = -1;
            // A pending index of 0 makes the first Update with buttons focus the first button.
            m_iNewFocusedButton = 0;
        }

        public void AddButton(UIButton newButton)
        {
            m_Buttons.Add(newButton);
            AddChildObject(newButton);
            m_bRebuildLayout = true;
        }

        public void RemoveButtonAt(int index)
        {
            if (index >= 0 && index < m_Buttons.Count)
            {
                // The removed button loses focus before it is detached from the list.
                if (index == m_iFocusedButton)
                {
                    m_Buttons[m_iFocusedButton].SetFocus(false);
                }

                RemoveChildObject(m_Buttons[index]);
                m_Buttons.RemoveAt(index);
                m_bRebuildLayout = true;


                // Reset focus
                if (m_Buttons.Count == 0 || !FocusEnabled)
                {
                    m_iFocusedButton = -1;
                    m_iNewFocusedButton = 0;
                }
                else
                {
                    // Refocus with a new button now; a removal before the focused one shifts it down.
                    // With no focus applied yet, the pending request is kept the same way.
                    int iFocused = (m_iFocusedButton != -1) ? m_iFocusedButton : m_iNewFocusedButton;
                    // Example: with five buttons and focus on 3, removing 1 leaves four and
                    // requests 2; removing 4 requests 3; removing 3 itself also requests 3, now
                    // the button that followed it.
                    m_iNewFocusedButton = Math.Min(index < iFocused ? iFocused - 1 : iFocused, m_Buttons.Count - 1);
                    // With -1 here UpdateFocus always sees a change and calls SetFocus(true) on
                    // the requested button, even when its index is the old one.
                    m_iFocusedButton = -1;
                }
            }
        }

        public override void Update(float fDeltaSeconds)
        {
            base.Update(fDeltaSeconds);

            // With no buttons both layout and focus wait, so a pending index survives until a
            // button is added.
            if (m_Buttons.Count > 0)
            {
                if (m_bRebuildLayout)
                {
                    BuildLayout();
                    m_bRebuildLayout = false;
                }

                UpdateFocus();
            }
        }

        public bool NavigateNextElement()
        {
            if (FocusEnabled && m_Buttons.Count > 0)
            {
                // Steps from the applied focus, so -1 becomes 0. Example: three buttons with focus
                // on 2 give 3 % 3 = 0 when cycling, otherwise 2.
                m_iNewFocusedButton = m_iFocusedButton + 1;

                if (CycleFocus)
                    m_iNewFocusedButton %= m_Buttons.Count;
                else
                    m_iNewFocusedButton = Math.Min(m_iNewFocusedButton, m_Buttons.Count - 1);
                return true;
            }

            return false;
        }

        public bool NavigatePrevElement()
        {
            if (FocusEnabled && m_Buttons.Count > 0)
            {
                // Steps from the pending index, not the applied one; below 0 it wraps to the last
                // button or stops at 0.
                m_iNewFocusedButton--;

                if (m_iNewFocusedButton < 0)
                {
                    m_iNewFocusedButton = (CycleFocus ? m_Buttons.Count - 1 : 0);
                }
                return true;
            }

            return false;
        }

        public bool ClickFocusedElement()
        {
            if (m_iFocusedButton != -1 && m_Buttons.Count > 0)
            {
                // Returns whatever the focused button's Click reports.
                return m_Buttons[m_iFocusedButton].Click();
            }
            return false;
        }

        public UIButton GetButtonAt(int index) { return m_Buttons[index]; }

        protected void BuildLayout()
        {
            Vector2 currentPosition = Vector2.Zero;

            foreach (var button in m_Buttons)
            {
                //
                // Position the buttons automatically in a vertical list.
                //
                button.Position = currentPosition;
                // Each button sits below the previous one's height plus spacing: heights of 20
                // with spacing 2 give y of 0, 22 and 44.
                currentPosition += new Vector2(0.0f, button.Height + m_iButtonSpacing);
            }
        }

        protected void UpdateFocus()
        {
            if (FocusEnabled)
            {
                // Only a changed index triggers SetFocus, so steady focus makes no calls on any
                // button.
                if (m_iNewFocusedButton != m_iFocusedButton)
                {
                    if (m_iFocusedButton != -1)
                    {
                        m_Buttons[m_iFocusedButton].SetFocus(false);
                    }

                    m_iFocusedButton = m_iNewFocusedButton;
                    if (m_iFocusedButton != -1)
                    {
                        m_Buttons[m_iFocusedButton].SetFocus(true);
                    }
                }
            }
            else if (m_iFocusedButton != -1)
            {
                // With focus disabled the focused button is unfocused and the index cleared, while
                // the pending index is kept for when focus is enabled again.
                m_Buttons[m_iFocusedButton].SetFocus(false);
                m_iFocusedButton = -1;
            }
        }
    } // endclass UIButtonList

} // endns Veldetor.UI
