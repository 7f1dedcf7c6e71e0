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
}
