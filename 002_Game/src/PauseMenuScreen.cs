/*
 * Builds a popup pause menu over the gameplay screen with entries to resume, view controls, view
 * level help, optionally turn off tutorials, and quit to the level select screen. The constructor
 * creates the entries, hooks each entry's Selected event to a handler and adds them in display
 * order. Quitting and disabling tutorials both push a confirmation MessageBoxScreen, and the real
 * action runs only from that box's Accepted event. The location and level indices are kept so that
 * quitting can hand them to the new LevelSelectScreen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using NewtonLevel;


namespace Game
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Saved only so they can be passed to the LevelSelectScreen built when the player confirms
        /// quitting.
        /// </summary>
        private int m_LocationIndex;
        private int m_LevelIndex;

        private Level m_Level;
        private MenuEntry m_DisableTutorialEntry;
        private GameplayScreen m_GameScreen;

        public PauseMenuScreen(int LocationIndex, int LevelIndex, Level Level, GameplayScreen GameScreen) :
            base("PAUSED")
        {
            IsPopup = true;
            m_GameScreen = GameScreen;

            m_Level = Level;
            m_LocationIndex = LocationIndex;
            m_LevelIndex = LevelIndex;

            // Add the options
            MenuEntry ResumeGameMenuEntry = new MenuEntry("RESUME GAME");
            MenuEntry controlsEntry = new MenuEntry("CONTROLS");
            MenuEntry levelHelpEntry = new MenuEntry("HELP");
            MenuEntry quitGameMenuEntry = new MenuEntry("QUIT GAME");
            // Null means the entry was not offered; the check before adding it to the menu relies
            // on this.
            m_DisableTutorialEntry = null;
            // Offered only for location 0, levels 0 to 2, and only while tutorials are on. For
            // example, location 0 and level 2 show it, but level 3 does not.
            if (LocationIndex == 0 && LevelIndex < 3 && ((NewtonGame)GameScreen.ScreenManager.Game).TutorialsEnabled)
            {
                m_DisableTutorialEntry = new MenuEntry("DISABLE TUTORIALS");
                m_DisableTutorialEntry.Selected += DisableTutorialsSelected;
            }

            // Hook up menu event handlers.
            ResumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            levelHelpEntry.Selected += LevelHelpMenuEntrySelected;
            controlsEntry.Selected += HowToPlayMenuEntrySelected;

            MenuEntries.Add(ResumeGameMenuEntry);
            MenuEntries.Add(controlsEntry);
            MenuEntries.Add(levelHelpEntry);
            // Added before quit so that quit stays last: resume, controls, help, then the optional
            // disable entry, then quit.
            if (m_DisableTutorialEntry != null) { MenuEntries.Add(m_DisableTutorialEntry); }
            MenuEntries.Add(quitGameMenuEntry);
        }

        private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(
                "ARE YOU SURE YOU WANT TO RUN AWAY?", MessageBoxScreen.ButtonPrompt.OKCancel, "YES, I'M A GIRLY SMELLING SISSY BOY", "NO, I JUST DEVELOPED MASCULINITY");

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            // Only pushes the confirmation box, so the game is left only if the player accepts it.
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        private void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            NewtonGame Game = (NewtonGame)ScreenManager.Game;
            // Fades out the music and plays the completion sound. It then loads a background
            // screen and a level select screen that receives the saved location and level indices.
            Game.Audio.FadeMusicOut(null);
            ScreenManager.CompleteMenuSFX();
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new LevelSelectScreen(m_LocationIndex, m_LevelIndex));
        }

        private void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PlayNextMenuSound();
            // Uses the index of the player who picked the entry, while the confirmation boxes use
            // ControllingPlayer.
            ScreenManager.AddScreen(new HowToPlayScreen(true), e.PlayerIndex);
        }

        private void LevelHelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.PlayNextMenuSound();
            // Reopens the intro screen for the level being played, so its help can be read again
            // without leaving the pause menu.
            ScreenManager.AddScreen(new LevelIntroScreen(m_Level, false), e.PlayerIndex);
        }

        private void DisableTutorialsSelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmDisableTutorialsMessageBox = new MessageBoxScreen(
                "ARE YOU SURE YOU WANT TO DISABLE TUTORIALS?\n" +
                "THEY CAN ONLY BE TURNED ON AGAIN FROM THE OPTIONS MENU IN THE MAIN MENU.",
                MessageBoxScreen.ButtonPrompt.OKCancel, "YES", "NO");

            confirmDisableTutorialsMessageBox.Accepted += DisableTutorialsAccepted;

            ScreenManager.AddScreen(confirmDisableTutorialsMessageBox, ControllingPlayer);
        }

        /// <summary>
        /// Moves the selection back to the first entry before the disable entry is removed, so the
        /// selected index cannot point past the shorter list. It then clears the game-wide flag and
        /// stops the tutorials running on the gameplay screen. The entry is never added back to
        /// this menu.
        /// </summary>
        private void DisableTutorialsAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Remove Disable Tutorials Menu Entry
            selectedEntry = 0;
            MenuEntries.Remove(m_DisableTutorialEntry);
            ((NewtonGame)ScreenManager.Game).TutorialsEnabled = false;
            m_GameScreen.StopTutorials();
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the screen behind the popup by two thirds of the current transition alpha,
            // so the game stays partly visible while paused.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }
}
