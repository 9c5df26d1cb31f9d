/*
 * Base screen that holds flat and 3D widgets, polls one gamepad to call virtual button handlers,
 * and draws its widgets. The constructor builds the default input table. In that table each
 * SInputMapping links buttons and thumbstick thresholds to a handler, and the m_InputState array
 * at the same index tracks hold time for auto-repeat. Open binds the LocalPlayer whose PlayerIndex
 * UpdateInput reads, so input is only processed between Open and Close and while focus is set.
 * Each frame, Render depth-sorts the visible 3D widgets from far to near, then draws the flat
 * widgets over them.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Veldetor.Engine
{
    /// <summary>
    /// Base user interface screen,
    /// Contain all user widgets.
    /// </summary>
    public class UIBaseScreen
    {     
        #region Members

        /// <summary>
        /// Set by Open and cleared by Close; UpdateInput reads its PlayerIndex with no null check.
        /// </summary>
        protected LocalPlayer m_LocalPlayer;

        /// <summary>
        /// Set by Close and reported by IsPendingClose; on its own it stops neither Update nor
        /// Render.
        /// </summary>
        protected bool m_bClosed;
        protected bool m_bVisible;
        /// <summary>
        /// The gamepad is polled only while this is true, and SetFocus changes it only on a real
        /// transition.
        /// </summary>
        protected bool m_bHasFocus;

        /// <summary>
        /// Flat widgets: updated every frame and drawn after all 3D widgets.
        /// </summary>
        protected List<UIObject> m_UIObjects;
        /// <summary>
        /// 3D widgets are kept apart so Render can depth-sort them; AddUIObject picks the list by
        /// runtime type.
        /// </summary>
        protected List<UIObject3D> m_UIObjects3D;

        /// <summary>
        /// Pairs a 3D widget with its projected Z for the per-frame sort.
        /// </summary>
        protected struct SSortedObj3D
        {
            internal UIObject3D Object;
            internal float ZValue;
        }
        /// <summary>
        /// Scratch list reused by Render; it is emptied at the end of each Render.
        /// </summary>
        protected List<SSortedObj3D> m_SortedObjects;

        /// <summary>
        /// Treats one thumbstick axis as a digital button.
        /// </summary>
        protected struct SThumbStick
        {
            public bool bLeftThumbstick;
            public int iAxis;
            public float fThreshold;

            public SThumbStick(bool _bLeftStick, int _axis, float _threshold)
            {
                bLeftThumbstick = _bLeftStick;
                iAxis = _axis;
                fThreshold = _threshold;
            }

            /// <summary>
            /// The sign of the threshold picks the direction. A negative threshold counts as down
            /// when the axis is below it, and any other threshold when the axis is above it.
            /// Example: with -0.5, a Y of -0.7 is down and -0.3 is not.
            /// </summary>
            public bool IsDown(ref GamePadState state)
            {
                Vector2 thumbstick = bLeftThumbstick ? state.ThumbSticks.Left : state.ThumbSticks.Right;
                // An iAxis of 0 selects X; any other value selects Y.
                float fValue = iAxis == 0 ? thumbstick.X : thumbstick.Y;

                if (fThreshold < 0)
                {
                    return fValue < fThreshold;
                }

                return fValue > fThreshold;
            }
        };

        /// <summary>
        /// One logical input: any listed button or thumbstick being active counts as a press for
        /// ButtonPressDelegate.
        /// </summary>
        protected struct SInputMapping
        {
            public List<Keys> Keys;
            public List<Buttons> Buttons;
            public List<SThumbStick> ThumbSticks;
            
            public OnButtonPressDelegate ButtonPressDelegate;

            public SInputMapping(OnButtonPressDelegate pressDelegate)
            {
                ButtonPressDelegate = pressDelegate;
                Keys = null;
                // Both lists are always allocated, so setup code can Add through the list indexer;
                // a struct copy shares the same list objects, so those Adds reach the stored
                // entry.
                Buttons = new List<Buttons>();
                ThumbSticks = new List<SThumbStick>();
            }
        };

        /// <summary>
        /// Press state for the mapping at the same index in m_InputMapping.
        /// </summary>
        protected struct SInputState
        {
            public bool bIsDown;
            public float fDownTime;
        }

        protected List<SInputMapping> m_InputMapping;
        /// <summary>
        /// Must have at least m_InputMapping.Count entries, because UpdateInput and
        /// ResetInputStatus index it by mapping position.
        /// </summary>
        protected SInputState[] m_InputState;

        /// <summary>
        /// Input enabled
        /// </summary>
        protected bool m_bInputEnabled;
        
        /// <summary>
        /// Given time to keep a button pressed before start recuring.
        /// </summary>
        protected const float REPEAT_TIME_SECS = 0.25f;

        #endregion

        #region Properties

        /// <summary>
        /// Gets widget visibility
        /// </summary>
        public bool Visible
        {
            get { return m_bVisible; }
        }

        /// <summary>
        /// Gets player controller
        /// </summary>
        public PlayerController PlayerController
        {
            // Null when no player is bound, such as before Open or after Close.
            get
            {
                if (m_LocalPlayer == null)
                    return null;

                return m_LocalPlayer.PlayerController;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// SetupDefaultInputMappings is virtual, so a derived override runs here before the derived
        /// constructor body has executed.
        /// </summary>
        public UIBaseScreen()
        {
            m_bVisible = true;
            m_bInputEnabled = true;

            m_UIObjects = new List<UIObject>();
            m_UIObjects3D = new List<UIObject3D>();
            m_InputMapping = new List<SInputMapping>();
            m_SortedObjects = new List<SSortedObj3D>();

            SetupDefaultInputMappings();
        }

        /// <summary>
        /// Open dialog.
        /// </summary>
        /// <param name="localPlayer"></param>
        public virtual void Open(LocalPlayer localPlayer)
        {
            // Clears the pending-close flag so that a reopened screen stops reporting
            // IsPendingClose.
            m_bClosed = false;
            m_LocalPlayer = localPlayer;
        }

        /// <summary>
        /// Close dialog.
        /// </summary>
        public virtual void Close()
        {
            m_bClosed = true;
            // UpdateInput needs a bound player, so input must not be processed after this until
            // Open is called again.
            m_LocalPlayer = null;
        }

        public virtual void Destroyed()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Update inputs and all non static widgets.
        /// </summary>
        /// <param name="fDeltaSeconds"></param>
        public virtual void Update(float fDeltaSeconds)
        {
            // Don't update when input is not enabld.
            if (m_bInputEnabled && m_bHasFocus)
            {
                // Input is handled before widgets update, so changes made by handlers are seen by
                // widgets in the same frame.
                UpdateInput(fDeltaSeconds);
            }

            // Update all user controls/widgets
            foreach (UIObject uiObject in m_UIObjects)
            {
                uiObject.Update(fDeltaSeconds);
            }

            // 3D widgets update after the flat ones, and visibility is not checked for either.
            foreach (UIObject uiObject in m_UIObjects3D)
            {
                uiObject.Update(fDeltaSeconds);
            }
        }

        public void Show()
        {
            m_bVisible = true;
        }

        public void Hide()
        {
            m_bVisible = false;
        }

        /// <summary>
        /// Return true if dialog if about to be closed.
        /// </summary>
        /// <returns></returns>
        public bool IsPendingClose()
        {
            return m_bClosed;
        }

        /// <summary>
        /// Set focus.
        /// </summary>
        /// <param name="bFocus">true if we set the focus</param>
        public void SetFocus(bool bFocus)
        {
            // Repeating the current value does nothing, so callbacks and the input reset happen
            // only on a change.
            if (m_bHasFocus != bFocus)
            {
                m_bHasFocus = bFocus;

                if (m_bHasFocus)
                {
                    // Reset runs before OnGainFocus and marks every mapping as already held. A
                    // button still held from the previous screen therefore does not fire at once:
                    // it fires only after release and a new press, or after it has been held past
                    // REPEAT_TIME_SECS.
                    ResetInputStatus();
                    OnGainFocus();
                }
                else
                {
                    OnLostFocus();
                }
            }
        }

        /// <summary>
        /// Add user control/widget to this dialog.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="position"></param>
        /// <param name="bVisible"></param>
        /// <returns></returns>
        public UIObject AddUIObject(UIObject obj, Vector2 position, bool bVisible)
        {
            // Visibility, position and parent are set before insertion; duplicates are not
            // checked, so an object added twice is updated and drawn twice.
            obj.Visible = bVisible;
            obj.Position = position;
            obj.ParentScreen = this;
            
            // UIObject3D instances go to the depth-sorted list; everything else is drawn flat.
            if (obj is UIObject3D)
            {
                m_UIObjects3D.Add((UIObject3D)obj);
            }
            else
            {
                m_UIObjects.Add(obj);
            }

            return obj;
        }

        /// <summary>
        /// Remove user control/widget
        /// </summary>
        /// <param name="obj"></param>
        public void RemoveUIObject(UIObject obj)
        {
            // ParentScreen is cleared only when the object is found, so an object from another
            // screen is left untouched.
            if (obj is UIObject3D)
            {
                int index = m_UIObjects3D.IndexOf((UIObject3D)obj);

                if (index != -1)
                {
                    obj.ParentScreen = null;
                    m_UIObjects3D.RemoveAt(index);
                }
            }
            else
            {
                int index = m_UIObjects.IndexOf(obj);

                if (index != -1)
                {
                    obj.ParentScreen = null;
                    m_UIObjects.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Handle input, Called only if m_bInputEnabled is true.
        /// </summary>
        /// <param name="fDeltaSeconds"></param>
        public void UpdateInput(float fDeltaSeconds)
        {
            // The gamepad is read once per call, and every mapping is tested against that one
            // snapshot.
            GamePadState gamepadState = GamePad.GetState(m_LocalPlayer.PlayerIndex);

            // Increases for every mapping, including skipped ones, so m_InputState stays aligned
            // with m_InputMapping.
            int iInputMapIndex = 0;

            foreach (SInputMapping mapping in m_InputMapping)
            {
                // Mappings with no handler are skipped and their state is left unchanged.
                if (mapping.ButtonPressDelegate != null)
                {
                    // Check buttons
                    bool bIsButtonDown = false;

                    foreach (Buttons button in mapping.Buttons)
                    {
                        if (gamepadState.IsButtonDown(button))
                        {
                            bIsButtonDown = true;
                            break;
                        }
                    }

                    // Check thumbsticks.
                    if (bIsButtonDown == false)
                    {
                        // Thumbsticks are checked only when no button matched; either source
                        // counts as a press.
                        for (int j = 0; j < mapping.ThumbSticks.Count; j++ )
                        {
                            if (mapping.ThumbSticks[j].IsDown(ref gamepadState))
                            {
                                bIsButtonDown = true;
                                break;
                            }
                        }
                    }

                    if (bIsButtonDown)
                    {
                        // Check if we have just pressed it
                        if (m_InputState[iInputMapIndex].bIsDown == false || m_InputState[iInputMapIndex].fDownTime > REPEAT_TIME_SECS)
                        {
                            // A handler returns true when its action wants the screen sound, and
                            // PlayScreenSound gets the mapping index.
                            if (mapping.ButtonPressDelegate())
                            {
                                PlayScreenSound(iInputMapIndex);
                            }

                            // Mark button as down.
                            m_InputState[iInputMapIndex].fDownTime = 0;
                        }
                    }

                    // Update input status.
                    m_InputState[iInputMapIndex].bIsDown = bIsButtonDown;
                    // The timer runs only while the input is held, and a release zeroes it, so the
                    // next press is treated as fresh.
                    if (bIsButtonDown)
                    {
                        m_InputState[iInputMapIndex].fDownTime += fDeltaSeconds;
                    }
                    else
                    {
                        m_InputState[iInputMapIndex].fDownTime = 0;
                    }
                }

                iInputMapIndex++;
            }
        }

        /// <summary>
        /// Reset input state of all touches.
        /// </summary>
        public void ResetInputStatus()
        {
            // Every mapping is marked held with a zero timer, so nothing fires until a release, or
            // until a hold passes REPEAT_TIME_SECS.
            for (int index = 0; index < m_InputMapping.Count; index++ )
            {
                m_InputState[index].bIsDown = true;
                m_InputState[index].fDownTime = 0;
            }
        }

        /// <summary>
        /// Play sound associated with a button index.
        /// </summary>
        /// <param name="iMappingIndex"></param>
        protected virtual void PlayScreenSound(int iMappingIndex)
        {

        }

        /// <summary>
        /// Called when A Button is pressed.
        /// </summary>
        /// <returns>true if sound have been played.</returns>
        public virtual bool OnAPressed()
        {
            // The base handlers do nothing and return false, so PlayScreenSound is called only
            // when an override returns true.
            return false;
        }

        /// <summary>
        /// Called when B Button has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnBPressed()
        {
            return false;
        }
        
        /// <summary>
        /// Called when X Button has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnXPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when Y Button has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnYPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when DPAD Up has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnUpPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when DPAD Down has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnDownPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when DPAD Left has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnLeftPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when DPAD Right has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnRightPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when Left Shoulder has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnLeftShoulderPressed()
        {
            return false;
        }

        /// <summary>
        /// Called when Right Shoulder has been pressed.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnRightShoulderPressed()
        {
            return false;
        }

        /// <summary>
        /// Setup default inputs.
        /// </summary>
        protected virtual void SetupDefaultInputMappings()
        {
            // The fixed indices below assume the list starts empty, so it is cleared first.
            m_InputMapping.Clear();

            // A
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnAPressed)));
            // The index order is A=0, B=1, Y=2, X=3, then D-pad up, down, left, right, then left
            // and right shoulder; PlayScreenSound receives these indices.
            m_InputMapping[0].Buttons.Add(Buttons.A);

            // B
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnBPressed)));
            m_InputMapping[1].Buttons.Add(Buttons.B);

            // Y
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnYPressed)));
            m_InputMapping[2].Buttons.Add(Buttons.Y);

            // X
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnXPressed)));
            m_InputMapping[3].Buttons.Add(Buttons.X);

            // DPAD UP.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnUpPressed)));
            m_InputMapping[4].Buttons.Add(Buttons.DPadUp);
            // A left-stick Y above 0.5 also counts as up; down and left use negative thresholds,
            // so IsDown tests below them.
            m_InputMapping[4].ThumbSticks.Add(new SThumbStick(true, 1, 0.5f));

            // DPAD DOWN.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnDownPressed)));
            m_InputMapping[5].Buttons.Add(Buttons.DPadDown);
            m_InputMapping[5].ThumbSticks.Add(new SThumbStick(true, 1, -0.5f));

            // DPAD Left.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnLeftPressed)));
            m_InputMapping[6].Buttons.Add(Buttons.DPadLeft);
            // The left-stick X axis (0) below -0.5 counts as left.
            m_InputMapping[6].ThumbSticks.Add(new SThumbStick(true, 0, -0.5f));

            // DPAD Right.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnRightPressed)));
            m_InputMapping[7].Buttons.Add(Buttons.DPadRight);
            m_InputMapping[7].ThumbSticks.Add(new SThumbStick(true, 0, 0.5f));

            // LeftShoulder.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnLeftShoulderPressed)));
            m_InputMapping[8].Buttons.Add(Buttons.LeftShoulder);

            // RightShoulder.
            m_InputMapping.Add(new SInputMapping(new OnButtonPressDelegate(OnRightShoulderPressed)));
            m_InputMapping[9].Buttons.Add(Buttons.RightShoulder);

            // Sized after every mapping is added. An override that adds mappings after calling the
            // base must rebuild this array, or indexing by mapping position goes past its end.
            m_InputState = new SInputState[m_InputMapping.Count];
            ResetInputStatus();
        }

        /// <summary>
        /// called when we gain focus.
        /// </summary>
        protected virtual void OnGainFocus()
        {
        }

        /// <summary>
        /// Called when we lost focus.
        /// </summary>
        protected virtual void OnLostFocus()
        {
        }

        /// <summary>
        /// Render all screen controls.
        /// </summary>
        /// <param name="batch"></param>
        internal void Render(SpriteBatch batch)
        {
            // A hidden screen draws nothing, but Update still runs for it.
            if (m_bVisible == false)
                return;

            // Setup allocated space for sorting.
            m_SortedObjects.Capacity = m_UIObjects3D.Count;

            // Sort 3D objects from farthest to nearest.
            foreach (UIObject3D uiObject in m_UIObjects3D)
            {
                if (uiObject.Visible)
                {
                    // Only the projected Z is used: a Z above 1 is treated as outside the view and
                    // skipped.
                    Vector3 v3DPoint = uiObject.ComputeProjectedPosition();

                    // Is object in view frustum.
                    if (v3DPoint.Z <= 1.0f)
                    {
                        // Insert it into sorted arrays.
                        SSortedObj3D sortedObj = new SSortedObj3D();

                        sortedObj.ZValue = v3DPoint.Z;
                        sortedObj.Object = uiObject;

                        bool bInserted = false;

                        // Insertion sort by descending Z. Example: Z values 0.3, 0.9 and 0.5
                        // arriving in that order give [0.3], then [0.9, 0.3], then [0.9, 0.5,
                        // 0.3]. An equal Z goes after the existing entries, so arrival order is
                        // kept.
                        for (int j = 0; j < m_SortedObjects.Count; j++)
                        {
                            if (sortedObj.ZValue > m_SortedObjects[j].ZValue)
                            {
                                m_SortedObjects.Insert(j, sortedObj);
                                bInserted = true;
                                break;
                            }
                        }

                        if (bInserted == false)
                        {
                            m_SortedObjects.Add(sortedObj);
                        }
                    }
                }
            }

            // Render objects from Farthest to nearest.

            for (int index = 0; index < m_SortedObjects.Count; index++ )
            {
                // Drawn from largest Z to smallest, so nearer widgets paint over farther ones.
                m_SortedObjects[index].Object.Render(batch);
            }

            // Clear sorting array.
            m_SortedObjects.Clear();

            // Draw all user controls/widgets.
            foreach (UIObject uiObject in m_UIObjects)
            {
                // Flat widgets are drawn last, so they always appear over every 3D widget.
                if (uiObject.Visible)
                {
                    uiObject.Render(batch);
                }
            }
        }

        #endregion
    }
}
