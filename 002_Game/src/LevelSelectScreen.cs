/*
 * Runs the level select menu, where the player scrolls a horizontal strip of entries (intro, then
 * one per location, then outro) and picks a stage badge under the centred location. HandleInput
 * changes only the target view offset and target badge; Update eases the matching current values
 * toward them each frame; Draw places and scales the art from the current values but takes names,
 * lock text and the score from the targets. HandleInput also recomputes whether the outro is
 * unlocked from the game's completion records. Selecting an entry hands off to LoadingScreen with
 * the intro, pre-outro or gameplay screen, or shows a lock popup.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Game
{
    /// <summary>
    /// The level select screen lets the player pick a location and a stage to play.
    /// </summary>
    class LevelSelectScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Multiplier for easing the view offset; the per-frame step is elapsed seconds times this
        /// times the remaining distance.
        /// </summary>
        const float kLocationChangeSpeed = 5.0f;
        /// <summary>
        /// Horizontal pixels between the centres of neighbouring entries on the strip.
        /// </summary>
        const float kLocationSpacing = 500.0f;
        const float kLocationY = 310.0f;
        const float kMinScale = 0.5f;
        /// <summary>
        /// Pixel distance from screen centre x=640 at which an entry has shrunk to kMinScale.
        /// </summary>
        const float kMinScaleDistance = 400.0f;
        /// <summary>
        /// Floor on the distance used for easing, so the last part of a slide still moves at a
        /// usable speed instead of slowing without end.
        /// </summary>
        const float kMinViewDifference = 0.05f;

        /// <summary>
        /// Vertical distance from a location's centre down to its badge row, multiplied by that
        /// location's draw scale.
        /// </summary>
        const float kLevelYOffset = 250.0f;
        const float kLevelXSpacing = 96.0f;

        const float kDeselectedBadgeScale = 0.5f;
        const float kBadgeChangeSpeed = 10.0f;
        /// <summary>
        /// Same floor as kMinViewDifference, for badge easing.
        /// </summary>
        const float kMinBadgeDifference = 0.1f;

        const float kLevelNameY = 72.0f;
        const float kLockedY = 96.0f;
        const float kScoreY = 648.0f;

        Texture2D m_IntroTexture;
        Texture2D m_OutroTexture;

        Texture2D m_IncompleteTexture;
        Texture2D m_BGTexture;

        /// <summary>
        /// Strip position: -1 is the intro, 0 upward are locations, and the highest value is the
        /// outro. The target only takes whole values; the current one moves through fractions
        /// during a slide.
        /// </summary>
        float m_TargetViewOffset;
        float m_CurrentViewOffset;

        /// <summary>
        /// Index of the selected stage within the current location; the current value follows it
        /// smoothly so badge scaling can animate.
        /// </summary>
        float m_TargetLevelBadge;
        float m_CurrentLevelBadge;

        /// <summary>
        /// Recomputed on every HandleInput call, and also read by Draw for the "(LOCKED)" label.
        /// </summary>
        bool m_OutroUnlocked;

        SpriteFont m_Font;

        /// <summary>
        /// Index order here, in m_BadgeTextures and in m_LevelNames must match, since all three are
        /// indexed by the same location number.
        /// </summary>
        Texture2D[] m_LocationTextures = new Texture2D[4];
        Texture2D[] m_BadgeTextures = new Texture2D[4];
        String[] m_LevelNames = {"DENALI", "MATTERHORN", "FIJI", "CYPRUS"};
         
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelSelectScreen(int Location, int LevelIndex)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Setting current equal to target means the screen opens already on the given entry,
            // with no slide in.
            m_TargetLevelBadge = m_CurrentLevelBadge = LevelIndex;
            m_TargetViewOffset = m_CurrentViewOffset = Location;
        }


        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;
            m_Font = content.Load<SpriteFont>(@"Fonts\menuFont");

            m_IntroTexture = content.Load<Texture2D>(@"Sprites\FE_Intro");
            m_OutroTexture = content.Load<Texture2D>(@"Sprites\FE_Outro");

            // Filled in the same location order as m_LevelNames.
            m_LocationTextures[0] = content.Load<Texture2D>(@"Sprites\FE_Denali");
            m_LocationTextures[1] = content.Load<Texture2D>(@"Sprites\FE_Matterhorn");
            m_LocationTextures[2] = content.Load<Texture2D>(@"Sprites\FE_Fiji");
            m_LocationTextures[3] = content.Load<Texture2D>(@"Sprites\FE_Cyprus");

            m_BadgeTextures[0] = content.Load<Texture2D>(@"Sprites\FE_LevelCompleteDenali");
            m_BadgeTextures[1] = content.Load<Texture2D>(@"Sprites\FE_LevelCompleteMatterhorn");
            m_BadgeTextures[2] = content.Load<Texture2D>(@"Sprites\FE_LevelCompleteFiji");
            m_BadgeTextures[3] = content.Load<Texture2D>(@"Sprites\FE_LevelCompleteCyprus");
            m_BGTexture = content.Load<Texture2D>(@"Sprites\Background");
            m_IncompleteTexture = content.Load<Texture2D>(@"Sprites\FE_Levelincomplete");
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState inputState)
        {
            base.HandleInput(inputState);
            
            NewtonGame game = (NewtonGame)ScreenManager.Game;

            //are all the levels done yet?
            m_OutroUnlocked = true;
            // The break leaves only the inner loop, but once the flag is false nothing sets it
            // back to true, so any single incomplete level keeps the outro locked.
            for( int i = 0; i < (int)SubGame.eSubGame.Max; ++i)
                for( int k = 0; k < (int)SubGame.eLevel.Max; ++k)
                {
                   if( !game.IsLevelComplete(i, k))
                    {
                        m_OutroUnlocked = false; 
                        break;
                    }
                }

            PlayerIndex playerIndex;

            // Did the player hit back?
            if (inputState.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ScreenManager.PlayNextMenuSound();
                LoadingScreen.Load(ScreenManager, false, playerIndex, new BackgroundScreen(), new MainMenuScreen());
            }

            

            // Flip through the locations
            if (inputState.IsMenuNextLocation(ControllingPlayer))
            {
                // Stops at the outro end; arriving there resets the badge, since the outro has no
                // stages.
                if (m_TargetViewOffset < (float)SubGame.eSubGame.Last)
                {
                    m_TargetViewOffset++;
                    ScreenManager.PlayNextMenuSound();
                    if (m_TargetViewOffset == (float)SubGame.eSubGame.Last)
                    {
                        m_TargetLevelBadge = 0;
                    }
                }
            }

            // Flip the other direction
            if (inputState.IsMenuPrevLocation(ControllingPlayer))
            {
                // -1 is the intro, the lowest entry.
                if (m_TargetViewOffset > -1)
                {
                    m_TargetViewOffset--;
                    ScreenManager.PlayNextMenuSound();
                    if (m_TargetViewOffset == -1)
                    {
                        m_TargetLevelBadge = 0;
                    }
                }
            }

            // Select the next level
            if (inputState.IsMenuNextStage(ControllingPlayer))
            {
                // From the intro, "next stage" just moves to location 0; the badge is already 0
                // because reaching the intro reset it.
                if (m_TargetViewOffset > -1)
                {
                    // Advances within the location until the last stage index (eLevel.Max - 1),
                    // then rolls over to stage 0 of the next location. On the outro neither branch
                    // runs.
                    if (m_TargetLevelBadge < (float)SubGame.eLevel.Max - 1 &&
                        m_TargetViewOffset < (float)SubGame.eSubGame.Last)
                    {
                        m_TargetLevelBadge++;
                        ScreenManager.PlayNextMenuSound();
                    }
                    else
                    {
                        if (m_TargetViewOffset < (float)SubGame.eSubGame.Last)
                        {
                            ScreenManager.PlayNextMenuSound();
                            m_TargetViewOffset++;
                            m_TargetLevelBadge = 0;
                        }
                    }
                }
                else
                {
                    m_TargetViewOffset = 0;
                    ScreenManager.PlayNextMenuSound();
                }
            }

            // Select the previous level
            if (inputState.IsMenuPrevStage(ControllingPlayer))
            {
                // Steps back one stage, or from stage 0 moves to the last stage of the previous
                // location; landing on the intro resets the badge to 0 instead.
                if (m_TargetLevelBadge > 0)
                {
                    m_TargetLevelBadge--;
                    ScreenManager.PlayNextMenuSound();
                }
                else
                {
                    if (m_TargetViewOffset > -1)
                    {
                        ScreenManager.PlayNextMenuSound();
                        m_TargetViewOffset--;
                        m_TargetLevelBadge = (float)SubGame.eLevel.Max - 1;
                        if (m_TargetViewOffset == -1)
                        {
                            m_TargetLevelBadge = 0;
                        }
                    }
                }
            }

            // Start the selected entry
            if (inputState.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Shifts the offset so the intro is 0 and the first location is 1, which matches
                // the numbering in level file names.
                int subgame = (int)m_TargetViewOffset + 1;

                // check for being in trial mode here
                bool trialEnabled = true;
                // Trial limits: subgame above 2 (offset 2 or more), or stage index 3 or higher in
                // subgame 2, are refused. Draw applies the same rule using the raw offset.
                if (Guide.IsTrialMode)
                {
                    if (subgame > 2)
                        trialEnabled = false;
                    else if (subgame == 2 && m_TargetLevelBadge >= 3)
                        trialEnabled = false;
                }

                //display a message that they are in trial mode and must buy to see the rest.
                if (trialEnabled == false)
                {
                    MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(
                        "THESE STAGES ARE LOCKED IN THE TRIAL VERSION.\n" +
                        "WOULD YOU LIKE TO PURCHASE THE FULL VERSION " +
                        "AND SMELL SUPER FRESH?", MessageBoxScreen.ButtonPrompt.OKCancel, "YES, I LOVE THE SMELL OF FRESHNESS IN THE MORNING",
                        "NO, STINKINESS IS FINE WITH ME");

                    // Only the accept button is wired; it opens the marketplace through
                    // TrialLockedPopup_Accepted, and cancel just closes the box.
                    confirmExitMessageBox.Accepted += new EventHandler<PlayerIndexEventArgs>(TrialLockedPopup_Accepted);
                    ScreenManager.AddScreen(confirmExitMessageBox, ControllingPlayer);

                    ScreenManager.PlayNextMenuSound();
                    return;
                }
                

                // Play Intro
                if (subgame == 0)
                {
                    game.Audio.FadeMusicOut(null);
                    ScreenManager.CompleteMenuSFX();

                    LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new IntroScreen(false));
                    return;
                }

                //play outro
                if (subgame == (1 + (int)SubGame.eSubGame.Max))
                {
                    if (m_OutroUnlocked)
                    {
                        game.Audio.FadeMusicOut(null);
                        ScreenManager.CompleteMenuSFX();

                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new PreOutroScreen());
                    }
                    else
                    {
                        // The outro stays blocked until m_OutroUnlocked, computed above, is true;
                        // the box shows a single OK button.
                        MessageBoxScreen outroLockedMessageBox = new MessageBoxScreen(
                        "YOU MUST COMPLETE THE REST OF THE GAME TO UNLOCK THE OUTRO.", MessageBoxScreen.ButtonPrompt.OK, "OK, LETS GET FRESH",
                        "");

                        ScreenManager.AddScreen(outroLockedMessageBox, ControllingPlayer);

                        ScreenManager.PlayNextMenuSound();
                    }
                    return;
                }

                // Both parts are 1-based, so offset 0 with badge 2 gives "Level_1_3".
                String levelFile = String.Format("Level_{0}_{1}", subgame, (int)m_TargetLevelBadge + 1);

                // The GameplayScreen is passed the 0-based location and stage rather than the
                // 1-based file numbers.
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen(levelFile, (int)m_TargetViewOffset, (int)m_TargetLevelBadge));

                game.Audio.FadeMusicOut(null);
                ScreenManager.CompleteMenuSFX();
            }            
        }


        
        #endregion

        #region Popup Handlers

        /// <summary>
        /// Handles only the accepted button of the trial popup and hands off to the game's
        /// marketplace display.
        /// </summary>
        void TrialLockedPopup_Accepted(object sender, PlayerIndexEventArgs e)
        {
            NewtonGame game = (NewtonGame)ScreenManager.Game;

            game.ShowMarketplace();
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

            // Milliseconds is the whole-millisecond part of the elapsed time, so a 16.7 ms frame
            // gives t = 0.016.
            float t = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            // Step size grows with distance, which gives an ease-out. A distance of 1 with t =
            // 0.016 moves 0.016 * 5 * 1 = 0.08 this frame; near the end the floor of 0.05 keeps
            // the step at 0.004 rather than shrinking to nothing.
            float dis = Math.Abs(m_CurrentViewOffset - m_TargetViewOffset);
            dis = Math.Max(kMinViewDifference, dis);
            if (m_TargetViewOffset < m_CurrentViewOffset)
            {
                m_CurrentViewOffset -= t * kLocationChangeSpeed * dis;

               // Clamping stops a large step from overshooting and then bouncing back and forth
               // around the target.
               if (m_CurrentViewOffset < m_TargetViewOffset)
               {
                   m_CurrentViewOffset = m_TargetViewOffset;
               }
            }

            if (m_TargetViewOffset > m_CurrentViewOffset)
            {
                m_CurrentViewOffset += t * kLocationChangeSpeed * dis;

               if (m_CurrentViewOffset > m_TargetViewOffset)
               {
                   m_CurrentViewOffset = m_TargetViewOffset;
               }
            }

            // Same easing as the view offset, with twice the speed and a floor of 0.1.
            dis = Math.Abs(m_CurrentLevelBadge - m_TargetLevelBadge);
            dis = Math.Max(kMinBadgeDifference, dis);
            if (m_TargetLevelBadge < m_CurrentLevelBadge)
            {
                m_CurrentLevelBadge -= t * kBadgeChangeSpeed * dis;

               if (m_CurrentLevelBadge < m_TargetLevelBadge)
               {
                   m_CurrentLevelBadge = m_TargetLevelBadge;
               }
            }

            if (m_TargetLevelBadge > m_CurrentLevelBadge)
            {
                m_CurrentLevelBadge += t * kBadgeChangeSpeed * dis;

               if (m_CurrentLevelBadge > m_TargetLevelBadge)
               {
                   m_CurrentLevelBadge = m_TargetLevelBadge;
               }
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(m_BGTexture, new Vector2(0, 0), Color.White);

            Vector2 pos;
            float drawScale;

            // Text and lock state follow the target values, so the label changes at once while the
            // art is still sliding.
            int targetOffset = (int)m_TargetViewOffset;
            int targetBadge = (int)m_TargetLevelBadge;
            String levelName;

            if (targetOffset == -1)
                levelName = "INTRO";
            else if (targetOffset == (int)SubGame.eSubGame.Last)
                levelName = "OUTRO";
            else
                levelName = m_LevelNames[targetOffset];

            Vector2 nameSize = m_Font.MeasureString(levelName);
            // Subtracting half the measured size centres the text on x = 640.
            spriteBatch.DrawString(m_Font, levelName, new Vector2(640, kLevelNameY) - 0.5f * nameSize, Color.Black);

            // check for being in trial mode here
            bool trialEnabled = true;
            if (Guide.IsTrialMode)
            {
                // Same trial rule as HandleInput, expressed with the 0-based offset, so offset 1
                // is the subgame 2 case there.
                if (targetOffset > 1)
                    trialEnabled = false;
                else if (targetOffset == 1 && targetBadge >= 3)
                        trialEnabled = false;
            }

            //display that the level is locked in trial mode
            if (trialEnabled == false)
            {
                String LockLevelText = "(LOCKED IN TRIAL MODE)";

                Vector2 lockSize = m_Font.MeasureString(LockLevelText);
                spriteBatch.DrawString(m_Font, LockLevelText, new Vector2(640, kLockedY) - 0.5f * lockSize, Color.Black);
            }
            else if( targetOffset == (int)SubGame.eSubGame.Last && !m_OutroUnlocked)
            {
                String LockLevelText = "(LOCKED)";

                Vector2 lockSize = m_Font.MeasureString(LockLevelText);
                spriteBatch.DrawString(m_Font, LockLevelText, new Vector2(640, kLockedY) - 0.5f * lockSize, Color.Black);
            }

            // draw the score for the selected level
            if (targetOffset >= 0 && targetOffset < (int)SubGame.eSubGame.Last)
            {
                NewtonGame game = (NewtonGame)ScreenManager.Game;

                // D10 pads the score to ten digits with leading zeros, so 1234 is shown as
                // 0000001234.
                String scoreValue = String.Format("SCORE: {0}", game.GetScoreForLevel(targetOffset, targetBadge).ToString("D10"));
                Vector2 scoreSize = m_Font.MeasureString(scoreValue);
                spriteBatch.DrawString(m_Font, scoreValue, new Vector2(640, kScoreY) - 0.5f * scoreSize, Color.Black);
            }

            // Walks every strip entry from the intro (-1) up to the outro (eSubGame.Max) and draws
            // it relative to the current, animated offset.
            for (int i = -1; i < (float)SubGame.eSubGame.Max + 1; i++)
            {
                bool levelLocked = false;

                // check for being in trial mode here
                if (Guide.IsTrialMode)
                {
                    if (i > 1)
                        levelLocked = true;
                    else if (i == 1 && targetOffset == i && targetBadge >= 3)
                            levelLocked = true;
                }

                // An entry sits 500 px per step away from centre. With current offset 0.4, entry 1
                // lands at 640 + 0.6 * 500 = 940.
                pos = new Vector2((i - m_CurrentViewOffset) * kLocationSpacing, kLocationY);
                pos += new Vector2(640, 0);

                float dis = Math.Abs(pos.X - 640);
                if (dis >= kMinScaleDistance)
                {
                    drawScale = kMinScale;
                }
                else
                {
                    // A quarter cosine wave over 0..400 px, mapped onto 0.5..1. At 200 px,
                    // cos(pi/4) ≈ 0.707 gives a scale of about 0.854; the centred entry gets 1.
                    drawScale = (float)Math.Cos(dis / kMinScaleDistance * 0.5f * Math.PI);
                    drawScale = MathHelper.Lerp(kMinScale, 1, drawScale);
                }

                Color position_color = Color.White;

                if (levelLocked)
                    position_color = Color.Gray;

                
                Texture2D pos_texture;

                // The ends of the strip use the intro and outro art; every index in between uses
                // its location texture.
                if (i == -1)
                {
                    pos_texture = m_IntroTexture;
                }
                else if (i == (float)SubGame.eSubGame.Max)
                {
                    pos_texture = m_OutroTexture;
                }
                else
                {
                    pos_texture = m_LocationTextures[i];
                }

                // The origin is the texture centre, so pos is the centre point and scaling shrinks
                // the art around it.
                spriteBatch.Draw(pos_texture, pos, null, position_color, 0.0f, new Vector2(0.5f * pos_texture.Width, 0.5f * pos_texture.Height), drawScale, SpriteEffects.None, 0.0f);

                //draw the badges at this location
                if (i >= 0 && i < (float)SubGame.eSubGame.Max)
                {
                    NewtonGame game = (NewtonGame)ScreenManager.Game;
                    for( int k = 0; k < (float)SubGame.eLevel.Max; ++k)
                    {
                        // Badges start two spacings left of the location centre and step right by
                        // one spacing each, so badge k = 2 is centred. All offsets scale with the
                        // location so the row shrinks with it.
                        Vector2 badgePos = pos;
                        badgePos.Y += kLevelYOffset * drawScale;
                        badgePos.X -= kLevelXSpacing * 2.0f * drawScale;
                        badgePos.X += k * kLevelXSpacing * drawScale;

                        Texture2D badgeTex = m_IncompleteTexture;

                        // A completed stage shows that location's badge art; any other stage shows
                        // the shared incomplete texture.
                        if (game.IsLevelComplete(i, k))
                        {
                            badgeTex = m_BadgeTextures[i];
                        }

                        float badgeScale = 1.0f;

                        // Compares with the target offset, so only the selected location's badges
                        // animate; all others stay at half size.
                        if (m_TargetViewOffset != i)
                        {
                            badgeScale = kDeselectedBadgeScale;
                        }
                        else
                        {
                            // The distance to the animated badge is capped at 1, then uses the
                            // same cosine mapping. With the current badge at 1.5, badge 1 has
                            // distance 0.5 and scale about 0.854.
                            float dis2 = Math.Abs(m_CurrentLevelBadge - k);
                            if (dis2 > 1) dis2 = 1;
                            badgeScale = (float)Math.Cos(dis2 * 0.5f * Math.PI);
                            badgeScale = MathHelper.Lerp(kDeselectedBadgeScale, 1, badgeScale);
                        }

                        // The final size is the badge's own scale times its location's scale.
                        spriteBatch.Draw(badgeTex, badgePos, null, Color.White, 0f, new Vector2(.5f * badgeTex.Width, 0.5f * badgeTex.Height), badgeScale * drawScale, SpriteEffects.None, 0.0f);
                    }
                }

                
            }

            spriteBatch.End();

            // Navigation prompts are drawn only when the screen is fully on, not while it is still
            // moving in or out.
            if (TransitionPosition == 0)
            {
                // The left zone is shown unless the intro is selected, and the right zone unless
                // the last entry is selected.
                ScreenManager.DrawLRZones(m_TargetViewOffset > -1, m_TargetViewOffset < (float)SubGame.eSubGame.Last);
                ScreenManager.DrawSelectBack(true, true);
            }

            // TransitionPosition from 0 to 1 maps to fade alpha 0 to 255, so the screen darkens as
            // it moves out.
            ScreenManager.FadeBackBufferToBlack((int)(TransitionPosition * 255));
        }


        #endregion
    }
}
