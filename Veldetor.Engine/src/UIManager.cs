/*
 * Keeps, for each local player, a list of open screens and a queue of screens waiting to open. It
 * also handles a loading screen, registered texture fonts and an optional async-progress object.
 * OpenScreen only queues a screen. Update, called with a world, opens queued screens, updates them
 * and destroys closed ones for players whose view is in that world, then drops players left with
 * no screens. Render draws view fades, each player's open screens in their view's viewport, and
 * the async object on the whole screen. StartLoading, RenderLoadingScreen and EndLoading bracket a
 * load with the loading screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Veldetor.Engine
{
    // Object that manages UI drawing
    public class UIManager
    {
        protected SpriteBatch m_SpriteBatch;

        /// <summary>
        /// A struct, but its lists are references, so copies read from m_LocalPlayers or passed to
        /// UpdateLocalPlayer change the same lists.
        /// </summary>
        public struct SLocalPlayerUIData
        {
            public LocalPlayer              LocalPlayer;
            public List<UIBaseScreen>       OpenedScreens;
            public List<UIBaseScreen>       PendingOpenScreens;
        }

        /// <summary>
        /// Keyed by id; every registered font's WriteAll runs after each rendered screen.
        /// </summary>
        protected List<SLocalPlayerUIData> m_LocalPlayers;
        protected Dictionary<int, UITextureFont> m_TextureFonts;

        protected UIBaseScreen m_LoadingScreen;
        protected Stopwatch m_LoadingWatch;

        protected bool m_bInAsyncProcess;

        protected UIObject m_AsyncProcessObject;

        public UIManager()
        {
            m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
            m_LocalPlayers = new List<SLocalPlayerUIData>();
            m_TextureFonts = new Dictionary<int, UITextureFont>();
        }

        /// <summary>
        /// Opens for the first entry of Engine.Instance.LocalPlayers.
        /// </summary>
        public UIBaseScreen OpenScreen(Type ScreenClass)
        {
            return OpenScreen(Engine.Instance.LocalPlayers[0], ScreenClass);
        }

        public UIBaseScreen OpenScreen( LocalPlayer localPlayer, Type ScreenClass )
        {
            // A player gets an entry with their first screen; Update removes it again once both of
            // its lists are empty.
            int iLocalPlayerDataIndex = GetLocalPlayerDataIndex(localPlayer);
            if (iLocalPlayerDataIndex == -1)
            {
                SLocalPlayerUIData newLocalPlayerData = new SLocalPlayerUIData();
                newLocalPlayerData.LocalPlayer = localPlayer;
                newLocalPlayerData.OpenedScreens = new List<UIBaseScreen>();
                newLocalPlayerData.PendingOpenScreens = new List<UIBaseScreen>();

                m_LocalPlayers.Add(newLocalPlayerData);
                iLocalPlayerDataIndex = m_LocalPlayers.Count - 1;
            }

            // The type needs a public parameterless constructor, and a type not derived from
            // UIBaseScreen fails at the cast. The screen is only queued and opens on the next
            // Update whose world matches the player's view.
            UIBaseScreen newScreen = (UIBaseScreen)Activator.CreateInstance(ScreenClass);
            m_LocalPlayers[iLocalPlayerDataIndex].PendingOpenScreens.Add(newScreen);
            return newScreen;
        }

        /// <summary>
        /// Closes and replaces any previous loading screen; the new one is created but not opened
        /// until StartLoading.
        /// </summary>
        public UIBaseScreen SetLoadingScreen(Type ScreenClass)
        {
            if (m_LoadingScreen != null)
            {
                m_LoadingScreen.Close();
                m_LoadingScreen = null;
            }

            m_LoadingScreen = (UIBaseScreen)Activator.CreateInstance(ScreenClass);
            return m_LoadingScreen;
        }

        internal void StartLoading()
        {
            if (m_LoadingScreen != null)
            {
                m_LoadingScreen.Open(null);
                // The new Stopwatch is not running, so the first RenderLoadingScreen reads an
                // elapsed time of 0 and then starts it.
                m_LoadingWatch = new Stopwatch();
            }
        }

        internal void EndLoading()
        {
            // The screen is closed but kept, so the next StartLoading reopens the same instance.
            if (m_LoadingScreen != null)
            {
                m_LoadingScreen.Close();
            }

            if (m_LoadingWatch != null)
            {
                m_LoadingWatch.Stop();
                m_LoadingWatch = null;
            }
        }

        /// <summary>
        /// Destroys the opened and pending screens of every player whose view shows this world; the
        /// next Update then removes the emptied entries.
        /// </summary>
        internal void CloseWorldcreens(World TheWorld)
        {
            for (int i = 0; i < m_LocalPlayers.Count; i++ )
            {
                if ( m_LocalPlayers[i].LocalPlayer.PlayerView != null && m_LocalPlayers[i].LocalPlayer.PlayerView.World == TheWorld)
                {
                    foreach (UIBaseScreen screen in m_LocalPlayers[i].OpenedScreens)
                    {
                        screen.Destroyed();
                    }

                    foreach (UIBaseScreen screen in m_LocalPlayers[i].PendingOpenScreens)
                    {
                        screen.Destroyed();
                    }

                    m_LocalPlayers[i].OpenedScreens.Clear();
                    m_LocalPlayers[i].PendingOpenScreens.Clear();
                }

            }
        }

        public void Update(World TheWorld, float fDeltaSeconds)
        {
            int i = 0;
            // The index advances only when nothing was removed, so a removal does not skip the
            // next entry. Entries are checked for emptiness even when their view is in another
            // world.
            while (i < m_LocalPlayers.Count)
            {
                if (m_LocalPlayers[i].LocalPlayer.PlayerView != null && m_LocalPlayers[i].LocalPlayer.PlayerView.World == TheWorld)
                {
                    UpdateLocalPlayer( m_LocalPlayers[i], fDeltaSeconds);
                }

                // remove if no screen has been opened
                if (m_LocalPlayers[i].OpenedScreens.Count == 0 && m_LocalPlayers[i].PendingOpenScreens.Count == 0)
                {
                    m_LocalPlayers.RemoveAt(i);
                }
                else i++;
            }

            // Runs only while SetInAsyncProcess(true) is in effect and an object has been set.
            if (m_bInAsyncProcess && m_AsyncProcessObject != null)
            {
                m_AsyncProcessObject.Update(fDeltaSeconds);
            }
        }

        public void SetAsyncProcessObject(UIObject Obj)
        {
            m_AsyncProcessObject = Obj;
        }

        public void SetInAsyncProcess(bool bInAsyncProcess)
        {
            m_bInAsyncProcess = bInAsyncProcess;
        }

        internal void Render( ref List<View> Views )
        {
            foreach (View View in Views)
            {
                // Views with a fully transparent fade color are skipped; otherwise the white
                // texture, tinted by the fade color, covers the whole view.
                if (View.FadeColor.A > 0)
                {
                    Engine.Instance.Device.Viewport = new Viewport(View.ViewBounds);

                    m_SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                    m_SpriteBatch.Draw(Engine.Instance.WhiteTexture, new Rectangle(0, 0, View.ViewBounds.Width, View.ViewBounds.Height), View.FadeColor);
                    m_SpriteBatch.End();
                }
            }

            View view;
            // Players without a view draw nothing, even with open screens, and pending screens are
            // never drawn.
            foreach (SLocalPlayerUIData localPlayerData in m_LocalPlayers)
            {
                if (localPlayerData.LocalPlayer.PlayerView != null)
                {
                    view = localPlayerData.LocalPlayer.PlayerView;
                    Engine.Instance.Device.Viewport = new Viewport(view.ViewBounds);

                    foreach (UIBaseScreen screen in localPlayerData.OpenedScreens)
                    {
                        RenderScreen(screen);
                    }
                }
            }

            if (m_bInAsyncProcess && m_AsyncProcessObject != null)
            {
                // Whole screen, not the viewport of the last player's view drawn above.
                Engine.Instance.Device.Viewport = Engine.Instance.DefaultViewport;
                m_SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
                m_AsyncProcessObject.Render(m_SpriteBatch);
                m_SpriteBatch.End();
            }
        }

        internal void RenderLoadingScreen()
        {
            if (m_LoadingScreen != null)
            {
                // Time since the previous call, after which the watch restarts; calls 0.05 s apart
                // pass 0.05 to Update.
                float fDeltaSeconds = (float)m_LoadingWatch.Elapsed.TotalSeconds;
                m_LoadingWatch.Reset();
                m_LoadingWatch.Start();

                m_LoadingScreen.Update(fDeltaSeconds);
                // Whole screen, not the viewport of the last player's view Render drew.
                Engine.Instance.Device.Viewport = Engine.Instance.DefaultViewport;
                RenderScreen(m_LoadingScreen);
            }
        }

        private void RenderScreen( UIBaseScreen screen )
        {
            if (screen != null)
            {
                // Deferred keeps the order the screen draws in (its sprites are all at depth 0).
                m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                screen.Render(m_SpriteBatch);

                // Fonts write after the screen inside the same batch, so their text lies over the
                // screen's sprites.
                foreach (UITextureFont font in m_TextureFonts.Values)
                {
                    font.WriteAll(m_SpriteBatch);
                }

                m_SpriteBatch.End();
            }
        }

        public void RegisterTextureFont(int id, UITextureFont font)
        {
            // Replaces any font already registered under the same id.
            m_TextureFonts[id] = font;
        }

        public UITextureFont GetTextureFont(int id)
        {
            UITextureFont Font = null;
            // Null when the id was never registered.
            m_TextureFonts.TryGetValue(id, out Font);
            return Font;
        }


        private void UpdateLocalPlayer(SLocalPlayerUIData data, float fDeltaSeconds)
        {
            // open the pending screens
            List<UIBaseScreen> ScreensToClose = new List<UIBaseScreen>();

            // Screens already marked for closing before they open are dropped without Open or
            // Destroyed. The rest open in queue order and are updated in this same call.
            foreach (UIBaseScreen screen in data.PendingOpenScreens)
            {
                if (!screen.IsPendingClose())
                {
                    data.OpenedScreens.Add(screen);
                    screen.Open(data.LocalPlayer);
                }
            }
            data.PendingOpenScreens.Clear();


            // update the opened screens !
            int i = 0;
            // Only the last opened screen gets focus: with three open screens, index 2 has it and
            // indices 0 and 1 do not.
            int iLastScreenIndex = data.OpenedScreens.Count - 1;
            foreach (UIBaseScreen screen in data.OpenedScreens)
            {
                screen.SetFocus(i == iLastScreenIndex);
                i++;

                // Closing screens are only collected here, since removing from OpenedScreens
                // inside the foreach would throw. Hidden screens still get their focus set but are
                // not updated.
                if (screen.IsPendingClose())
                {
                    ScreensToClose.Add(screen);
                }
                else if (screen.Visible)
                {
                    screen.Update(fDeltaSeconds);
                }
            }


            // close screens !
            while (ScreensToClose.Count > 0)
            {
                // Destroyed is called before removal, in the order the screens were found.
                ScreensToClose[0].Destroyed();
                data.OpenedScreens.Remove(ScreensToClose[0]);
                ScreensToClose.RemoveAt(0);
            }
        }

        /// <summary>
        /// Linear search; -1 means the player has no entry yet.
        /// </summary>
        private int GetLocalPlayerDataIndex(LocalPlayer localPlayer)
        {
            int i = 0;
            foreach (SLocalPlayerUIData data in m_LocalPlayers)
            {
                if (data.LocalPlayer == localPlayer) return i;
                i++;
            }
            return -1;
        }

    }
}
