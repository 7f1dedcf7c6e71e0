using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take a longer time to load their data, we want the menu system to be entirely
    /// gone before we start loading the game. This is done as follows:
    /// 
    /// - Tell all the existing screens to transition off.
    /// - Activate a loading screen, which will transition on at the same time.
    /// - The loading screen watches the state of the previous screens.
    /// - When it sees they have finished transitioning off, it activates the real
    ///   next screen, which may take a long time to load its data. The loading
    ///   screen will be the only thing displayed while this load is taking place.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Rate at which the drawn bar catches up with ScreenManager.LoadingPercent, in units per
        /// second. For example, 2 × 16 ms / 1000 = 0.032 per 16 ms frame, so a jump of 1.0 is shown
        /// within half a second.
        /// </summary>
        private const float kLoadingPercentSpeed = 2f;

        private bool loadingIsSlow;
        private bool otherScreensAreGone;

        private GameScreen[] screensToLoad;

        private Texture2D m_LoadingFront;
        private Texture2D m_LoadingBack;
        bool m_StartedLoadingThread = false;
        /// <summary>
        /// Set by the background load thread and polled by Update on the game thread.
        /// </summary>
        bool m_LoadThreadFinished = false;
        float m_LastLoadingPercent = 0;

        #region Initialization

        
        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            // The bar textures are only needed on the slow path, because the fast path draws
            // nothing.
            if (loadingIsSlow)
            {
                m_LoadingFront = screenManager.Game.Content.Load<Texture2D>("Sprites\\Loading_front");
                m_LoadingBack = screenManager.Game.Content.Load<Texture2D>("Sprites\\Loading_middle");
            }

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }


        /// <summary>
        /// Activates the loading screen
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer,
                                params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
            {
                screen.ExitScreen();
            }

            // Reset before the new loading screen exists so that its bar starts empty.
            screenManager.LoadingPercent = 0;

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow,
                                                            screensToLoad);
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);
            if (otherScreensAreGone)
            {
                if (loadingIsSlow)
                {
                    // The flag ensures only one load thread is started, instead of a new one every
                    // frame.
                    if (!m_StartedLoadingThread)
                    {
                        Thread ThreadObj = new Thread(LoadThreadFunc);
                        ThreadObj.Start();
                        m_StartedLoadingThread = true;
                    }
                    else if(m_LoadThreadFinished)
                    {
                        // These screens already ran LoadContent on the load thread, so they are
                        // added without loading again.
                        foreach (GameScreen screen in screensToLoad)
                        {
                            ScreenManager.AddScreenNoLoad(screen);
                        }
                        ScreenManager.RemoveScreen(this);
                    }

                    // The drawn value only moves upward toward the shared percent and is clamped
                    // so it never passes it.
                    if(m_LastLoadingPercent < ScreenManager.LoadingPercent)
                    {
                        m_LastLoadingPercent += kLoadingPercentSpeed * gameTime.ElapsedGameTime.Milliseconds / 1000f;
                        if(m_LastLoadingPercent > ScreenManager.LoadingPercent)
                        {
                            m_LastLoadingPercent = ScreenManager.LoadingPercent;
                        }
                    }
                }
                else
                {
                    foreach (GameScreen screen in screensToLoad)
                    {
                        // Null entries are skipped.
                        if (screen != null)
                        {
                            ScreenManager.AddScreen(screen, ControllingPlayer);
                        }
                    }

                    // Once the load has finished, we use ResetElapsedTime to tell
                    // the  game timing mechanism that we have just finished a very
                    // long frame, and that it should not try to catch up.
                    ScreenManager.RemoveScreen(this);
                    // Called after the screens are added and this one is removed.
                    ScreenManager.Game.ResetElapsedTime();
                }
            }
        }

        public void LoadThreadFunc()
        {
            foreach (GameScreen screen in screensToLoad)
            {
                if (screen != null)
                {
                    // The screen must know its manager and player before LoadContent, because
                    // content is loaded through ScreenManager.Game.Content.
                    screen.ControllingPlayer = this.ControllingPlayer;
                    screen.ScreenManager = this.ScreenManager;
                    screen.IsExiting = false;
                    screen.LoadContent();
                }
            }

            // Garbage is collected here, on the load thread, before the finish is signalled.
            GC.Collect();

            // Set last so Update only adds screens whose LoadContent has returned.
            m_LoadThreadFinished = true;
        }

        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if ((ScreenState == ScreenState.Active) &&
                (ScreenManager.GetScreens().Length == 1))
            {
                // Once set, this is never cleared, so the load begins on the next Update.
                otherScreensAreGone = true;
            }

            if (loadingIsSlow && otherScreensAreGone)
            {
                // Draw the loading progress image
                ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                // The back image rises as the percent grows. For example, with Height 200 and
                // percent 0.5 it is drawn at y 260. At percent 1 it lines up with the front image.
                // Both are centred on x 640 using the back image's width.
                ScreenManager.SpriteBatch.Draw(m_LoadingBack, new Vector2(640f - .5f * m_LoadingBack.Width, 360f - m_LoadingBack.Height * m_LastLoadingPercent), Color.White);
                ScreenManager.SpriteBatch.Draw(m_LoadingFront, new Vector2(640f - .5f * m_LoadingBack.Width, 360 - m_LoadingBack.Height), Color.White);
                ScreenManager.SpriteBatch.End();
            }
        }

        #endregion
    }
}
