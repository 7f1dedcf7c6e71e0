using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using NewtonLevelData;
using SpriteSheetRuntime;

namespace Game
{
    // this class controls the text popup box.
    class TutorialPopup : GameScreen
    {
        // Setting up fades, speed for text, and set up for the speech box pop up
        const float kFadeInBoxSpeed = 1f;
        /// <summary>
        /// kTalkSpeed is not used, so in the Talking stage the timer stays 0 and lines move on only
        /// when A is pressed.
        /// </summary>
        const float kTalkSpeed = 0.2f;
        const float kFadeOutSpeed = 1f;
        const int kSpeechBoxWidth = 960;
        const int kSpeechBoxY = 360;
        const int kSpeechBoxHeight = 256;
        const float kMaxTextWidth = 380f;
        const float kLineSpacing = 32f;
        const float kRightTextIndent = 72f;

        // Textures and fonts to be used in popup box
        private SpriteFont m_Font;
        private Texture2D m_BlankTexture;
        private Texture2D m_SpeechBoxTexture;
        private SpriteSheet m_Sprites;
        private Rectangle m_DrScientistSprite;
        private Rectangle m_DrDenaliSprite;

        private Stage m_CurrentStage = Stage.FadeInBox;

        // Further variables for text management
        private float m_Timer;
        private List<NewtonLevelData.LevelData.SpeechLine> m_SpeechLines;
        private int m_CurrentLine = 0;


        List<String> m_TextLines = new List<string>();

        // Setting textures and fonts to be used
        public TutorialPopup(SpriteSheet Sprites, List<NewtonLevelData.LevelData.SpeechLine> SpeechLines)
        {
            // A popup, so the gameplay screen stays drawn beneath the dim overlay.
            this.IsPopup = true;
            m_Sprites = Sprites;
            m_DrScientistSprite = Sprites.SourceRectangle("HUD_Dr_Scientist");
            m_DrDenaliSprite = Sprites.SourceRectangle("HUD_Dr_Denali");
            m_SpeechLines = SpeechLines;
        }

        // Loading the content for textures based on what they are file names.
        public override void LoadContent()
        {
            base.LoadContent();

            m_BlankTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Sprites\\WhiteSquare");
            m_SpeechBoxTexture = this.ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Speech_box");
            m_Font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");
        }

        // Begin timing screen fades with this update method from base abstract class.
        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

            // Convert the elapsed milliseconds to seconds.
            float Seconds = gameTime.ElapsedGameTime.Milliseconds / 1000f;

