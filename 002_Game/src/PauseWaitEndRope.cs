/*
 * A tutorial pause step that waits for the player to end a connector with the A button at a valid
 * point. When the tutorial has a highlight area, both ending the connector and placing connectors
 * are limited to that area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    class PauseWaitEndRope : PauseWait
    {
        NewtonLevel.Level m_Level;
        GameplayScreen m_GameScreen;

        public PauseWaitEndRope(GameplayScreen GameScreen, NewtonLevel.Level Level)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            PlayerIndex Player;
            // Returns true only after ending the connector. A must be newly pressed, the cursor
            // must be inside any highlight and more than 2.5 units from the connector start, and
            // either the cursor is over no block or the connector start is not attached to a
            // block.
            if (InputState.IsNewButtonPress(Buttons.A, m_GameScreen.ControllingPlayer, out Player))
            {
                if (TutorialPause.Tutorial.HighlightArea != null)
                {
                    // The cursor coordinates are truncated to int for the rectangle test.
                    if (!(TutorialPause.Tutorial.HighlightArea.Value.Contains((int)m_GameScreen.CursorPosInWorldSpace().X, (int)m_GameScreen.CursorPosInWorldSpace().Y)))
                    {
                        return false;
                    }
                }

                if (Vector2.Distance(m_GameScreen.ConnectorStartPos, m_GameScreen.CursorPosInWorldSpace()) <= 2.5f)
                {
                    return false;
                }
                else if ((m_Level.CursorOverBlock(m_GameScreen.CursorPosInWorldSpace()) == null) ||
                    (m_GameScreen.ConnectorStartAttachedBlock == null))
                {
                    m_GameScreen.ForceEndConnector();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Allows any position when no highlight area is set, and otherwise only points inside it.
        /// </summary>
        internal override bool CanPlaceConnector(Vector2 Position)
        {
            if (TutorialPause.Tutorial.HighlightArea != null)
            {
                if (!(TutorialPause.Tutorial.HighlightArea.Value.Contains((int)Position.X, (int)Position.Y)))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
