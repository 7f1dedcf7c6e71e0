using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Game
{
    public abstract class GameScreen
    {
        #region Properties

        bool isPopup = false;


        /// <summary>
        /// Normally when one screen is brought up over the top of another,
        /// the first screen will transition off to make room for the new
        /// one. This property indicates whether the screen is only a small
        /// popup, in which case screens underneath it do not need to bother
        /// transitioning off.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }


        TimeSpan transitionOnTime = TimeSpan.Zero;

        public bool TakesFocus = true;
        /// <summary>
        /// Indicates how long the screen takes to
        /// transition on when it is activated.
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }


        TimeSpan transitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// Indicates how long the screen takes to
        /// transition off when it is deactivated.
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }


        float transitionPosition = 1;

        /// <summary>
        /// Gets the current position of the screen transition, ranging
        /// from zero (fully active, no transition) to one (transitioned
        /// fully off to nothing).
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }


        /// <summary>
        /// Gets the current alpha of the screen transition, ranging
        /// from 255 (fully active, no transition) to 0 (transitioned
        /// fully off to nothing).
        /// </summary>
        public byte TransitionAlpha
        {
            // TransitionPosition 0 gives 255 and 1 gives 0; 0.5 gives 127 after the cast truncates
            // 127.5.
            get { return (byte)(255 - TransitionPosition * 255); }
        }


        ScreenState screenState = ScreenState.TransitionOn;

        /// <summary>
        /// Gets the current screen transition state.
        /// </summary>
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }


        bool isExiting = false;

        /// <summary>
        /// Gets whether the screen is exiting.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }


        /// <summary>
        /// Checks whether this screen is active and can respond to user input.
        /// </summary>
        public bool IsActive
        {
            get 
            { 
                // Input is accepted while fading in, not while fading out or hidden, and never
                // when another screen holds focus.
                return !otherScreenHasFocus && 
                       (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active); 
            }
        }

        bool otherScreenHasFocus;


        ScreenManager screenManager;

        /// <summary>
        /// Gets the manager that this screen belongs to.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }


        PlayerIndex? controllingPlayer;

        /// <summary>
        /// Gets the index of the player who is currently controlling this screen,
        /// or null if it is accepting input from any player. This is used to lock
        /// the game to a specific player profile. The main menu responds to input
        /// from any connected gamepad, but whichever player makes a selection from
        /// this menu is given control over all subsequent screens, so other gamepads
        /// are inactive until the controlling player returns to the main menu.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }

        #endregion

        #region Initialization

        public virtual void LoadContent()
        {

        }

        public virtual void UnloadContent()
        {
        }

        #endregion
        #region Update and Draw


        public virtual void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            // An exiting screen keeps fading out and is removed from the manager only once the
            // position reaches 1.
            if(isExiting == true)
            {
                screenState = ScreenState.TransitionOff;

                if(!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    this.ScreenManager.RemoveScreen(this);
                }
            }
            else if(coveredByOtherScreen == true)
            {
                // A covered screen fades toward 1 and ends Hidden; it stays in the manager so it
                // can fade back on when uncovered.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                    screenState = ScreenState.TransitionOff;
                else
                    screenState = ScreenState.Hidden;
            }
            else // Screen is active and on top, make sure it does the proper transition
            {
                // The top screen fades toward 0 and becomes Active once it arrives.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                    screenState = ScreenState.TransitionOn;
                else
                    screenState = ScreenState.Active;
            }

            // HandleInput runs even while covered or fading out; only a null input state skips it.
            if( inputState != null)
                HandleInput(inputState);
        }

        /// <summary>
        /// Returns true while the transition is still running and false once the position has
        /// reached its end and been clamped to 0..1.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            // A zero duration moves the whole way in one frame, which also avoids dividing by
            // zero.
            if (time == TimeSpan.Zero)
                transitionDelta = 1.0f;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition = transitionPosition + (transitionDelta * direction);

            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1)))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lets the screen draw itself.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Tells our screen to go away. Unlike ScreenManager.RemoveScreen, which
        /// instantly kills the screen, this method respects the transition timings
        /// and will give the screen a chance to gradually transition off.
        /// </summary>
        public void ExitScreen()
        {
            // With no fade-out time there is nothing to animate, so the screen is removed straight
            // away.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                this.ScreenManager.RemoveScreen(this);
            }
            else
            {
                isExiting = true;
            }
        }

        #endregion
        #region Handle Input


        /// <summary>
        /// Lets this screen handle user input. Unlike Update, this method
        /// is only called when the screen is active, and not when some other
        /// screen has taken the focus.
        /// </summary>
        public virtual void HandleInput(
                           InputState inputState)
        {
        }

        #endregion
    }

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
