using System;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// The intro. Its movie is missing art, so a blank frame stands in for it for a few seconds,
    /// or until the player skips it. At start-up it leads on to the press start screen over the
    /// background; from the level select's intro slot it leads back there.
    /// </summary>
    class IntroScreen : GameScreen
    {
        #region Constants
        /// <summary>
        /// How long the stand-in for the movie lasts, in seconds.
        /// </summary>
        const float kPlaceholderTime = 3f;
        #endregion

        #region Fields
        bool m_AtStartUp;
        float m_Timer;
        bool m_Finished;
        #endregion

        #region Initialization
        /// <summary>
        /// AtStartUp is true for the intro the game opens with, false for the level select's.
        /// </summary>
        public IntroScreen(bool AtStartUp)
        {
            m_AtStartUp = AtStartUp;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

            // Finished is set once, so the next screens are queued only once while this one
            // fades out.
            if (m_Finished)
            {
                return;
            }

            m_Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            PlayerIndex Player;
            bool Skipped = inputState != null &&
                           (inputState.IsMenuSelect(ControllingPlayer, out Player) ||
                            inputState.IsMenuCancel(ControllingPlayer, out Player));

            if (Skipped || m_Timer >= kPlaceholderTime)
            {
                m_Finished = true;

                if (m_AtStartUp)
                {
                    LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new PressStartScreen());
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new LevelSelectScreen(-1, 0));
                }
            }
        }

        /// <summary>
        /// The blank frame that stands in for the movie.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(255);
        }
        #endregion
    }
}
