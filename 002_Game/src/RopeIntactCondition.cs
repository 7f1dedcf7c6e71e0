/*
 * Tutorial condition that is satisfied while one connector of the level, found by index at
 * construction, is not snapped. When SetCameraPos is set, each satisfied check also moves the
 * tutorial camera destination toward that rope.
 */
using Microsoft.Xna.Framework;
using System.IO;
using NewtonLevelData;
using NewtonLevel;

namespace Game
{
    class RopeIntactCondition : TutorialCondition
    {
        Level m_Level;
        GameLevelConnector m_Connector;
        bool m_SetCameraPos;

        public RopeIntactCondition(Level Level, int ConnectorIndex, bool SetCameraPos)
        {
            m_Level = Level;
            m_Connector = m_Level.Connectors[ConnectorIndex];
            m_SetCameraPos = SetCameraPos;
        }

        public override bool IsSatisfied()
        {
            if (!m_Connector.Snapped)
            {
                if(m_SetCameraPos)
                {
                    // Midpoint of the path's first and last bodies with 20 subtracted from Y. For
                    // example, ends at (100,50) and (200,90) give (150,70), then (150,50).
                    m_Tutorial.CameraDestination = (0.5f * (m_Connector.Path.Bodies[0].Position + m_Connector.Path.Bodies[m_Connector.Path.Bodies.Count - 1].Position)) - new Vector2(0,20);
                }
                return true;
            }
            return false;
        }
    }
}
