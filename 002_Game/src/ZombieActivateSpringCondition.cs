#region File Description
//-----------------------------------------------------------------------------
// ZombieActivateSpringCondition.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using FarseerGames.FarseerPhysics.Dynamics;
using NewtonLevel;
#endregion

namespace Game
{
    /// <summary>
    /// Satisfied the first time an enemy sets off the first explosive spring in the level.
    /// </summary>
    class ZombieActivateSpringCondition : TutorialCondition
    {
        bool m_Satisfied;
        GameLevelObject m_ObjectToActivate;

        public ZombieActivateSpringCondition( Level Level )
        {
            // Only the first object in Level.Objects that is both explosive and of spring type is
            // watched. If none exists, m_ObjectToActivate stays null.
            foreach( GameLevelObject obj in Level.Objects )
            {
                if( obj.IsExplosive && obj.DestroyedType == Object_Definitions.Objects.Object.DestroyedType.Spring )
                {
                    m_ObjectToActivate = obj;
                    obj.OnActivate += SpringActivated;
                    break;
                }
            }
        }

        /// <summary>
        /// The return value depends on state. The first activation centres the camera between
        /// spring and enemy, 40 units up, and returns false, and every later activation returns
        /// true.
        /// </summary>
        public bool SpringActivated( GameLevelObject Spring, GameLevelEnemy Enemy )
        {
            if( m_Satisfied == false )
            {
                // For example, a spring at (100, 200) and an enemy at (140, 260) give the midpoint
                // (120, 230), which becomes (120, 190).
                m_Tutorial.CameraDestination = ( Spring.PhysicsBody.Position + Enemy.PhysicsBody.Position ) * 0.5f - new Vector2( 0, 40 );
                m_Satisfied = true;
                return false;
            }
            else
            {
                return true;
            }
        }

        public override bool IsSatisfied()
        {
            return m_Satisfied;
        }

        public override void Dispose()
        {
            // Unsubscribing stops the spring object from calling into this condition after the
            // tutorial step ends.
            m_ObjectToActivate.OnActivate -= SpringActivated;
        }
    }
}
