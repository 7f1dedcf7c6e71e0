/*
 * Draws the splash backdrop with an animated monster and a bottle that eases down beside it,
 * timing both from the game's audio state. Update starts the splash music once a MainMenuScreen is
 * among the manager's screens and the game has tried loading, then advances a squash countdown and
 * a fall timer. Draw reads those to choose dance or squash frames and to place the bottle. The
 * frames are sprite-sheet source rectangles at consecutive indices, so LoadContent must run before
 * the first Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    /// <summary>
    /// An intro game screen.
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        #region Constants
        /// <summary>
        /// Screen position of the monster; the bottle is placed relative to it.
        /// </summary>
        readonly Vector2 kDanceSpritePos = new Vector2(880f, 380f);
        readonly Vector2 kLanvaVikSpriteOffset = new Vector2(-20f, 115f);
        /// <summary>
        /// Seconds left before the squash; once Update clamps it to exactly 0, Draw switches to the
        /// squash frames.
        /// </summary>
        float m_TimeToSquash = kTimeBeforeSquash; // down to squash
        /// <summary>
        /// At 30 frames per second, a frame advances every 1/30 s of elapsed time.
        /// </summary>
        const float kAnimSpeed = 30f; // frames per second
        const float kTimeBeforeSquash = 0.23f;
        /// <summary>
        /// The bottle starts this many pixels above its rest position and ends at it.
        /// </summary>
        const float kFallAmount = 500f; // distance lanvavik falls
        /// <summary>
        /// Fall progress runs from 0 to 1 as the fall timer moves from 0.01 s to 0.31 s.
        /// </summary>
        const float kFallStart = 0.01f; // when it starts falling
        const float kFallEnd = 0.31f;
        const float kLanvaVikScale = 0.35f;
        #endregion

        #region Fields
        ContentManager content;
        Texture2D backgroundTexture;

        SpriteSheetRuntime.SpriteSheet m_Sprites;
        /// <summary>
        /// Filled from 20 consecutive sheet indices starting at the first dance frame.
        /// </summary>
        Rectangle[] m_DanceSprites = new Rectangle[20]; // in order of appearance
        float m_CurrentAnimTimer;
        int m_CurrentAnimFrame;

        Rectangle[] m_SquashSprites = new Rectangle[5]; // in order of appearance
        

        /// <summary>
        /// Accumulates seconds and is never reset, so the fall plays once per screen instance.
        /// </summary>
        float m_FallTimer;

        Texture2D m_LanvaVikSprite;
        /// <summary>
        /// Never cleared here, so PlayMusic runs at most once per screen instance.
        /// </summary>
        bool m_IsMusicPlaying;
        #endregion

        #region Initialization

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Only the background texture goes into this manager; the sprite sheet and bottle use
            // the game's shared Content, so UnloadContent does not release them.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            backgroundTexture = content.Load<Texture2D>("FE_Splash");

            // Load up the dancing monsters
            m_Sprites = ScreenManager.Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("Sprites\\SplashSprites");
            int i = 0;
            // The foreach only counts; the array length fixes how many indices are read after this
            // first frame.
            int iIndex = m_Sprites.GetIndex("FE_monster_dance_0001");
            foreach (Rectangle r in m_DanceSprites)
            {
                m_DanceSprites[i] = m_Sprites.SourceRectangle(iIndex);
                i++;
                iIndex++;
            }

            i = 0;
            iIndex = m_Sprites.GetIndex("FE_monster_Squash_0001");
            foreach (Rectangle r in m_SquashSprites)
            {
                m_SquashSprites[i] = m_Sprites.SourceRectangle(iIndex);
                i++;
                iIndex++;
            }

            // Load up the LanvaVik  bottle
            m_LanvaVikSprite = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\FE_LanvaVik_Denali");    
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // make sure reference stuff is set
            base.Update(gameTime, inputState, otherScreenHasFocus, false);

            NewtonGame game = (NewtonGame)ScreenManager.Game;

            // Make sure music fades out if we're transitioning somewhere
            if (IsExiting)
            {
                // Runs every frame while the screen is exiting.
                game.Audio.FadeMusicOut(null);
            }
            
            bool bShouldPlayMusic = false;
            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                if (screen.GetType() == typeof(MainMenuScreen))
                {
                    bShouldPlayMusic = true;
                }
            }

            // Starts the music only when a main menu exists and the game has tried loading.
            if (bShouldPlayMusic && m_IsMusicPlaying == false && game.HasTriedLoading)
            {
                m_IsMusicPlaying = true;
                game.Audio.PlayMusic("SplashMusic");
            }

            // don't animate the dance/squash transition until the music has been started (so it's synch'd)
            if (m_IsMusicPlaying && game.Audio.IsMusicPlaying() == false && Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false && m_TimeToSquash > 0)
            {
                // Milliseconds is whole milliseconds, so a 16 ms frame subtracts 0.016 s.
                m_TimeToSquash -= gameTime.ElapsedGameTime.Milliseconds / 1000f;

                // if we're done, play the squash sound
                if (m_TimeToSquash <= 0)
                {
                    // Clamping to 0 lets Draw's exact test pick the squash frames, and resetting
                    // the frame makes the squash start at its first image.
                    game.Audio.PlayCue(AudioComponent.SFX.Monster_squash_01);
                    m_TimeToSquash = 0f;
                    m_CurrentAnimTimer = 0f;
                    m_CurrentAnimFrame = 0;
                }
            }

            // update the dance animation
            m_CurrentAnimTimer += kAnimSpeed * (gameTime.ElapsedGameTime.Milliseconds / 1000f);
            // loop the dance animation
            while (m_CurrentAnimTimer >= 1f)
            {
                // Keeps the fractional remainder: 0.9 plus 30 × 0.016 = 1.38 gives one frame step
                // and leaves 0.38.
                m_CurrentAnimTimer--;
                m_CurrentAnimFrame++;
            }
            // cycle the sprites
            if (m_TimeToSquash > 0)
            {
                // The dance loops over 20 frames.
                m_CurrentAnimFrame %= m_DanceSprites.Length;
            }
            else
            {
                // The squash holds on its last frame, index 4.
                m_CurrentAnimFrame = Math.Min(m_CurrentAnimFrame, m_SquashSprites.Length - 1);
            }


            // Uses the same audio and Guide checks as the countdown, but keeps running after the
            // squash.
            if (m_IsMusicPlaying && game.Audio.IsMusicPlaying() == false && Microsoft.Xna.Framework.GamerServices.Guide.IsVisible == false)
            {
                m_FallTimer += gameTime.ElapsedGameTime.Milliseconds / 1000f;
            }
        }


        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            byte fade = TransitionAlpha;

            Rectangle[] anim = m_DanceSprites;
            // Exact comparison depends on Update setting the countdown to 0f.
            if (m_TimeToSquash == 0f)
                anim = m_SquashSprites;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(backgroundTexture, Vector2.Zero, Color.White);
            spriteBatch.Draw(m_Sprites.Texture, kDanceSpritePos, anim[m_CurrentAnimFrame], Color.White);

            // fall in lanvavik
            float fallTimer = m_FallTimer - kFallStart;
            if (fallTimer < 0)
                fallTimer = 0f;

            fallTimer /= (kFallEnd - kFallStart);
            if (fallTimer > 1f)
                fallTimer = 1f;

            // Eases from sin(3π/2) = -1 at t = 0 to sin(2π) = 0 at t = 1, starting slowly; t = 0.5
            // gives about -0.71, or -354 pixels once scaled.
            fallTimer = (float)(Math.Sin((fallTimer * 0.5f * Math.PI) + (1.5f * Math.PI)));

            fallTimer *= kFallAmount;

            // Rotated by 1.5π around its top-left corner and scaled to 0.35.
            spriteBatch.Draw(m_LanvaVikSprite, kDanceSpritePos + kLanvaVikSpriteOffset + new Vector2(0f, fallTimer), null, Color.White, (float)(1.5f * Math.PI), new Vector2(), kLanvaVikScale, SpriteEffects.None, 0f);

            spriteBatch.End();

            // At full transition alpha 255 the back buffer is not darkened at all.
            ScreenManager.FadeBackBufferToBlack(255 - fade);
        }
        #endregion
    }
}
