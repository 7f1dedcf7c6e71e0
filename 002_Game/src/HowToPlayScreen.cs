/*
 * Shows a full-screen how-to-play image over the base menu drawing, fading it with the screen
 * transition, and leaves with a menu sound when the controlling player cancels. The constructor
 * flag only sets IsPopup. The base menu has an empty title and no entries, so its input handling
 * returns at once and only this screen's cancel check acts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


namespace Game
{
    /// <summary>
    /// Screen that shows the how-to-play image until the user backs out.
    /// </summary>
    class HowToPlayScreen : MenuScreen
    {
        #region Fields
        Texture2D m_HowToPlayTexture;
        #endregion

        #region Properties
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public HowToPlayScreen(bool InGame) : base("")
        {
            // Set only from the in-game flag passed in.
            IsPopup = InGame;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);     
        }
        
        public override void LoadContent()
        {
            base.LoadContent();

            m_HowToPlayTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\HowToPlay1");
        }
        #endregion

        #region Update and Draw
        public override void HandleInput(InputState input)
        {
            // With no menu entries the base handler returns immediately.
            base.HandleInput(input);
            // check if they want to back out
            PlayerIndex playerIndex;
            // MenuScreen.Update calls this only with non-null input, but the null check also
            // covers direct calls.
            if (input != null && input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.PlayNextMenuSound();
                ExitScreen();
            }
        }
        
        public override void Draw(GameTime gameTime)
        {
            // draw the background
            base.Draw(gameTime);

            // draw the image
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Drawn at the top-left corner with alpha following TransitionAlpha.
            ScreenManager.SpriteBatch.Draw(m_HowToPlayTexture, new Vector2(), new Color(255, 255, 255, (int)TransitionAlpha));
            ScreenManager.SpriteBatch.End();

            // The select and back prompts appear only once the transition-on has fully finished.
            if (TransitionPosition == 0)
                ScreenManager.DrawSelectBack(false, true);
        }
        #endregion
    }
}
