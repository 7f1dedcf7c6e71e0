/*
 * Tutorial condition that is met once the level has at least one portal; when it is met, it also
 * moves the tutorial camera to the first portal's position.
 */
using Microsoft.Xna.Framework;

namespace Game
{
    class PortalExistsCondition : TutorialCondition
    {
        GameplayScreen m_GameScreen;
        NewtonLevel.Level m_Level;

        public PortalExistsCondition(GameplayScreen GameScreen, NewtonLevel.Level Level)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool IsSatisfied()
        {
            if (m_Level.Portals.Count > 0)
            {
                m_Tutorial.CameraDestination = m_Level.Portals[0].Position;
                return true;
            }

            return false;
        }
    }
}
