using System;
using Microsoft.Xna.Framework;
using NewtonLevel;

namespace Game
{
    /// <summary>
    /// Satisfied while an enemy is within a horizontal distance of the lab at the world origin.
    /// The camera then focuses on the nearest such enemy.
    /// </summary>
    class ZombieWithinXRangeCondition : TutorialCondition
    {
        Level m_Level;
        float m_Range;

        public ZombieWithinXRangeCondition(Level Level, float Range)
        {
            m_Level = Level;
            m_Range = Range;
        }

        public override bool IsSatisfied()
        {
            GameLevelEnemy Nearest = null;
            foreach (GameLevelEnemy Enemy in m_Level.Enemies)
            {
                float Distance = Math.Abs(Enemy.PhysicsBody.Position.X);
                if (Distance <= m_Range &&
                    (Nearest == null || Distance < Math.Abs(Nearest.PhysicsBody.Position.X)))
                {
                    Nearest = Enemy;
                }
            }

            if (Nearest != null)
            {
                m_Tutorial.CameraDestination = Nearest.PhysicsBody.Position - new Vector2(0, 40);
                return true;
            }
            return false;
        }
    }
}
