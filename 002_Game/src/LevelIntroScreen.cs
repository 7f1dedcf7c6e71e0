/*
 * Shows a popup before a level starts. It lists the level's win conditions as icon-and-text goals,
 * or shows a full tutorial image for tutorial levels. LoadContent builds the goal list from the
 * level's win counters and loads the textures. Update closes the screen on select or cancel,
 * depending on the constructor flag. Draw fades everything by the transition position and shows a
 * continue prompt only when TransitionPosition is zero. LoadContent must run before Draw, which
 * reads the loaded textures and goals.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NewtonLevel;

namespace Game {
	class LevelIntroScreen : GameScreen {
		readonly Vector2 kIntroTextPos = new Vector2(192, 184);
		readonly Vector2 kContinuePos = new Vector2(936, 621);

		Texture2D m_BackgroundTexture;
		SpriteFont m_Font;
		Texture2D m_TutorialTexture;
		Texture2D m_ContinueTexture;
		/// <summary>
		/// True makes menu select close the screen and draws the Continue_A texture. False makes
		/// menu cancel close it and draws the prompt through ScreenManager.DrawSelectBack instead.
		/// </summary>
		bool m_AToContinue;
		Level m_Level;

		float kGoalSpacing = 96;
		List<WinConditionGoal> m_Goals = new List<WinConditionGoal>();

		public LevelIntroScreen(Level Level, bool IsFirst) {
			m_AToContinue = IsFirst;
			IsPopup = true;
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			m_Level = Level;
		}

		public override void LoadContent() {
			base.LoadContent();

			m_BackgroundTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\IntroBG");
			m_Font = ScreenManager.Game.Content.Load<SpriteFont>("Fonts\\menuFont");

			var s = m_Level.Sprites;

			if (m_Level.Win_KillXEnemies > 0) {
				m_Goals.Add(new WinConditionGoal(string.Format("KILL {0} ENEMIES", m_Level.Win_KillXEnemies), s.SourceRectangle("Rules_Kill")));
				// The attack limit is only listed inside the kill check, so a level with
				// Win_WithXAttacks set but no kill count shows no attack goal.
				if (m_Level.Win_WithXAttacks > 0) {
					m_Goals.Add(new WinConditionGoal(string.Format("WITH {0} ATTACKS", m_Level.Win_WithXAttacks), s.SourceRectangle("Rules_Attacks")));
				}
			}
			if (m_Level.Win_SurviveXSeconds > 0) {
				m_Goals.Add(new WinConditionGoal(string.Format("SURVIVE FOR {0} SECONDS", m_Level.Win_SurviveXSeconds), s.SourceRectangle("Rules_Seconds")));
			}
			if (m_Level.Win_DestroyXPortals > 0) { 
				m_Goals.Add(new WinConditionGoal(string.Format("DESTROY {0} PORTALS", m_Level.Win_DestroyXPortals), s.SourceRectangle("Rules_Portal")));
				// The portal condition adds two entries; the second is a fixed line with its own
				// icon.
				m_Goals.Add(new WinConditionGoal("WITH LANVAVIK", s.SourceRectangle("Rules_LanvaVik")));
			}
			if(m_Level.Win_BreakXBones > 0){
				// The bones goal reuses the Rules_Kill icon.
				m_Goals.Add(new WinConditionGoal(string.Format("BREAK {0} BONES", m_Level.Win_BreakXBones), s.SourceRectangle("Rules_Kill")));
			}

			// With no positive win counter, the goal falls back to killing every enemy; for
			// example, NumEnemiesInLevel 12 gives "KILL 12 ENEMIES".
			if (m_Goals.Count == 0) {
				m_Goals.Add(new WinConditionGoal(string.Format("KILL {0} ENEMIES", m_Level.NumEnemiesInLevel), s.SourceRectangle("Rules_Kill")));
			}

			if (m_Level.CurrentLevelType == Level.LevelType.TUTORIAL) {
				// Only indexes 0 to 4 load an image. Any other index leaves m_TutorialTexture
				// null, so Draw shows the goal list instead.
				switch (m_Level.LevelIndex) {
				case 0:
					m_TutorialTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Tut_01");
					break;
				case 1:
					m_TutorialTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Tut_02");
					break;
				case 2:
					m_TutorialTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Tut_03");
					break;
				case 3:
					m_TutorialTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Tut_04");
					break;
				case 4:
					m_TutorialTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Tut_05");
					break;
				default:
					break;
				}
			}
			m_ContinueTexture = ScreenManager.Game.Content.Load<Texture2D>("Sprites\\Continue_A");
		}

		public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen) {
			base.Update(gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen);
			if (inputState != null) {
				PlayerIndex player;
				if ((m_AToContinue && inputState.IsMenuSelect(ControllingPlayer, out player))
					|| (!m_AToContinue && inputState.IsMenuCancel(ControllingPlayer, out player))) {
					ExitScreen();
				}
			}
		}

		public override void Draw(GameTime gameTime) {
			base.Draw(gameTime);

			// TransitionPosition 0 gives full opacity and 1 gives none; 0.25 gives alpha 0.75.
			float alpha = 1.0f - TransitionPosition;

			// The background and tutorial images are drawn centred on the middle of the screen.
			Vector2 spriteCenter = new Vector2(640, 360);
			var backgroundSize = new Vector2(m_BackgroundTexture.Width, m_BackgroundTexture.Height);

			// Immediate sorting draws in call order, so the background goes under everything and
			// each shadow goes under its text.
			ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
			ScreenManager.SpriteBatch.Draw(m_BackgroundTexture, spriteCenter, null, new Color(1, 1, 1, alpha), 0, 0.5f * backgroundSize, 1, SpriteEffects.None, 0);
			if (m_TutorialTexture != null) {
				Vector2 texSize = new Vector2(m_TutorialTexture.Width, m_TutorialTexture.Height);
				ScreenManager.SpriteBatch.Draw(m_TutorialTexture, spriteCenter, null, new Color(1, 1, 1, alpha), 0, 0.5f * texSize, 1, SpriteEffects.None, 0);
			}
			else {
				Vector2 pos = kIntroTextPos;
				Color shadowColour = new Color(0, 0, 0, alpha);
				Color textColour = new Color(1, 1, 1, alpha);
				string intro = "TO COMPLETE THIS LEVEL, YOU MUST:";
				// The shadow is the same string in black, one pixel down and right, drawn before
				// the white text.
				ScreenManager.SpriteBatch.DrawString(m_Font, intro, pos + new Vector2(1, 1), shadowColour);
				ScreenManager.SpriteBatch.DrawString(m_Font, intro, pos, textColour);

				Vector2 textDrawOffset = new Vector2(192, 96);
				// The first goal sits one spacing below the heading, at (192, 280).
				pos.Y += kGoalSpacing;
				foreach (var g in m_Goals) {
					var source = g.SpriteRect;
					ScreenManager.SpriteBatch.Draw(m_Level.Sprites.Texture, pos, source, textColour);

					// Using half the text height as the origin centres each line vertically on
					// pos.Y + 96, level with the middle of the icon row.
					float textOffsetY = m_Font.MeasureString(g.Text).Y * 0.5f;
					ScreenManager.SpriteBatch.DrawString(m_Font, g.Text, pos + textDrawOffset + new Vector2(1, 1), shadowColour, 0, new Vector2(0, textOffsetY), 1, SpriteEffects.None, 0);
					ScreenManager.SpriteBatch.DrawString(m_Font, g.Text, pos + textDrawOffset, textColour, 0, new Vector2(0, textOffsetY), 1, SpriteEffects.None, 0);

					// Goals advance sideways, not down. For example, a 64-pixel icon and 300-pixel
					// text move the next goal 364 pixels right.
					pos.X += g.SpriteRect.Width + m_Font.MeasureString(g.Text).X;
				}
			}

			if (TransitionPosition == 0) {
				if (m_AToContinue) {
					ScreenManager.SpriteBatch.Draw(m_ContinueTexture, kContinuePos, Color.White);
				}
			}
			ScreenManager.SpriteBatch.End();

			// The cancel prompt is drawn after End, only when the screen is fully on and cancel is
			// the exit input set in Update.
			if (TransitionPosition == 0 && !m_AToContinue) {
				ScreenManager.DrawSelectBack(false, true);
			}
		}

		/// <summary>
		/// Pairs a goal's text with its icon's source rectangle in the level's sprite sheet
		/// texture.
		/// </summary>
		struct WinConditionGoal {
			public string Text;
			public Rectangle SpriteRect;
			public WinConditionGoal(string text, Rectangle spriteRect) { Text = text; SpriteRect = spriteRect; }
		}
	}
}
