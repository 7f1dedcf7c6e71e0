#region File Description
//-----------------------------------------------------------------------------
// PauseWaitSelectLanvaVikMode.cs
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

using FarseerGames.FarseerPhysics.Dynamics;
using NewtonLevel;
using Object_Definitions;
#endregion

namespace Game
{
    /// <summary>
    /// Tutorial pause that ends once Y is pressed while the LanvaVik power is charged. It then
    /// switches play into throwing mode.
    /// </summary>
    class PauseWaitSelectLanvaVikMode : PauseWait
    {
        GameplayScreen m_GameScreen;
        Level m_Level;

        public PauseWaitSelectLanvaVikMode( Level Level, GameplayScreen GameScreen )
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        /// <summary>
        /// The pause completes only on a fresh Y press from the controlling player while the level
        /// reports a charge. A Y press without a charge is ignored and the pause keeps waiting.
        /// </summary>
        public override bool Update( float DeltaTime, InputState InputState )
        {
            PlayerIndex player;

            // InputState is read without a null check, so callers must always pass one.
            if( InputState.IsNewButtonPress( Buttons.Y, m_GameScreen.ControllingPlayer, out player ) )
            {
                if( m_Level.HasLanvaVikCharged() )
                {
                    // The play state is switched before returning true, so the gameplay screen is
                    // already in throwing mode when the tutorial moves on.
                    m_GameScreen.SetPlayState( GameplayScreen.PlayState.ThrowingLanvaVik );
                    return true;
                }
            }

            return false;
        }
    }
}
