#region File Description
//-----------------------------------------------------------------------------
// PauseWaitConnectRopeToBlock.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using NewtonLevel;
#endregion

namespace Game
{
    /// <summary>
    /// Tutorial pause step that ends when the player presses A while the end body of the dragged
    /// connector's path is over a block. When that happens it force-ends the drag and returns true.
    /// While the tutorial has a highlight area, both the A press and connector placement are
    /// accepted only at positions inside that rectangle. Every other case returns false, so the
    /// pause keeps waiting.
    /// </summary>
    class PauseWaitConnectRopeToBlock : PauseWait
    {
        GameplayScreen m_GameScreen;
        Level m_Level;

        public PauseWaitConnectRopeToBlock( GameplayScreen GameScreen, Level Level )
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool Update( float DeltaTime, InputState InputState )
        {
            if( InputState != null )
            {
                PlayerIndex player;

                // This check expects a connector to be in the middle of a drag when A is pressed,
                // because the path read below depends on it.
                if( InputState.IsNewButtonPress( Microsoft.Xna.Framework.Input.Buttons.A, m_GameScreen.ControllingPlayer, out player ) )
                {
                    // Cursor coordinates are truncated to int for Rectangle.Contains, so a cursor
                    // at (100.9, 50.2) is tested as (100, 50).
                    if( ( TutorialPause.Tutorial.HighlightArea != null ) &&
                        ( TutorialPause.Tutorial.HighlightArea.Value.Contains( (int)m_GameScreen.CursorPosInWorldSpace().X, (int)m_GameScreen.CursorPosInWorldSpace().Y ) == false ) )
                    {
                        return false;
                    }

                    // The test uses the last body in the dragged connector's path, not the cursor
                    // position.
                    if( m_Level.CursorOverBlock( m_GameScreen.DraggingConnector.Path.Bodies[ m_GameScreen.DraggingConnector.Path.Bodies.Count - 1 ].Position ) != null )
                    {
                        m_GameScreen.ForceEndDraggingConnector();
                        return true;
                    }
                }
            }

            return false;
        }

        internal override bool CanPlaceConnector( Vector2 Position )
        {
            if( ( TutorialPause.Tutorial.HighlightArea != null ) &&
                ( TutorialPause.Tutorial.HighlightArea.Value.Contains( (int)Position.X, (int)Position.Y ) == false ) )
            {
                return false;
            }

            return true;
        }
    }
}
