using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        #region Fields
        /// <summary>
        /// Entries in display order, top to bottom; selectedEntry is an index into this list.
        /// </summary>
        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Starts on the first entry and is kept within 0..Count-1 by the wrap-around in
        /// HandleInput.
        /// </summary>
        protected int selectedEntry = 0;
        private string menuTitle;
        #endregion

        #region Properties
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        #endregion

        #region Update and Draw
        public override void HandleInput(InputState input)
        {
            // With no entries, the menu takes no input at all, cancel included, so a subclass
            // without entries must handle its own back-out.
            if (menuEntries.Count == 0)
                return;

            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedEntry--;
                ScreenManager.PlayNextMenuSound();

                // Moving up from the first entry wraps to the last.
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;
                ScreenManager.PlayNextMenuSound();

                // Moving down from the last entry wraps to the first.
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Only one action runs per call, checked in this order: select, right, left,
                // cancel.
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                OnIncreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                OnDecreaseEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        protected virtual void OnIncreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[selectedEntry].OnIncreaseEntry(playerIndex);
        }

        protected virtual void OnDecreaseEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[selectedEntry].OnDecreaseEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.PlayNextMenuSound();
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        public override void Update(GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Null input keeps the base from handling input; this screen handles it itself below,
            // after the entries have been updated with the current selection.
            base.Update(gameTime, null, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // The highlight shows only while this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }

            if (inputState != null)
            {
                HandleInput(inputState);
            }
        }
        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

			Vector2 position = new Vector2(400, 300);
			// Squaring eases the slide, e.g. TransitionPosition 0.5 gives 0.25, so entries sit 64
			// px left while on, or 128 px right while off.
			float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

			// slide the menu in from the left while transitioning on
			if (ScreenState == Game.ScreenState.TransitionOn)
				position.X -= transitionOffset * 256;
			else
				position.X += transitionOffset * 512;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			// Draw each menu entry in turn.
			for (int i = 0; i < menuEntries.Count; i++)
			{
				MenuEntry menuEntry = menuEntries[i];

				bool isSelected = IsActive && (i == selectedEntry);

				menuEntry.Draw(this, position, isSelected, gameTime);
				// Entries stack downward by each entry's own height.
				position.Y += menuEntry.GetHeight(this);
			}


            position = new Vector2(400, 250);
            Vector2 titleOrigin = new Vector2(0, 0);
            Color titleColor = new Color(192, 0, 0, (int)TransitionAlpha);
            float titleScale = 1.25f;

            // The title rises by up to 100 px during transitions.
            position.Y -= transitionOffset * 100;

            // Draw the menu title
            spriteBatch.DrawString(font, menuTitle, position + new Vector2(1, 1), new Color(0, 0, 0, (int)TransitionAlpha), 0, titleOrigin, titleScale, SpriteEffects.None, 0);
            // The black copy at (+1, +1) is drawn first, so it shows as a drop shadow under the
            // red title.
            spriteBatch.DrawString(font, menuTitle, position, titleColor, 0, titleOrigin, titleScale, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        
        #endregion
    }
}
