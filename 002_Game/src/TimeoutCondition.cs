#region File Description
//-----------------------------------------------------------------------------
// TimeoutCondition.cs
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
    /// Tutorial condition that becomes satisfied after a set time. Update subtracts each frame's
    /// DeltaTime from the remaining time until it reaches zero or below, and a timeout of zero or
    /// less is satisfied at once.
    /// </summary>
    class TimeoutCondition : TutorialCondition
    {
        float m_Timeout;

        public TimeoutCondition( float Timeout )
        {
            m_Timeout = Timeout;
        }

        public override void Update( float DeltaTime )
        {
            // Counting stops once the timer expires, so it may end slightly negative: 0.01 minus a
            // 0.016 frame gives -0.006, and it falls no further.
            if( m_Timeout > 0 )
            {
                m_Timeout -= DeltaTime;
            }
        }

        public override bool IsSatisfied()
        {
            return ( m_Timeout <= 0 );
        }
    }
}
