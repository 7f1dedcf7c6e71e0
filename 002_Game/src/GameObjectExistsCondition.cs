/*
 * Tutorial condition that holds while the level object picked by index is not destroyed, and each
 * time it holds it moves the tutorial camera target.
 */
using Microsoft.Xna.Framework;
using NewtonLevel;
using SkinnedModel;

namespace Game
{
    /// <summary>
    /// Tutorial condition that is satisfied once a game object exists
    /// </summary>
    class GameObjectExistsCondition : TutorialCondition
    {
        GameLevelObject m_Object;

        public GameObjectExistsCondition(Level Level, int GameObjectIndex)
        {
            m_Object = Level.Objects[GameObjectIndex];
        }

        public override bool IsSatisfied()
        {
            if (!m_Object.IsDestroyed)
            {
                // Points the camera at the object's physics body.
                m_Tutorial.CameraDestination = m_Object.PhysicsBody.Position;
                return true;
            }
            return false;
        }

    }
}
