/*
 * Holds a tutorial pause until the player starts a rope from an allowed spot. Update looks at each
 * new A press, which must fall inside the tutorial's highlight area when one is set and at a place
 * where the level allows placement. With AttachToLastObject the cursor must be over the last
 * object in the level's list, otherwise over any block. On success it forces the gameplay screen
 * to start a connector there and returns true to end the wait. CanPlaceConnector runs the same
 * checks on any position without starting anything, so the two methods must be changed together.
 */
using Microsoft.Xna.Framework;
using NewtonLevel;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    class PauseWaitStartRope : PauseWait
    {
        private Level m_Level;
        private GameplayScreen m_GameScreen;
        private bool m_AttachToLastObject;

        public PauseWaitStartRope(
            GameplayScreen GameScreen, Level Level, bool AttachToLastObject)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
            m_AttachToLastObject = AttachToLastObject;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            PlayerIndex playerIndex;
            // Only a fresh press of A by the controlling player counts; a held button does
            // nothing.
            if (InputState.IsNewButtonPress(Buttons.A, m_GameScreen.ControllingPlayer, out playerIndex))
            {
                // Make sure click position is inside highlighted area if a highlighted area has been set
                if(TutorialPause.Tutorial.HighlightArea.HasValue &&
                   !TutorialPause.Tutorial.HighlightArea.Value.Contains((int)m_GameScreen.CursorPosInWorldSpace().X, 
                                                                        (int)m_GameScreen.CursorPosInWorldSpace().Y))
                {
                    // A press outside the highlighted area is ignored and the wait goes on.
                    return false;
                }

                if (m_Level.CanPlaceObject(m_GameScreen.CursorPosInWorldSpace()))
                {
                    GameLevelObject Obj = null;
                    // When the flag is false, Obj stays null and the block branch below is used
                    // instead.
                    if (m_AttachToLastObject) { Obj = m_Level.Objects[m_Level.Objects.Count - 1]; }
                    if (Obj != null)
                    {
                        GameLevelObject SnapOverObj = m_Level.CursorOverObject(m_GameScreen.CursorPosInWorldSpace());
                        // The cursor must be over that exact object; any other object or block
                        // fails the check.
                        if (SnapOverObj == Obj)
                        {
                            m_GameScreen.ForceStartConnector(SnapOverObj);
                            return true;
                        }
                    }
                    else
                    {
                        GameLevelBlock SnapOverBlock = m_Level.CursorOverBlock(m_GameScreen.CursorPosInWorldSpace());
                        if (SnapOverBlock != null)
                        {
                            m_GameScreen.ForceStartConnector(SnapOverBlock);
                            return true;
                        }
                    }
                }
            }
            // Returning false keeps the tutorial paused.
            return false;
        }

        internal override bool CanPlaceConnector(Vector2 Position)
        {
            GameLevelObject Obj = null;

            // Make sure click position is inside highlighted area if a highlighted area has been set
            if (TutorialPause.Tutorial.HighlightArea.HasValue)
            {
                if (!TutorialPause.Tutorial.HighlightArea.Value.Contains((int)Position.X, (int)Position.Y))
                {
                    return false;
                }
            }

            if (m_Level.CanPlaceObject(Position))
            {
                if (m_AttachToLastObject) { Obj = m_Level.Objects[m_Level.Objects.Count - 1]; }
                if (Obj != null)
                {
                    GameLevelObject SnapOverObj = m_Level.CursorOverObject(Position);
                    if (SnapOverObj == Obj) { return true; }
                }
                else
                {
                    GameLevelBlock SnapOverBlock = m_Level.CursorOverBlock(Position);
                    if (SnapOverBlock != null) { return true; }
                }
            }
            return false;
        }
    }
}
