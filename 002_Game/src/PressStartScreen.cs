using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Game
{
    /// <summary>
    /// Screen that waits for a player to press start, then opens the main menu
    /// for that player.
    /// </summary>
    class PressStartScreen : MenuScreen
    {
        #region Constants
        const float kPressStartHeight = 590f;
        #endregion

        #region Fields
        SpriteFont m_Font;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PressStartScreen() : base("")
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_Font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");
        }

        #endregion

        #region Handle Input

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // make sure reference stuff is set
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

            // Start is read only while this screen has focus, is uncovered and was given input.
            if (otherScreenHasFocus == false && coveredByOtherScreen == false && inputState != null)
            {
                // see if they have pressed start
                PlayerIndex newInputPlayer;
                // A null player accepts Start from any pad; newInputPlayer reports which one
                // pressed it.
                if (inputState.IsNewButtonPress(Buttons.Start, null, out newInputPlayer))
                {
                    NewtonGame game = (NewtonGame)ScreenManager.Game;

                    // set this as the controlling player
                    game.ControllingPlayer = newInputPlayer;

                    MainMenuScreen mainMenu = new MainMenuScreen();

                    // show the storage device selector
                    Guide.BeginShowStorageDeviceSelector(newInputPlayer, new AsyncCallback(game.StorageDeviceCallback), null);
                    // add the main screen
                    ScreenManager.AddScreen(mainMenu, newInputPlayer);

                    ScreenManager.PlayNextMenuSound();
                }
            }
        }

        /// <summary>
        /// Draws the press start prompt.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // draw the overlay + background
            base.Draw(gameTime);

            // get fade for "press start"
            // base fade while on the way out with the overlay
            byte fade = TransitionAlpha;
            
            // if our screen is coming in (can only be on the way in, since the
            // base class will pop us off as soon as we are exiting...
            if (ScreenState != ScreenState.TransitionOff)
                fade = 255;

            // cut the fade in half..
            fade /= 2;

            // 255 halves to 127 in byte division, dimming the backdrop by about half; while
            // transitioning off, the dimming shrinks with TransitionAlpha.
            ScreenManager.FadeBackBufferToBlack(fade);

            // draw "start"
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            string strStart = "PRESS START";
            Vector2 startSize = m_Font.MeasureString(strStart);
            // Centred on x 640 at height kPressStartHeight by subtracting half the measured size;
            // this black copy, one pixel down-right, is the shadow.
            ScreenManager.SpriteBatch.DrawString(m_Font, strStart,
                                                 new Vector2(640f, kPressStartHeight) - (0.5f * startSize) + new Vector2(1f, 1f),
                                                    new Color(0, 0, 0, (int)TransitionAlpha));

            // Drawn after the shadow, fading with TransitionAlpha rather than with the backdrop
            // fade.
            ScreenManager.SpriteBatch.DrawString(m_Font, strStart,
                                                 new Vector2(640f, kPressStartHeight) - (0.5f * startSize),
                                                    new Color(255, 255, 255, (int)TransitionAlpha));
            
            ScreenManager.SpriteBatch.End();
        }
        #endregion
    }
}
