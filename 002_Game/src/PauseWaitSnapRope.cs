#region File Description
//-----------------------------------------------------------------------------
// PauseWaitSnapRope.cs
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
using ScreenManagement;
#endregion


namespace Game
{
    /// <summary>
    /// Tutorial pause that waits for the player to snap one specific connector, chosen by index
    /// from the level's connector list at construction. While the pause is active,
    /// CanActivateConnector lets only that connector be activated. Update acts when the kinetic
    /// blaster is triggered with the cursor inside the freshness zone. If the level's
    /// FireKineticBlaster call succeeds against that rope, the activate animation plays and true
    /// ends the pause.
    /// </summary>
    class PauseWaitSnapRope : PauseWait
    {
        NewtonLevel.GameLevelConnector m_RopeToSnap;
        NewtonLevel.Level m_Level;
        GameplayScreen m_GameScreen;

        public PauseWaitSnapRope( NewtonLevel.Level Level, int RopeIndex, GameplayScreen GameScreen )
        {
            m_Level = Level;
            // The index is resolved once here, so an out-of-range value fails at construction.
            m_RopeToSnap = m_Level.Connectors[ RopeIndex ];
            m_GameScreen = GameScreen;
        }

        internal override bool CanActivateConnector( GameLevelConnector Connector )
        {
            return Connector == m_RopeToSnap;
        }

        public override bool Update( float DeltaTime, InputState InputState )
        {
            if( InputState.KineticBlasterFired( m_GameScreen.ControllingPlayer ) )
            {
                Vector2 mousePos = m_GameScreen.CursorPosInWorldSpace();

                if( m_Level.IsInFreshnessZone( mousePos ) )
                {
                    // A failed fire leaves the pause waiting, and the player can try again on a
                    // later frame.
                    if( m_Level.FireKineticBlaster( mousePos, null, m_RopeToSnap, true ) )
                    {
                        m_GameScreen.PlayActivateAnim();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
