using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Holds the stack of screens, updates them top-down with input for the top focused screen
    /// only, and draws them bottom-up. It also owns what the screens share: the sprite batch, the
    /// menu font, the fade to black, the button prompts and the menu sounds.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Constants
        /// <summary>
        /// The prompts sit inside the title-safe area, 10% in from each edge of 1280 x 720.
        /// </summary>
        const float kSafeLeft = 128f;
        const float kSafeRight = 1152f;
        const float kSafeBottom = 648f;
        const float kZoneY = 360f;
        #endregion

        #region Fields
        /// <summary>
        /// Bottom to top; the last screen is drawn over the others and is the first to get input.
        /// </summary>
        List<GameScreen> m_Screens = new List<GameScreen>();
        List<GameScreen> m_ScreensToUpdate = new List<GameScreen>();

        InputState m_Input = new InputState();

        SpriteBatch m_SpriteBatch;
        SpriteFont m_Font;
        Texture2D m_BlankTexture;

        bool m_IsInitialized;

        /// <summary>
        /// Written by the loading screen's worker thread and read on the game thread.
        /// </summary>
        volatile float m_LoadingPercent;
        #endregion

        #region Properties
        /// <summary>
        /// One batch shared by all screens; each screen begins and ends it itself.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return m_SpriteBatch; }
        }

        /// <summary>
        /// The menu font, used by the menus, message boxes and credits.
        /// </summary>
        public SpriteFont Font
        {
            get { return m_Font; }
        }

        /// <summary>
        /// How far the slow loading path has got, from 0 to 1.
        /// </summary>
        public float LoadingPercent
        {
            get { return m_LoadingPercent; }
            set { m_LoadingPercent = value; }
        }

        /// <summary>
        /// The live stack, bottom first.
        /// </summary>
        public IEnumerable<GameScreen> Screens
        {
            get { return m_Screens; }
        }
        #endregion

        #region Initialization
        public ScreenManager(Microsoft.Xna.Framework.Game Game)
            : base(Game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            m_IsInitialized = true;
        }

        /// <summary>
        /// Screens queued before the manager was initialized load their content here.
        /// </summary>
        protected override void LoadContent()
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_Font = Game.Content.Load<SpriteFont>("Fonts\\menuFont");
            m_BlankTexture = Game.Content.Load<Texture2D>("blank");

            foreach (GameScreen Screen in m_Screens)
            {
                Screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen Screen in m_Screens)
            {
                Screen.UnloadContent();
            }
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Walks a copy of the stack from the top. The first screen that is not exiting and takes
        /// focus gets the input; every screen below it gets null and is told another screen has
        /// the focus. A screen that is not a popup covers the screens below it while it is on.
        /// </summary>
        public override void Update(GameTime GameTime)
        {
            m_Input.Update();

            m_ScreensToUpdate.Clear();
            m_ScreensToUpdate.AddRange(m_Screens);

            bool OtherScreenHasFocus = false;
            bool CoveredByOtherScreen = false;

            // Screens removed during this walk are taken out of the copy as well (RemoveScreen).
            while (m_ScreensToUpdate.Count > 0)
            {
                GameScreen Screen = m_ScreensToUpdate[m_ScreensToUpdate.Count - 1];
                m_ScreensToUpdate.RemoveAt(m_ScreensToUpdate.Count - 1);

                bool HasFocus = !OtherScreenHasFocus && !Screen.IsExiting && Screen.TakesFocus;

                Screen.Update(GameTime, HasFocus ? m_Input : null, OtherScreenHasFocus, CoveredByOtherScreen);

                if (HasFocus)
                {
                    OtherScreenHasFocus = true;
                }

                if (Screen.ScreenState == ScreenState.TransitionOn ||
                    Screen.ScreenState == ScreenState.Active)
                {
                    if (!Screen.IsPopup)
                    {
                        CoveredByOtherScreen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears to black, then draws every screen that is not hidden, bottom first.
        /// </summary>
        public override void Draw(GameTime GameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            foreach (GameScreen Screen in GetScreens())
            {
                if (Screen.ScreenState == ScreenState.Hidden)
                {
                    continue;
                }

                Screen.Draw(GameTime);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Puts a screen on top of the stack, loading its content if the manager is running.
        /// </summary>
        public void AddScreen(GameScreen Screen, PlayerIndex? ControllingPlayer)
        {
            Screen.ControllingPlayer = ControllingPlayer;
            Screen.ScreenManager = this;
            Screen.IsExiting = false;

            if (m_IsInitialized)
            {
                Screen.LoadContent();
            }

            m_Screens.Add(Screen);
        }

        /// <summary>
        /// Puts a screen whose content is already loaded on top of the stack. The loading screen's
        /// worker has set its manager and player.
        /// </summary>
        public void AddScreenNoLoad(GameScreen Screen)
        {
            m_Screens.Add(Screen);
        }

        /// <summary>
        /// Takes a screen off at once, with no transition. Prefer GameScreen.ExitScreen.
        /// </summary>
        public void RemoveScreen(GameScreen Screen)
        {
            if (m_IsInitialized)
            {
                Screen.UnloadContent();
            }

            m_Screens.Remove(Screen);
            m_ScreensToUpdate.Remove(Screen);
        }

        /// <summary>
        /// A copy of the stack, bottom first, so callers may add or remove screens while they
        /// walk it.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return m_Screens.ToArray();
        }

        /// <summary>
        /// Draws a black rectangle over the whole screen, from 0 (clear) to 255 (black).
        /// </summary>
        public void FadeBackBufferToBlack(int Alpha)
        {
            Viewport Viewport = GraphicsDevice.Viewport;

            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_SpriteBatch.Draw(m_BlankTexture, new Rectangle(0, 0, Viewport.Width, Viewport.Height), new Color(0, 0, 0, Alpha));
            m_SpriteBatch.End();
        }

        /// <summary>
        /// Draws the button prompts at the bottom of the screen: select on the right, back on the
        /// left.
        /// </summary>
        public void DrawSelectBack(bool ShowSelect, bool ShowBack)
        {
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            if (ShowSelect)
            {
                string Text = "A: SELECT";
                DrawPrompt(Text, new Vector2(kSafeRight - m_Font.MeasureString(Text).X, kSafeBottom - m_Font.LineSpacing));
            }
            if (ShowBack)
            {
                DrawPrompt("B: BACK", new Vector2(kSafeLeft, kSafeBottom - m_Font.LineSpacing));
            }
            m_SpriteBatch.End();
        }

        /// <summary>
        /// Draws the shoulder-button prompts at the sides of the screen, for the way there is more
        /// to see.
        /// </summary>
        public void DrawLRZones(bool ShowLeft, bool ShowRight)
        {
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            if (ShowLeft)
            {
                DrawPrompt("< LB", new Vector2(kSafeLeft, kZoneY - 0.5f * m_Font.LineSpacing));
            }
            if (ShowRight)
            {
                string Text = "RB >";
                DrawPrompt(Text, new Vector2(kSafeRight - m_Font.MeasureString(Text).X, kZoneY - 0.5f * m_Font.LineSpacing));
            }
            m_SpriteBatch.End();
        }

        /// <summary>
        /// The click played on every menu move, select and back.
        /// </summary>
        public void PlayNextMenuSound()
        {
            ((NewtonGame)Game).Audio.PlayCue(AudioComponent.SFX.Button_click);
        }

        /// <summary>
        /// The sound played when the menus are left for a level, the intro or the outro.
        /// </summary>
        public void CompleteMenuSFX()
        {
            ((NewtonGame)Game).Audio.PlayCue(AudioComponent.SFX.Computer_use);
        }
        #endregion

        /// <summary>
        /// White text with a black shadow one pixel down and right, inside a begun batch.
        /// </summary>
        void DrawPrompt(string Text, Vector2 Position)
        {
            m_SpriteBatch.DrawString(m_Font, Text, Position + new Vector2(1, 1), Color.Black);
            m_SpriteBatch.DrawString(m_Font, Text, Position, Color.White);
        }
    }
}
