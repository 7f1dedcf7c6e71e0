/*
 * Tutorial condition that counts down a timeout and becomes satisfied when it runs out. At that
 * moment it sets the tutorial camera destination to a fixed point.
 */
using Microsoft.Xna.Framework;
using NewtonLevelData;

namespace Game
{
    class TimeoutConditionWithDest : TutorialCondition
    {
        float m_Timeout;
        Vector2 m_Destination;

        public TimeoutConditionWithDest(float Timeout, Vector2 Destination)
        {
            m_Timeout = Timeout;
            m_Destination = Destination;
        }

        public override void Update(float DeltaTime)
        {
            // A timeout already at 0 or below never updates, so it is satisfied at once and never
            // moves the camera.
            if (m_Timeout > 0)
            {
                m_Timeout -= DeltaTime;
                if(m_Timeout <= 0)
                {
                    // Clamping to 0 stops further updates, so the destination is set only once.
                    // For example, 1.0 with steps of 0.4 reaches 0.6, then 0.2, then -0.2, which
                    // is clamped to 0.
                    m_Timeout = 0;
                    m_Tutorial.CameraDestination = m_Destination;
                }
            }
        }

        public override bool IsSatisfied()
        {
            return m_Timeout <= 0;
        }
    }
}