            switch (m_CurrentStage)
            {
                // If this is the first stage, fade in the speech box that will be used for the text dialogue
                case Stage.FadeInBox:
                    // At speed 1 the box fades in over one second, and the first line is wrapped
                    // only when it finishes.
                    m_Timer += kFadeInBoxSpeed * Seconds;
                    if (m_Timer >= 1f)
                    {
                        m_Timer = 0;
                        m_CurrentStage = Stage.Talking;
                        SetupTextLines();
                    }
                    break;

                case Stage.Talking:
                    Microsoft.Xna.Framework.PlayerIndex Player;
                    // inputState is read here even though base Update allows null, so this screen
                    // needs a non-null input state.
                    if (m_Timer >= 1f || inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out Player))
                    {
                        m_Timer = 0;
                        m_CurrentLine++;
                        // After the last line the screen exits and m_CurrentLine is left one past
                        // the end, which Draw clamps.
                        if (m_CurrentLine >= m_SpeechLines.Count)
                        {
                            ExitScreen();
                        }
                        else
                        {
                            SetupTextLines();
                        }
                    }
                    break;
            }
        }

        void SetupTextLines()
        {
            string Text = m_SpeechLines[m_CurrentLine].Text.ToUpper();
            m_TextLines.Clear();
            // Text under 380 pixels wide is kept as one line and never split.
            if(m_Font.MeasureString(Text).X > kMaxTextWidth)
            {
                // Split the line into multiple ones
                string[] Words = Text.Split(" ".ToCharArray());
                StringBuilder LineBuilder = new StringBuilder();
                for (int i = 0; i < Words.Length; i++)
                {
                    if (LineBuilder.Length == 0)
                    {
                        LineBuilder.Append(Words[i]);
                    }
                    else
                    {
                        float Length = m_Font.MeasureString(LineBuilder.ToString()).X;
                        Length += m_Font.MeasureString(" ").X;
                        Length += m_Font.MeasureString(Words[i]).X;
                        // A single word wider than the limit is still put on its own line and is
                        // never broken.
                        if (Length < kMaxTextWidth)
                        {
                            LineBuilder.AppendFormat(" {0}", Words[i]);
                        }
                        else
                        {
                            m_TextLines.Add(LineBuilder.ToString());
                            // Setting Length to 0 empties the builder so the next line can reuse
                            // it.
                            LineBuilder.Length = 0;
                            LineBuilder.Append(Words[i]);
                        }
                    }
                }
                
                // add the last line
                if (LineBuilder.Length > 0)
                    m_TextLines.Add(LineBuilder.ToString());
            }
            else
            {
                m_TextLines.Add(Text);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Draw a slight opacity black box overlay that covers the whole screen (1280 x 720).  
            // This will be drawn behind the text in the black square for regular gameplay (no text overlay)
            float Opacity = 1f;
            // The dim overlay and the box share the fade-in timer, so both reach full opacity
            // together.
            if (m_CurrentStage == Stage.FadeInBox)
                Opacity = m_Timer;
            ScreenManager.SpriteBatch.Draw(
                m_BlankTexture,
                new Rectangle(0, 0, 1280, 720),
                new Color(0f, 0f, 0f, (0.15f)*Opacity)
            );

            // Draw a slight background to the dialogue box for better contrast
            var BackgroundRect = new Rectangle(159, kSpeechBoxY - 1, kSpeechBoxWidth + 2, kSpeechBoxHeight + 2);
            var FrontRect = new Rectangle(160, kSpeechBoxY, kSpeechBoxWidth, kSpeechBoxHeight);
            ScreenManager.SpriteBatch.Draw(
                m_SpeechBoxTexture,
                BackgroundRect,
                new Color(0f, 0f, 0f, Opacity)
            );
            ScreenManager.SpriteBatch.Draw(
                m_SpeechBoxTexture,
                FrontRect,
                new Color(1f, 0.92f, 0.8f, Opacity)
            );

            // Draw Denali or Dr. Scientist at left/right of the dialogue box
            // depending on which actor speaks the current line
            int CurrentLine = Math.Min(m_CurrentLine, m_SpeechLines.Count - 1);
            bool SpeakerOnRightSide = !m_SpeechLines[CurrentLine].ScientistSays;
            Rectangle CurrentActor = new Rectangle();
            bool DisplayActor = false;
            bool SpeakerReversed = false;
            Vector2 ActorPosition = new Vector2();
            float TextIndent = 0f;
            // Nothing sets FadeOutScreen, so the speaker and text show only while Talking; during
            // the fade-in CurrentActor is empty and nothing is drawn.
            if (m_CurrentStage == Stage.FadeOutScreen || m_CurrentStage == Stage.Talking)
            {
                if (SpeakerOnRightSide)
                {
                    CurrentActor = m_DrDenaliSprite;
                    DisplayActor = true;
                    SpeakerReversed = true;
                    TextIndent = kRightTextIndent;
                }
                else
                {
                    CurrentActor = m_DrScientistSprite;
                    DisplayActor = true;
                }
            }
            // Lines up the portrait's bottom with the box's bottom, so a portrait taller than 256
            // pixels sticks out above it.
            ActorPosition = new Vector2(0f, kSpeechBoxY - (CurrentActor.Height - kSpeechBoxHeight));
            if (SpeakerReversed)
                ActorPosition.X = FrontRect.X + FrontRect.Width - CurrentActor.Width;
            else
                ActorPosition.X = FrontRect.X;

            if (DisplayActor)
            {
                // The text area is narrowed by the portrait's width. A left portrait also shifts
                // the area right.
                FrontRect.Width = FrontRect.Width - CurrentActor.Width;
                if (!SpeakerReversed)
                    FrontRect.X = FrontRect.X + CurrentActor.Width;

                // Our base position
                Vector2 Position = new Vector2(FrontRect.X + TextIndent, FrontRect.Y + 0.5f * FrontRect.Height);
                // Moves the first line up by half the block height so the lines are centred
                // vertically on the box.
                Position.Y -= (m_TextLines.Count - 1) * 0.5f * kLineSpacing;
                foreach (string Line in m_TextLines)
                {
                    Vector2 TextPos = Position;
                    TextPos.Y -= 0.5f * m_Font.MeasureString(Line).Y;

                    // Draw the text for the dialogue with a dark shadow behind it
                    TextPos.Y = (int)TextPos.Y; // Round to int for crisper text.
                    ScreenManager.SpriteBatch.DrawString(m_Font, Line, TextPos + new Vector2(1f, 1f), Color.Black);
                    ScreenManager.SpriteBatch.DrawString(m_Font, Line, TextPos, Color.White);
                    Position.Y += kLineSpacing;
                }

                // The portrait is drawn after the text so it sits above it wherever the two
                // overlap.
                ScreenManager.SpriteBatch.Draw(m_Sprites.Texture, ActorPosition, CurrentActor, Color.White);
            }

            // Fade to black screen if required by level file or finish.
            if (m_CurrentStage == Stage.FadeOutScreen)
            {
                Opacity = m_Timer;
                ScreenManager.SpriteBatch.Draw(
                    m_BlankTexture,
                    new Rectangle(0, 0, 1280, 720),
                    new Color(0f, 0f, 0f, Opacity)
                );
            }

            ScreenManager.SpriteBatch.End();
        }

        private enum Stage 
        { 
            FadeInBox, 
            Talking, 
            FadeOutScreen 
        }
    }
}
