#region File Description
//-----------------------------------------------------------------------------
// MainMenuScreen.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AviFramework;
#endregion

namespace Game
{
        /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        bool m_HasPlayedMusic;

        #region Initialization


        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base( "MAIN MENU" )
        {
            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuEntry( "PLAY GAME" );
            MenuEntry optionsMenuEntry = new MenuEntry( "OPTIONS" );
            MenuEntry howToPlayMenuEntry = new MenuEntry( "CONTROLS" );
            MenuEntry exitMenuEntry = new MenuEntry( "EXIT" );

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            howToPlayMenuEntry.Selected += HowToPlayMenuEntrySelected;
            // EXIT goes through OnCancel, so it asks for the same confirmation as pressing back.
            exitMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add( playGameMenuEntry );
            MenuEntries.Add( optionsMenuEntry );
            MenuEntries.Add( howToPlayMenuEntry );
            MenuEntries.Add( exitMenuEntry );
        }

        #endregion

        #region Update and Draw

        public override void Update( GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            // Call base update first
           
            base.Update( gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen );

        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected( object sender, PlayerIndexEventArgs e )
        {
            ScreenManager.PlayNextMenuSound();
            // Level select is reached through the loading screen, which replaces this menu instead
            // of stacking on it.
            LoadingScreen.Load( ScreenManager,
                                false,
                                e.PlayerIndex,
                                new LevelSelectScreen(0,0) );

        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected( object sender, PlayerIndexEventArgs e )
        {
            ScreenManager.PlayNextMenuSound();
            // Options is stacked on top of this menu, so leaving it comes straight back here.
            ScreenManager.AddScreen( new OptionsMenuScreen( (NewtonGame)this.ScreenManager.Game ), e.PlayerIndex );
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game
        /// </summary>
        protected override void OnCancel( PlayerIndex playerIndex )
        {
            ScreenManager.PlayNextMenuSound();
            // The game only exits if the player accepts. Cancelling just closes the box.
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen( "ABANDON THE WORLD TO A LACK OF FRESHNESS?!?!", MessageBoxScreen.ButtonPrompt.OKCancel, "YES, I'M A GIRLY SMELLING SISSY BOY", "NO, I JUST DEVELOPED MASCULINITY" );
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            ScreenManager.AddScreen( confirmExitMessageBox, playerIndex );

        }

        private void HowToPlayMenuEntrySelected( object sender, PlayerIndexEventArgs e )
        {
            ScreenManager.PlayNextMenuSound();
            ScreenManager.AddScreen( new HowToPlayScreen( false ), e.PlayerIndex );
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted( object sender, PlayerIndexEventArgs e )
        {
            ScreenManager.Game.Exit();
           
        }
        #endregion

        #region Draw

        public override void Draw( GameTime gameTime )
        {
            base.Draw( gameTime );
            if (TransitionPosition == 0)
            {
                // The prompts are drawn only once the screen is fully on, and with no back prompt,
                // unlike the options screen.
                ScreenManager.DrawSelectBack(true,false);

            }
        }
        #endregion

       
    }
}
