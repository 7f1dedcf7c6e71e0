#region File Description
//-----------------------------------------------------------------------------
// NumberZombiesSpawnedCondition.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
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
    /// Counts enemy spawns reported by the level's OnEnemySpawned event. Once the count reaches the
    /// requested number, it points the tutorial camera 40 units above a chosen level object, or
    /// above the last enemy in the level's list, and marks itself satisfied. The constructor
    /// subscribes to the level event and Dispose removes that subscription, so Dispose must be
    /// called to detach the condition from the level. IsSatisfied rechecks live state on each call.
    /// It returns false while the chosen object is destroyed or, with no object chosen, while the
    /// level has no enemies, even after the flag has been set.
    /// </summary>
    class NumberZombiesSpawnedCondition : TutorialCondition
    {
        bool m_Satisfied;
        int m_NumSpawned;
        int m_NumToSpawn;
        Level m_Level;
        GameLevelObject m_ObjectToTarget;

        public NumberZombiesSpawnedCondition( Level Level, int NumToSpawn, int ObjectIndexToTarget )
        {
            m_Level = Level;
            m_NumToSpawn = NumToSpawn;
            Level.OnEnemySpawned += EnemySpawned;

            // A negative index means no object is targeted, so the camera goes to the most
            // recently listed enemy instead.
            if( ObjectIndexToTarget >= 0 )
            {
                m_ObjectToTarget = Level.Objects[ ObjectIndexToTarget ];
            }
        }

        private void EnemySpawned( GameLevelEnemy Enemy )
        {
            m_NumSpawned++;

            // The check uses >=, so with NumToSpawn 3 the third spawn and every later spawn run
            // this block and move the camera again.
            if( m_NumSpawned >= m_NumToSpawn )
            {
                if( m_ObjectToTarget != null )
                {
                    if( m_ObjectToTarget.IsDestroyed == false )
                    {
                        m_Tutorial.CameraDestination = m_ObjectToTarget.PhysicsBody.Position - new Vector2( 0, 40 );
                        m_Satisfied = true;
                    }
                }
                else
                {
                    if( m_Level.Enemies.Count > 0 )
                    {
                        GameLevelEnemy lastEnemy = m_Level.Enemies[ m_Level.Enemies.Count - 1 ];

                        m_Tutorial.CameraDestination = lastEnemy.PhysicsBody.Position - new Vector2( 0, 40 );
                        m_Satisfied = true;
                    }
                }
            }
        }

        public override bool IsSatisfied()
        {
            if( m_ObjectToTarget != null )
            {
                if( m_ObjectToTarget.IsDestroyed )
                {
                    return false;
                }
            }
            else if( m_Level.Enemies.Count == 0 )
            {
                return false;
            }

            return m_Satisfied;
        }

        public override void Dispose()
        {
            m_Level.OnEnemySpawned -= EnemySpawned;
        }
    }
}
