/*
 * A popup shown after a level ends: it fades in a speech box, plays speech lines one at a time
 * with a portrait of whoever is speaking, then fades the screen to black. Update runs a
 * three-stage machine (FadeInBox, Talking, FadeOutScreen) that shares m_Timer, and each stage
 * advances the timer from 0 to 1. SetupTextLines wraps the current line into m_TextLines, which
 * Draw then centres vertically in the box. When the fade finishes, the game is saved. If the final
 * level (location 3, index 4) is done and every level is complete, PreOutroScreen is loaded;
 * otherwise LevelSelectScreen opens on the next level. LoadContent must run before Update, because
 * SetupTextLines measures text with the font.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using NewtonLevelData;

namespace Game
{
    public class LevelCompleteScreen : GameScreen
    {
        /// <summary>
        /// Speeds are in timer units per second and the timer runs from 0 to 1, so the box fades in
        /// over 1 second, each line lasts 5 seconds (1 / 0.2) and the fade-out takes 1 second.
        /// </summary>
        private const float kFadeInBoxSpeed = 1f;
        private const float kTalkSpeed = .2f;
        private const float kFadeOutSpeed = 1f;
        private const int kSpeechBoxWidth = 960;
        private const int kSpeechBoxY = 360;
        private const int kSpeechBoxHeight = 256;
        /// <summary>
        /// Pixel width above which SetupTextLines wraps a line word by word.
        /// </summary>
        private const float kMaxTextWidth = 380;
        private const float kLineSpacing = 32f;
        /// <summary>
        /// Extra left offset for the text, used only when the right-side speaker talks.
        /// </summary>
        private const float kRightTextIndent = 72;

        private SpriteFont m_Font;
        private Texture2D m_BlankTexture;
        private Texture2D m_SpeechBoxTexture;
        private SpriteSheet m_Sprites;

        private Rectangle m_DrScientistSprite;
        private Rectangle m_DrDenaliSprite;

        /// <summary>
        /// Stages run only in this order; m_CurrentStage starts at FadeInBox, the enum default.
        /// </summary>
        private enum Stage
        {
            FadeInBox,
            Talking,
            FadeOutScreen
        };

        private List<NewtonLevelData.LevelData.SpeechLine> m_SpeechLines;
        /// <summary>
        /// Location and level index of the finished level, used to detect the final level and to
        /// pick the next one.
        /// </summary>
        private int m_Location;
        private int m_LevelIndex;
        /// <summary>
        /// Wrapped lines of the current speech line; SetupTextLines rebuilds it and Draw reads it.
        /// </summary>
        List<string> m_TextLines = new List<string>();

        private Stage m_CurrentStage;
        /// <summary>
        /// Progress of the current stage, reset to 0 on each stage or line change; Draw reads it as
        /// alpha while fading.
        /// </summary>
        private float m_Timer;
        /// <summary>
        /// Index into m_SpeechLines; reaching Count ends the Talking stage.
        /// </summary>
        private int m_CurrentLine;

        public LevelCompleteScreen(SpriteSheet Sprites, List<NewtonLevelData.LevelData.SpeechLine> SpeechLines, int Location, int LevelIndex)
        {
            IsPopup = true;
            m_Sprites = Sprites;
            // Portrait source rectangles are looked up once by name; Draw uses them with
            // m_Sprites.Texture.
            m_DrScientistSprite = Sprites.SourceRectangle("HUD_Dr_Scientist");
            m_DrDenaliSprite = Sprites.SourceRectangle("HUD_Dr_Denali");
            m_SpeechLines = SpeechLines;
            m_Location = Location;
            m_LevelIndex = LevelIndex;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            m_BlankTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\WhiteSquare");
            m_SpeechBoxTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Speech_box");
            m_Font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");
        }

        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);
            // Only the Milliseconds component is used, so a 60 fps frame adds about 0.016 seconds.
            float Seconds = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            switch (m_CurrentStage)
            {
                case Stage.FadeInBox:
                    m_Timer += kFadeInBoxSpeed * Seconds;
                    if (m_Timer >= 1f)
                    {
                        m_Timer = 0f;
                        m_CurrentStage = Stage.Talking;
                        // Wraps the first line (m_CurrentLine is still 0) before Draw shows any
                        // text.
                        SetupTextLines();
                    }
                    break;
                case Stage.Talking:
                    PlayerIndex throwaway;
                    m_Timer += kTalkSpeed * Seconds;
                    // A line advances when its 5 seconds pass or on a new A press by the
                    // controlling player, so the player can skip ahead.
                    if (m_Timer >= 1f || inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out throwaway))
                    {
                        m_Timer = 0f;
                        m_CurrentLine++;
                        // After the last line the stage ends without calling SetupTextLines, which
                        // would index past the list; m_TextLines keeps the last line for Draw
                        // during the fade.
                        if (m_CurrentLine >= m_SpeechLines.Count)
                        {
                            m_CurrentStage = Stage.FadeOutScreen;
                        }
                        else
                        {
                            SetupTextLines();
                        }
                    }
                    break;
                case Stage.FadeOutScreen:
                    m_Timer += kFadeOutSpeed * Seconds;
                    if (m_Timer >= 1f)
                    {
                        // Clamped so the black overlay in Draw stays at full alpha.
                        m_Timer = 1f;

                        NewtonGame Game = (NewtonGame)ScreenManager.Game;
                        Game.SaveGame(); //save the game

                        //test to see if they've won the game
                        bool GameWon = true;
                        // Only finishing location 3, index 4 can end the game; then every level of
                        // every location must be complete, and both loops stop at the first
                        // incomplete level.
                        if ((m_LevelIndex == 4) 
                         && (m_Location == 3))
                        {
                            //we're at the last level, so we need to end the game
                            //figure out if they've won or lost
                            for (int Location = 0; (Location < NewtonGame.NumLocations) && (GameWon != false); Location++)
                            {
                                for (int Index = 0; (Index < NewtonGame.NumLevelsPerLocation)&& (GameWon != false); Index++)
                                {
                                    if (Game.IsLevelComplete(Location, Index) == false)
                                    {
                                        GameWon = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            GameWon = false;
                        }

                        if (GameWon)
                        {
                            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new PreOutroScreen());
                        }
                        else
                        {
                            // Levels follow in order: location 0, index 4 leads to location 1,
                            // index 0; past location 3 it stays on location 3, index 4.
                            int NewIndex = m_LevelIndex + 1;
                            int NewLocation = m_Location;
                            if (NewIndex > 4)
                            {
                                NewLocation = m_Location + 1;
                                NewIndex = 0;
                                if (NewLocation > 3)
                                {
                                    NewLocation = 3;
                                    NewIndex = 4;
                                }
                            }

                            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, 
                                new BackgroundScreen(),
                                new LevelSelectScreen(NewLocation, NewIndex));
                        }
                    }
                    break;
            }
        }

        private void SetupTextLines()
        {
            // Upper-cased before measuring, so the widths match the text Draw renders.
            string text = m_SpeechLines[m_CurrentLine].Text;
            text = text.ToUpper();
            m_TextLines.Clear();

            float TextWidth = m_Font.MeasureString(text).X;
            // Lines no wider than kMaxTextWidth stay whole; longer ones are split on single spaces
            // and packed greedily.
            if (TextWidth > kMaxTextWidth)
            {
                string[] Words = text.Split(" ".ToCharArray());
                StringBuilder LineBuilder = new StringBuilder();
                //create the first line
                for (int i = 0; i < Words.Length; ++i)
                {
                    // A word always goes on an empty line, even if it alone is wider than
                    // kMaxTextWidth.
                    if (LineBuilder.Length == 0)
                    {
                        LineBuilder.Append(Words[i]);
                    }
                    else
                    {
                        // Width the line would have with a space and the next word added; for
                        // example 300 + 10 + 80 = 390, which is not under 380, so the word starts
                        // a new line.
                        float LineWidth = m_Font.MeasureString(LineBuilder.ToString()).X + m_Font.MeasureString(" ").X + m_Font.MeasureString(Words[i]).X;
                        if (LineWidth < kMaxTextWidth)
                        {
                            LineBuilder.AppendFormat(" {0}", Words[i]);
                        }
                        else
                        {   //push this line onto the list and start on a new one
                            m_TextLines.Add(LineBuilder.ToString());
                            // Setting Length to 0 empties the builder so it can be reused for the
                            // next line.
                            LineBuilder.Length = 0;
                            LineBuilder.Append(Words[i]);
                        }
                    }
                }
                //if we have any text left, push it onto the list
                if (LineBuilder.Length > 0)
                {
                    m_TextLines.Add(LineBuilder.ToString());
                }
            }
            else
            {
                m_TextLines.Add(text);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // Full opacity, except while the box fades in, when alpha follows the timer from 0 to
            // 1.
            float Alpha = 1f;
            if (m_CurrentStage == Stage.FadeInBox)
            {
                Alpha = m_Timer;
            }

            // Coordinates assume a 1280 by 720 screen, with the box 160 px in from each side.
            Rectangle FullScreenRect = new Rectangle(0, 0, 1280, 720);
            ScreenManager.SpriteBatch.Draw(m_BlankTexture, FullScreenRect, new Color(0, 0, 0, Alpha * 0.15f));

            //first draw a black border box
            Rectangle BorderBox = new Rectangle(159, kSpeechBoxY - 1, kSpeechBoxWidth + 2, kSpeechBoxHeight + 2);
            // The border box is one pixel larger on every side than the colour box drawn over it,
            // which leaves a one-pixel black outline.
            Rectangle ColorBox = new Rectangle(160, kSpeechBoxY, kSpeechBoxWidth, kSpeechBoxHeight);
            ScreenManager.SpriteBatch.Draw(m_SpeechBoxTexture, BorderBox, new Color(0, 0, 0, Alpha));
            ScreenManager.SpriteBatch.Draw(m_SpeechBoxTexture, ColorBox, new Color(1f, .92f, .8f, Alpha));

            // Clamped because m_CurrentLine equals Count after the Talking stage ends, and Draw
            // still shows the last line during the fade-out.
            int index = System.Math.Min(m_CurrentLine, m_SpeechLines.Count - 1);
            bool RightSideSpeaking = !m_SpeechLines[index].ScientistSays;

            Rectangle SpeakingSprite = new Rectangle();
            bool DrawPicture = false;
            bool PictureRightSide = false;
            Vector2 PicturePos = new Vector2();
            float TextIndent = 0;
            // No portrait or text is drawn while the box fades in, because SetupTextLines has not
            // run yet.
            if (m_CurrentStage == Stage.FadeOutScreen || m_CurrentStage == Stage.Talking)
            {
                if (RightSideSpeaking)
                {
                    SpeakingSprite = m_DrDenaliSprite;
                    DrawPicture = true;
                    PictureRightSide = true;
                    TextIndent = kRightTextIndent;
                }
                else
                {
                    SpeakingSprite = m_DrScientistSprite;
                    DrawPicture = true;
                }
            }

            // Aligns the portrait's bottom with the box's bottom, so a portrait taller than 256 px
            // rises above the box.
            PicturePos = new Vector2(0, kSpeechBoxY - (SpeakingSprite.Height - kSpeechBoxHeight));
            if (PictureRightSide)
            {
                PicturePos.X = ColorBox.X + ColorBox.Width - SpeakingSprite.Width;
            }
            else
            {
                PicturePos.X = ColorBox.X;
            }

            if (DrawPicture)
            {
                // The text area is narrowed by the portrait width and, for the left speaker, moved
                // right past the portrait.
                ColorBox.Width = ColorBox.Width - SpeakingSprite.Width;
                if (!PictureRightSide)
                {
                    ColorBox.X = ColorBox.X + SpeakingSprite.Width;
                }

                //draw the text
                Vector2 TextPos = new Vector2(ColorBox.X + TextIndent, ColorBox.Y + 0.5f * ColorBox.Height);
                // Starts half the total line spacing above the box centre so the block is centred;
                // three lines start 32 px above the centre.
                TextPos.Y -= (m_TextLines.Count - 1) * 0.5f * kLineSpacing;

                foreach (string s in m_TextLines)
                {
                    Vector2 LineTextPos = TextPos;
                    // Each line is raised by half its measured height, then snapped to whole
                    // pixels.
                    LineTextPos.Y -= 0.5f * m_Font.MeasureString(s).Y;
                    LineTextPos.Y = (int)LineTextPos.Y;
                    // A black copy one pixel down and to the right gives the white text a drop
                    // shadow.
                    ScreenManager.SpriteBatch.DrawString(m_Font, s, LineTextPos + new Vector2(1, 1), Color.Black);
                    ScreenManager.SpriteBatch.DrawString(m_Font, s, LineTextPos, Color.White);

                    TextPos.Y += kLineSpacing;
                }
                
                ScreenManager.SpriteBatch.Draw(m_Sprites.Texture, PicturePos, SpeakingSprite, Color.White);
            }

            if (m_CurrentStage == Stage.FadeOutScreen)
            {
                Alpha = m_Timer;
                // Drawn last so the fade to black covers the box, the text and the portrait.
                ScreenManager.SpriteBatch.Draw(m_BlankTexture, FullScreenRect, new Color(0, 0, 0, Alpha));
            }
            ScreenManager.SpriteBatch.End();
        }
    }
}
