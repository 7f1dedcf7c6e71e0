using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NewtonLevel;

namespace Game
{
    /// <summary>
    /// Tutorial pause that ends once X is pressed, switching play into object selection as X does
    /// outside the tutorial. The first object in the inventory becomes the one to place, since the
    /// tutorial's next step places it without a selection of its own.
    /// </summary>
    class PauseWaitSelectObjectMode : PauseWait
    {
        GameplayScreen m_GameScreen;
        Level m_Level;

        public PauseWaitSelectObjectMode(GameplayScreen GameScreen, Level Level)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            PlayerIndex Player;
            if (InputState.IsNewButtonPress(Buttons.X, m_GameScreen.ControllingPlayer, out Player))
            {
                // The same first non-empty slot that SetPlayState selects.
                for (int i = 0; i < Level.kMaxObjectsAvailable; i++)
                {
                    if (m_Level.AvailableObjects[i] != null)
                    {
                        m_GameScreen.ObjectTypeToPlace = m_Level.AvailableObjects[i];
                        m_GameScreen.SetPlayState(GameplayScreen.PlayState.SelectingObject);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
