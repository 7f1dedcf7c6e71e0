using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Game
{
    // GameOverScreen class - fading to black screen where a box will appear saying it is gameover.
    public class GameOverScreen : GameScreen
    {

        private Texture2D m_BlankTexture;
        private SpriteFont m_Font;
        // Setting fade speeds.
        const float kFadeSpeed = 0.5f;
        /// <summary>
        /// At 0.25 per second the GAME OVER timer needs 4 seconds after the 2 second black fade set
        /// by kFadeSpeed.
        /// </summary>
        const float kGameOverFadeSpeed = 0.25f;
        const float kGameOverFadeScale = 3f;

        // Variables to time the fading.
        float m_FadeTime = 0f;
        float m_GameOverTimer = 0f;

        // Location and level we are on, to load the level select screen when game is over.
        private int m_Location;
        private int m_LevelIndex;

        public GameOverScreen(int Location, int LevelIndex)
        {
            // Marked as a popup so the gameplay screen beneath does not transition off while this
            // fades over it.
            this.IsPopup = true;
            this.m_Location = Location;
            this.m_LevelIndex = LevelIndex;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_BlankTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Sprites\\WhiteSquare");
            m_Font = this.ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");
        }

        // Update method that controls screen timing and transition to level select screen once timing done.
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

            // Increment the fade time
            float Seconds = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_FadeTime += Seconds * kFadeSpeed;
            // The text timer only advances once the screen is fully black, so the two fades run
            // one after the other.
            if (m_FadeTime >= 1f)
            {
                m_FadeTime = 1f;
                m_GameOverTimer += Seconds * kGameOverFadeSpeed;
                if (m_GameOverTimer >= 1f)
                {
                    // Clamped at 1, so the level select load is requested again on every later
                    // update while this screen remains.
                    m_GameOverTimer = 1f;

                    // Switch to the level select screen
                    LoadingScreen.Load(ScreenManager, false, this.ControllingPlayer,
                           new BackgroundScreen(),
                           new LevelSelectScreen(m_Location, m_LevelIndex));
                }
            }
        }

        // Draw method that draws the game over screen.
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // this is what draws a black screen that has an opacity increasing as seconds increases
            ScreenManager.SpriteBatch.Draw(
                m_BlankTexture,
                new Rectangle(0, 0, 1280, 720),
                new Color(0f, 0f, 0f, m_FadeTime)
            );

            // Set opacity of white text in words "GAME OVER" to increase once fading completed.
            float Opacity = m_GameOverTimer * kGameOverFadeScale;
            // With a scale of 3 the opacity rises over the first third of the timer, holds at 1,
            // and past 1.5 falls back as 3 minus the value, reaching 0 when the timer hits 1.
            // Example: timer 0.6 gives 1.8, then 1.2, capped to 1; timer 0.9 gives 0.3.
            if (Opacity > 1.5f)
                Opacity = kGameOverFadeScale - Opacity;
            if (Opacity > 1f)
                Opacity = 1f;

            // Putting "GAME OVER" text on screen.
            string Text = "GAME OVER";
            // Centres the text on the 1280 x 720 screen by subtracting half its measured size.
            Vector2 TextLocation = new Vector2(640f, 360f) - 0.5f * m_Font.MeasureString(Text);
            ScreenManager.SpriteBatch.DrawString(m_Font, Text, TextLocation, new Color(1f, 1f, 1f, Opacity));

            ScreenManager.SpriteBatch.End();


        }
    }
}
