/*
 * Plays an ending sequence: on the first active update it starts a voice-over and shows three
 * timed captions in a speech box, then slides a box in from the right and a carousel of four
 * bottle images the player can rotate, each with a one-caption tagline. Update owns the shared
 * state: m_SpeechTimer selects captions, m_PlayingIntroVoiceOver switches to carousel mode once
 * every part's EndTime has passed, m_FadeInAfterIntroVO counts from 1 to 0 to slide the box in and
 * lift the dimming, and m_CurrentBottle eases toward the m_TargetBottle that HandleInput sets.
 * Draw reads this state. B or Start stops the voice-over and loads the level select screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Text;

namespace Game
{
	class OutroScreen : GameScreen
	{
		const int kSpeechBoxWidth = 960;
		const int kSpeechBoxY = 360;
		const int kSpeechBoxHeight = 256;
		const float kMaxTextWidth = 256f;
		const float kLineSpacing = 32f;
		const float kRightTextIndent = 72f;

		const float kMinViewDifference = 0.05f;
		const float kBottleSpeed = 5f;

		const float kVoiceOverDelay = 1f;

		const float kOutroboxXPos = 736f;
		const float kOutroboxYPos = 240f;

		const float kIntroVODarken = 0.90f;
		/// <summary>
		/// The outro box starts this far right of its resting X, so its left edge begins at 1476
		/// and slides to 736.
		/// </summary>
		const float kOffscreenAmount = kOutroboxXPos+4;
		const float kBottleXOffset = -240f;
		
		/// <summary>
		/// A caption that is uppercased and word-wrapped once at construction; Draw shows it while
		/// StartTime &lt;= m_SpeechTimer &lt; EndTime.
		/// </summary>
		private class SpeechPart
		{
			public bool IsScientist = false;
			public List<string> Lines;
			public float StartTime = 0f;
			public float EndTime = 0f;

			public SpeechPart(bool Scientist, string Text, SpriteFont Font, float StartTime, float EndTime)
			{
				this.StartTime = StartTime;
				this.EndTime = EndTime;
                Lines = new List<string>();

				IsScientist = Scientist;

				Text = Text.ToUpper();

				// Wraps the text into lines no wider than kMaxTextWidth.
				if (Font.MeasureString(Text).X > kMaxTextWidth)
				{
					// Greedy wrap on single spaces: a word joins the current line if the line plus
					// a space plus the word measures strictly under kMaxTextWidth, otherwise the
					// line is stored and the word starts a new one. A single word wider than the
					// limit still gets its own unbroken line.
					string[] words = Text.Split(" ".ToCharArray());
					StringBuilder line = new StringBuilder();
					for (int i = 0; i < words.Length; ++i)
					{
						if (line.Length == 0)
							line.Append(words[i]);
						else
						{
							float length = Font.MeasureString(line.ToString()).X + Font.MeasureString(" ").X + Font.MeasureString(words[i]).X;
							if (length < kMaxTextWidth)
								line.AppendFormat(" {0}", words[i]);
							else
							{
								Lines.Add(line.ToString());
								line.Length = 0;
								line.Append(words[i]);
							}
						}
					}

					// Stores the last partly filled line, which the loop never flushes.
					if (line.Length > 0)
						Lines.Add(line.ToString());
				}
				else
				{
					Lines.Add(Text);
				}
			}
		}

		Texture2D m_BG;
		Texture2D m_Outrobox;

		SpriteFont m_Font;

		Texture2D m_SpeechBoxTexture;
		Texture2D m_DrScientistSprite;
		Texture2D m_DrDenaliSprite;

		/// <summary>
		/// m_CurrentBottle is a fractional index in [0,4) giving the bottle facing front;
		/// m_TargetBottle is the whole-number index the player picked.
		/// </summary>
		float m_CurrentBottle = 0f;
		float m_TargetBottle = 0f;
		Texture2D[] m_LanvaVikImages = new Texture2D[4];

		bool m_PlayedIntroVoiceOver = false;
		/// <summary>
		/// Starts true, so carousel input is ignored until the intro captions have all ended; once
		/// false it never becomes true again.
		/// </summary>
		bool m_PlayingIntroVoiceOver = true;
		float m_SpeechTimer = 0f;
		/// <summary>
		/// Stays 1 during the intro, then falls to 0 over about one second.
		/// </summary>
		float m_FadeInAfterIntroVO = 1f;
		List<SpeechPart> m_Parts = new List<SpeechPart>();
		/// <summary>
		/// Starts at -1, so the first carousel frame always differs from the target and loads the
		/// tagline for bottle 0.
		/// </summary>
		int m_TaglineBottle = -1;

		public OutroScreen()
		{
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
		}

		public override void LoadContent()
		{
			base.LoadContent();

			m_BG = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\BG_Intro");

			m_LanvaVikImages[0] = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\FE_LanvaVik_Denali");
			m_LanvaVikImages[1] = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\FE_LanvaVik_Matterhorn");
			m_LanvaVikImages[2] = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\FE_LanvaVik_Fiji");
			m_LanvaVikImages[3] = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\FE_LanvaVik_Cyprus");

			m_SpeechBoxTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Speech_box");
			m_DrDenaliSprite = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\HUD_Dr_Denali");
			m_DrScientistSprite = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\HUD_Dr_Scientist");

			m_Font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");

			m_Outrobox = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Outrobox");
		}

		public override void HandleInput(InputState inputState)
		{
			base.HandleInput(inputState);

			PlayerIndex pi;
			// Tested outside the voice-over check, so the player can skip during the intro as
			// well.
			if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out pi) ||
				inputState.IsNewButtonPress(Buttons.Start, ControllingPlayer, out pi))
			{
				GoToNextScreen();
			}

			if (!m_PlayingIntroVoiceOver)
			{
				if (inputState.IsMenuNextStage(ControllingPlayer))
				{
					// Next steps 0 to 3 and wraps from 3 to 0; Previous below steps down and wraps
					// from 0 to 3, its return only skipping that wrap.
					if (m_TargetBottle < 3f)
					{
						m_TargetBottle += 1f;
						ScreenManager.PlayNextMenuSound();
					}
					else
					{
						m_TargetBottle = 0f;
						ScreenManager.PlayNextMenuSound();
					}
				}
				if (inputState.IsMenuPrevStage(ControllingPlayer))
				{
					if (m_TargetBottle > 0f)
					{
						m_TargetBottle -= 1f;
						ScreenManager.PlayNextMenuSound();
						return;
					}

					m_TargetBottle = 3f;
					ScreenManager.PlayNextMenuSound();
				}
			}
		}

		private void GoToNextScreen()
		{
			NewtonGame game = (NewtonGame)ScreenManager.Game;

			game.Audio.StopVoiceOver();

			LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new LevelSelectScreen((int)SubGame.eSubGame.Last, 0));
		}

		public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);

			// Turns the frame's millisecond component into seconds, e.g. 16 ms gives 0.016.
			float elapsed = gameTime.ElapsedGameTime.Milliseconds / 1000f;

			if (IsActive)
			{
				// The first active frame only starts the voice-over and loads the intro captions;
				// the timer begins advancing on the next frame.
				if (!m_PlayedIntroVoiceOver)
				{
					m_PlayedIntroVoiceOver = true;
					NewtonGame game = (NewtonGame)ScreenManager.Game;
					game.Audio.PlayVoiceOver("Final Extro");
					SetupIntroSpeech();
				}
				else
				{
					// The intro lasts while any part's EndTime is still ahead of the timer; the
					// last intro caption ends at 10 seconds.
					bool stillPlayingVoiceOver = false;
					m_SpeechTimer += elapsed;
					foreach (SpeechPart part in m_Parts)
						if (part.EndTime > m_SpeechTimer)
						{
							stillPlayingVoiceOver = true;
							break;
						}

					if (!stillPlayingVoiceOver || !m_PlayingIntroVoiceOver)
					{
						m_PlayingIntroVoiceOver = false;
						// The tagline is rebuilt only when the chosen bottle changes. Because the
						// timer is reset to 0 every carousel frame, its 0 to 3 window keeps it on
						// screen for good.
						if (m_TaglineBottle != (int)m_TargetBottle)
						{
							m_TaglineBottle = (int)m_TargetBottle;
							SetupSpeech(m_TaglineBottle);
						}
					}
				}

				if (!m_PlayingIntroVoiceOver)
				{
					m_SpeechTimer = 0f;
					m_FadeInAfterIntroVO -= elapsed;
					if (m_FadeInAfterIntroVO <= 0f)
						m_FadeInAfterIntroVO = 0f;
				}

				// Don't move the bottles until they're on screen
				if (!m_PlayingIntroVoiceOver)
				{
					// Takes the short way round the ring of four: target 0 with current 3.5 gives
					// -3.5, adjusted to 0.5, so the carousel moves forward and wraps past 4 back
					// to 0.
					float diff = m_TargetBottle - m_CurrentBottle;
					if (diff > 2f)
						diff -= 4f;
					if (diff < -2f)
						diff += 4f;

					// Move the bottles towards the target
					float absDiff = Math.Abs(diff);
					// The step is proportional to the remaining distance, so the motion eases out;
					// the 0.05 floor lets it finish, and Math.Min stops it overshooting. With a
					// distance of 1 and elapsed 0.016 the step is 0.08.
					absDiff = Math.Max(kMinViewDifference, absDiff);
					if (diff < 0f)
					{
						diff = Math.Min(-diff, elapsed * kBottleSpeed * absDiff);
						m_CurrentBottle -= diff;
					}
					else if (diff > 0f)
					{
						diff = Math.Min(diff, elapsed * kBottleSpeed * absDiff);
						m_CurrentBottle += diff;
					}
				}

				// Both indices are wrapped back into [0,4) after moving.
				while (m_TargetBottle < 0)
					m_TargetBottle += 4f;
				while (m_TargetBottle >= 4)
					m_TargetBottle -= 4f;

				// Clamp the bottles to within [0,4)
				while (m_CurrentBottle < 0)
					m_CurrentBottle += 4f;
				while (m_CurrentBottle >= 4)
					m_CurrentBottle -= 4f;
			}
		}

		/// <summary>
		/// Tagline order matches m_LanvaVikImages. Any other index leaves m_Parts empty.
		/// </summary>
		private void SetupSpeech(int Bottle)
		{
			m_Parts.Clear();

			switch (Bottle)
			{
				case 0:
					m_Parts.Add(new SpeechPart(true, "Smell man fresh like lightning and bear growls", m_Font, 0f, 3f));
					break;

				case 1:
					m_Parts.Add(new SpeechPart(true, "Smell man fresh like avalanches and mountain climbing", m_Font, 0f, 3f));
					break;

				case 2:
					m_Parts.Add(new SpeechPart(true, "Smell man fresh like shark bites and hunting", m_Font, 0f, 3f));
					break;

				case 3:
					m_Parts.Add(new SpeechPart(true, "Smell man fresh like sword fights and concussion", m_Font, 0f, 3f));
					break;
			}
		}

		private void SetupIntroSpeech()
		{
			m_Parts.Clear();
			// Nothing shows for the first half second, as the first caption starts at 0.5.
			m_Parts.Add(new SpeechPart(true, "Today you are victorious cause you smell like a man.", m_Font, 0.5f, 3f));
			m_Parts.Add(new SpeechPart(true, "But now you can smell like a fresher man.", m_Font, 3f, 6f));
			m_Parts.Add(new SpeechPart(true, "Smell fresh. Smell like a man. Smell man fresh.", m_Font, 6f, 10f));
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

			ScreenManager.SpriteBatch.Draw(m_BG, new Vector2(), Color.White);

			// Eases the slide with a sine: at a fade of 1 the offset is 740, at 0.5 about 217, and
			// at 0 it is 0. The box is shifted right by it and the bottles left, so they enter
			// from opposite sides.
			float offScreen = kOffscreenAmount * (1f - (float)Math.Sin((1f - m_FadeInAfterIntroVO) * 0.5f * MathHelper.Pi));
			ScreenManager.SpriteBatch.Draw(m_Outrobox, new Vector2(kOutroboxXPos + offScreen, kOutroboxYPos), null, Color.White, 0f, new Vector2(0f, 0f), 1.0f, SpriteEffects.None, 0f);

			float[] BottleBrightnesses = new float[4];
			float[] BottleXPositions = new float[4];
			for (int i = 0; i < 4; ++i)
			{
				// Places each bottle on a circle at angle (current - i) / 4 * 2π: the front bottle
				// has brightness 1 at x offset 0, the opposite one 0.25. With current 0, bottle 1
				// sits at x offset -200 with brightness 0.625.
				float diff = m_CurrentBottle - i;
				float position = ((diff / 4f) * 2f * MathHelper.Pi);
				BottleBrightnesses[i] = MathHelper.Lerp(0.25f, 1f, 0.5f + 0.5f * (float)Math.Cos(position));
				BottleXPositions[i] = 200f * (float)Math.Sin(position);
			}

			// Draw the bottles now
			for (int i = 0; i < 4; ++i)
			{
				// Find the dimmest bottle and draw it
				float minBrightness = float.MaxValue;
				// Painter's order: each pass draws the dimmest remaining bottle and then marks it
				// with MaxValue so later passes skip it, leaving the front bottle drawn last and
				// on top. On equal brightness the lower index wins.
				int dimmest = -1;
				for (int j = 0; j < 4; ++j)
				{
					if (BottleBrightnesses[j] < minBrightness)
					{
						dimmest = j;
						minBrightness = BottleBrightnesses[j];
					}
				}

				// The origin is the image centre and brightness doubles as the scale, so dimmer
				// bottles are also smaller; the front bottle is centred at x 400 once fully in.
				ScreenManager.SpriteBatch.Draw(m_LanvaVikImages[dimmest], new Vector2(640f + BottleXPositions[dimmest] +
					kBottleXOffset - offScreen, 360f), null, Color.White, 0f, 0.5f * new Vector2(m_LanvaVikImages[dimmest].Width, m_LanvaVikImages[dimmest].Height), BottleBrightnesses[dimmest], SpriteEffects.None, 0f);

				// Simulate wiping the brightness
				BottleBrightnesses[dimmest] = float.MaxValue;
			}

			ScreenManager.SpriteBatch.End();

			// Dims the scene while the box slides in; at a fade of 1 the overlay alpha is 229.
			if (m_FadeInAfterIntroVO > 0f)
				ScreenManager.FadeBackBufferToBlack((int)(255 * m_FadeInAfterIntroVO * kIntroVODarken));
		
			foreach (SpeechPart part in m_Parts)
			{
				// Only the first part whose window contains the timer is drawn, because of the
				// break below.
				if (part.StartTime <= m_SpeechTimer && part.EndTime > m_SpeechTimer)
				{
					ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

					Rectangle outline;
					Rectangle textbox;
					if (m_PlayingIntroVoiceOver)
					{
						// In intro mode a 960x256 speech box is drawn at (160, 360) with a
						// one-pixel black outline; in carousel mode the area is the outro box's
						// rectangle shifted by the slide offset, and no box texture is drawn here.
						outline = new Rectangle ( 159, kSpeechBoxY-1, kSpeechBoxWidth+2, kSpeechBoxHeight+2 );
						textbox = new Rectangle ( 160, kSpeechBoxY, kSpeechBoxWidth, kSpeechBoxHeight );

						ScreenManager.SpriteBatch.Draw(m_SpeechBoxTexture, outline, Color.Black);
						ScreenManager.SpriteBatch.Draw(m_SpeechBoxTexture, textbox, Color.White);
					}
					else
					{
						outline = new Rectangle((int)kOutroboxXPos - 1, (int)kOutroboxYPos - 1, m_Outrobox.Width + 2, m_Outrobox.Height + 2);
						textbox = new Rectangle((int)kOutroboxXPos, (int)kOutroboxYPos, m_Outrobox.Width, m_Outrobox.Height);

						outline.X += (int)offScreen;
						textbox.X += (int)offScreen;
					}

					bool RightSide = !part.IsScientist;

					// Let us draw the sprite too
					bool PortraitOnRight = false;
					Vector2 point = new Vector2();

					float TextIndent = 0.0f;

					Texture2D texture;
					// Carousel mode always takes the right-hand layout with the text indent,
					// though the portrait itself is drawn only during the intro; every part here
					// is built with IsScientist true, so the intro uses the left-hand portrait.
					if (RightSide || !m_PlayingIntroVoiceOver)
					{
						texture = m_DrDenaliSprite;
						PortraitOnRight = true;
						TextIndent = kRightTextIndent;
					}
					else
						texture = m_DrScientistSprite;

					// Aligns the portrait's bottom edge with the speech box bottom: y = 360 -
					// (height - 256).
					point = new Vector2(0f, kSpeechBoxY - (texture.Height - kSpeechBoxHeight));
					if (PortraitOnRight)
						point.X = textbox.X + textbox.Width - texture.Width;
					else
						point.X = textbox.X;

					// The portrait's width is taken off the text area, and for a left portrait the
					// text starts just after it.
					textbox.Width -= texture.Width;
					if (!PortraitOnRight)
						textbox.X += texture.Width;

					// Centres the block of lines vertically: with three lines the first starts 32
					// pixels above the box's centre.
					Vector2 position = new Vector2(textbox.X + TextIndent, textbox.Y + 0.5f * textbox.Height);
					position.Y -= (part.Lines.Count - 1) * 0.5f * kLineSpacing;

					foreach (string s in part.Lines)
					{
						Vector2 drawpos = position;
						drawpos.Y -= 0.5f * m_Font.MeasureString(s).Y;
						// Each line is centred on its own height and snapped to a whole pixel
						// before its shadow and text are drawn.
						drawpos.Y = (int)drawpos.Y;
						ScreenManager.SpriteBatch.DrawString(m_Font, s, drawpos + new Vector2(1, 1), Color.Black);
						ScreenManager.SpriteBatch.DrawString(m_Font, s, drawpos, Color.White);
						position.Y += kLineSpacing;
					}

					if (m_PlayingIntroVoiceOver)
						ScreenManager.SpriteBatch.Draw(texture, point, Color.White);

					ScreenManager.SpriteBatch.End();

					ScreenManager.DrawSelectBack(false, true);

					break;
				}
			}

			// The screen transition fade is drawn on top of everything else.
			if (TransitionPosition > 0.0f)
				ScreenManager.FadeBackBufferToBlack((int)(TransitionPosition * 255.0f));
		}
	}
}
