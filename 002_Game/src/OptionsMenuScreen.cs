#region File Description
//-----------------------------------------------------------------------------
// OptionsMenuScreen.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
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
    /// Shows music volume, sound effect volume and a tutorials on/off setting as menu entries,
    /// starting from the values the game holds when the screen is built. Each change handler
    /// updates its local copy and pushes it to the game at once, through SetVolumes or
    /// TutorialsEnabled. It then rebuilds every label through SetMenuEntryText, so the text always
    /// matches the local fields. Both volumes are kept within 0 to 11. Leaving through OnCancel
    /// closes the screen via the base class and then calls SaveGame, which stores the settings that
    /// were already applied.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        MenuEntry m_MusicVolumeEntry, m_SFXVolumeEntry, m_TutorialsEnabledEntry;

        /// <summary>
        /// These are local copies of the game's settings, and the handlers keep both volumes within
        /// 0..11.
        /// </summary>
        int m_CurrentMusicVol, m_CurrentSFXVol;
        bool m_TutorialsEnabled;

        public OptionsMenuScreen( NewtonGame Game )
            : base( "OPTIONS" )
        {
            // Entries start with empty text because SetMenuEntryText fills them only after the
            // current settings are read below.
            m_MusicVolumeEntry = new MenuEntry( string.Empty );
            m_SFXVolumeEntry = new MenuEntry( string.Empty );
            m_TutorialsEnabledEntry = new MenuEntry( string.Empty );

            m_CurrentMusicVol = Game.MusicVolume;
            m_CurrentSFXVol = Game.SFXVolume;
            m_TutorialsEnabled = Game.TutorialsEnabled;

            SetMenuEntryText();

            MenuEntry backMenuEntry = new MenuEntry( "BACK" );

            // Hook up menu event handlers
            m_MusicVolumeEntry.Increased += MusicVolIncreased;
            m_MusicVolumeEntry.Decreased += MusicVolDecreased;
            m_SFXVolumeEntry.Increased += SFXVolIncreased;
            m_SFXVolumeEntry.Decreased += SFXVolDecreased;
            // BACK goes through the base class's event-style OnCancel overload rather than through
            // a handler in this class.
            backMenuEntry.Selected += new EventHandler<PlayerIndexEventArgs>( OnCancel );
            // Select, increase and decrease all call the same toggle, so any of them flips
            // tutorials on or off.
            m_TutorialsEnabledEntry.Selected += ToggleTutorials;
            m_TutorialsEnabledEntry.Increased += ToggleTutorials;
            m_TutorialsEnabledEntry.Decreased += ToggleTutorials;
            // Add entries to the menu
            MenuEntries.Add( m_MusicVolumeEntry );
            MenuEntries.Add( m_SFXVolumeEntry );
            MenuEntries.Add( m_TutorialsEnabledEntry );
            MenuEntries.Add( backMenuEntry );
        }

        /// <summary>
        /// Fills in the volume and tutorial settings
        /// shown in the options screen
        /// </summary>
        void SetMenuEntryText()
        {
            m_MusicVolumeEntry.Text = "MUSIC VOLUME: " + m_CurrentMusicVol;
            m_SFXVolumeEntry.Text = "SFX VOLUME: " + m_CurrentSFXVol;

            if( m_TutorialsEnabled )
            {
                m_TutorialsEnabledEntry.Text = "TUTORIALS: ON";
            }
            else
            {
                m_TutorialsEnabledEntry.Text = "TUTORIALS: OFF";
            }
        }

        /// <summary>
        /// Event handler for when the music volume is raised.
        /// </summary>
        void MusicVolIncreased( object sender, PlayerIndexEventArgs e )
        {
            // The value is incremented and then clamped. At 11 a further increase stays at 11, but
            // SetVolumes and the text refresh still run.
            m_CurrentMusicVol++;
            if( m_CurrentMusicVol > 11 )
            {
                m_CurrentMusicVol = 11;
            }

            ( (NewtonGame)ScreenManager.Game ).SetVolumes( m_CurrentMusicVol, m_CurrentSFXVol );
            SetMenuEntryText();
        }

        void MusicVolDecreased( object sender, PlayerIndexEventArgs e )
        {
            // At 0 a further decrease stays at 0, and the volumes are still re-sent and the text
            // refreshed.
            m_CurrentMusicVol--;
            if( m_CurrentMusicVol < 0 )
            {
                m_CurrentMusicVol = 0;
            }

            ( (NewtonGame)ScreenManager.Game ).SetVolumes( m_CurrentMusicVol, m_CurrentSFXVol );
            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the sound effect volume is raised.
        /// </summary>
        void SFXVolIncreased( object sender, PlayerIndexEventArgs e )
        {
            // Unlike music, the value changes and the menu sound plays only below the limit, so a
            // press at 11 is silent and changes nothing.
            if( m_CurrentSFXVol < 11 )
            {
                m_CurrentSFXVol++;
                if( m_CurrentSFXVol > 11 )
                {
                    m_CurrentSFXVol = 11;
                }
                ScreenManager.PlayNextMenuSound();
            }

            ( (NewtonGame)ScreenManager.Game ).SetVolumes( m_CurrentMusicVol, m_CurrentSFXVol );
            SetMenuEntryText();
        }

        void SFXVolDecreased( object sender, PlayerIndexEventArgs e )
        {
            // The same guard applies at the bottom: at 0 no sound plays and the value is left as
            // it is.
            if( m_CurrentSFXVol > 0 )
            {
                m_CurrentSFXVol--;
                if( m_CurrentSFXVol < 0 )
                {
                    m_CurrentSFXVol = 0;
                }
                ScreenManager.PlayNextMenuSound();
            }

            ( (NewtonGame)ScreenManager.Game ).SetVolumes( m_CurrentMusicVol, m_CurrentSFXVol );
            SetMenuEntryText();
        }

        void ToggleTutorials( object sender, PlayerIndexEventArgs e )
        {
            if( m_TutorialsEnabled )
            {
                m_TutorialsEnabled = false;
            }
            else
            {
                m_TutorialsEnabled = true;
            }

            ( (NewtonGame)ScreenManager.Game ).TutorialsEnabled = m_TutorialsEnabled;
            SetMenuEntryText();
        }

        protected override void OnCancel( PlayerIndex playerIndex )
        {
            // The base cancel runs first, then the settings that the handlers already pushed to
            // the game are saved.
            base.OnCancel( playerIndex );
            NewtonGame newtonGame = (NewtonGame)this.ScreenManager.Game;
            newtonGame.SaveGame();
        }

        public override void Draw( GameTime gameTime )
        {
            base.Draw( gameTime );
            // The prompt is drawn only once the screen has fully transitioned on, when
            // TransitionPosition is 0.
            if( TransitionPosition == 0 )
            {
               ScreenManager.DrawSelectBack( true, true );
            }
        }
    }
}
