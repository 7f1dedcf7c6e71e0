using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    /// <summary>
    /// Tutorial pause that ends once B is pressed, switching play into rope selection, as B does
    /// outside the tutorial.
    /// </summary>
    class PauseWaitSelectRopeMode : PauseWait
    {
        GameplayScreen m_GameScreen;

        public PauseWaitSelectRopeMode(GameplayScreen GameScreen)
        {
            m_GameScreen = GameScreen;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            PlayerIndex Player;
            if (InputState.IsNewButtonPress(Buttons.B, m_GameScreen.ControllingPlayer, out Player))
            {
                m_GameScreen.SetPlayState(GameplayScreen.PlayState.SelectingConnector);
                return true;
            }
            return false;
        }
    }
}
