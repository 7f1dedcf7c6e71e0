/*
 * Shows a popup message on top of other screens, with optional button hints appended to the text
 * when it is built. HandleInput raises Accepted or Cancelled with the index of the player who
 * pressed, then exits the screen. Draw dims what lies behind it and centres the text on a gradient
 * panel with a one-pixel dark outline, using the two textures LoadContent loads, so LoadContent
 * must run first.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
	#region Message Box Screen

	/// <summary>
	/// A popup message box screen, used to display "are you sure?"
	/// confirmation messages.
	/// </summary>
	class MessageBoxScreen : GameScreen
	{
		string message;
		Texture2D gradientTexture;
		Texture2D whiteTexture;

		public enum ButtonPrompt
		{
			None,
			OK,
			OKCancel
		};

		public event EventHandler<PlayerIndexEventArgs> Accepted;
		public event EventHandler<PlayerIndexEventArgs> Cancelled;

		/// <summary>
		/// Prompt picks the suffix: OKCancel appends two hint lines, OK appends one built from
		/// OKText only, and None leaves the message as given, so CancelText matters only for
		/// OKCancel.
		/// </summary>
		public MessageBoxScreen(string message, ButtonPrompt Prompt, string OKText, string CancelText)
		{
			string OKCancelButtonString = "\nA BUTTON: " + OKText + "\nB BUTTON: " + CancelText;
			string SinglePromptButtonString = "\nA BUTTON: " + OKText;
			if (Prompt == ButtonPrompt.OKCancel)
				this.message = message + OKCancelButtonString;
			else if (Prompt == ButtonPrompt.OK)
				this.message = message + SinglePromptButtonString;
			else
				this.message = message;

			IsPopup = true;
			TransitionOnTime = TimeSpan.FromSeconds(0.2);
			TransitionOffTime = TimeSpan.FromSeconds(0.2);
		}

		public override void LoadContent()
		{
			ContentManager content = ScreenManager.Game.Content;
			gradientTexture = content.Load<Texture2D>("gradient");
			whiteTexture = content.Load<Texture2D>("blank");
		}
	
		#region Handle Input

		public override void HandleInput(InputState input)
		{
			PlayerIndex playerIndex;
			// Select is tested first, so if select and cancel both register in one frame only
			// Accepted fires; with no subscribers the screen still exits.
			if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
			{
				if (Accepted != null)
					Accepted(this, new PlayerIndexEventArgs(playerIndex));

				ExitScreen();
			}
			else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
			{
				if (Cancelled != null)
					Cancelled(this, new PlayerIndexEventArgs(playerIndex));

				ExitScreen();
			}
		}

		#endregion

		#region Draw

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			SpriteFont font = ScreenManager.Font;

			// Integer arithmetic; at full alpha, 255 * 2 / 3 = 170, so the background stays partly
			// visible.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
			Vector2 textSize = font.MeasureString(message);
			// Centres the text in the viewport, e.g. a 1280x720 viewport and 400x100 text give
			// (440, 310).
			Vector2 textPosition = (viewportSize - textSize) / 2;

			// Pads the text by 32 pixels left and right and 16 above and below; the example above
			// gives a panel of (408, 294, 464, 132).
			Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - 32,
															(int)textPosition.Y - 16,
															(int)textSize.X + 32 * 2,
															(int)textSize.Y + 16 * 2);

			// One pixel larger on every side and drawn first, so the gradient covers all of it
			// except a one-pixel border.
			Rectangle outlineBackgroundRectangle = new Rectangle((int)textPosition.X - 32 - 1,
																(int)textPosition.Y - 16 - 1,
																(int)textSize.X + 32 * 2 + 2,
																(int)textSize.Y + 16 * 2 + 2);
			// Using TransitionAlpha as alpha makes the panel, outline and text fade in and out
			// with the screen transition.
			Color gradientColour = new Color(255, 255, 255, (int)TransitionAlpha);
			Color outlineColour = new Color(0, 0, 0, (int)TransitionAlpha);
			// Begin the sprite batch effect.
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			// Draw the background rectangle.
			spriteBatch.Draw(whiteTexture, outlineBackgroundRectangle, outlineColour);	
			spriteBatch.Draw(gradientTexture, backgroundRectangle, gradientColour);

			// Draw the message box text.
			spriteBatch.DrawString(font, message, textPosition + new Vector2(1,1), new Color ( 0, 0, 0, (int)TransitionAlpha ) );
			// Drawn over a black copy offset one pixel down and right, which gives the text a drop
			// shadow.
			spriteBatch.DrawString(font, message, textPosition, gradientColour );
			
			// End the sprite batch effect.
			spriteBatch.End();
		}

		#endregion
	}
	#endregion
}
