#region File Description
//-----------------------------------------------------------------------------
// PopupPowerupText.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Game
{
    /// <summary>
    /// Animated popup that draws a string one character at a time, with each character scaled,
    /// rotated and faded around its own centre. Show starts a sequence of stages, each driven by
    /// m_Timer running from 0 to 1. ComingIn1 spins and grows the text from scale 0.45 to 1,
    /// ComingIn2 pulses its size, and Showing wobbles it. With speeds 1, 1 and 0.75 and DeltaTime
    /// in seconds, these last about 1, 1 and 1.33 seconds. When Showing ends or FadeOut is called,
    /// a separate fade timer runs for half a second and then resets everything to None, which stops
    /// drawing. Update must be called each frame for any of this to advance.
    /// </summary>
    class PopupPowerupText
    {
        const float kDisplay1Speed = 1f;
        const float kDisplay2Speed = 1f;
        const float kShowSpeed = 0.75f;
        const float kFadeOutSpeed = 2f;
        const float kStartScale = 0.45f;
        const float kFadeInSpeed = 1.75f;
        const float kFadeInPulseAmount = 0.25f;
        const float kLetterSpacing = 24f;
        const float kMaxScale = 1f;
        const float kNumRotationsIn = 1f;
        const float kWobbleAmount = 0.5f;
        const float kWobbleSpeed = 1f;

        enum State
        {
            None,
            ComingIn1,
            ComingIn2,
            Showing
        }

        float m_Timer;
        State m_CurrentState;
        bool m_FadingOut;
        float m_FadeOutTimer;
        float m_WobbleTimer;
        List<string> m_Parts = new List<string>();

        public PopupPowerupText( string Text )
        {
            // The text is split into one-character strings so each letter can be drawn with its
            // own centre origin.
            int i = 0;
            char[] chars = Text.ToCharArray();
            while( i < chars.Length )
            {
                m_Parts.Add( chars[ i ].ToString() );
                i++;
            }
        }

        public void Update( float DeltaTime )
        {
            switch( m_CurrentState )
            {
                case State.ComingIn1:
                    m_Timer += DeltaTime * kDisplay1Speed;
                    if( m_Timer >= 1f )
                    {
                        m_Timer = 0f;
                        m_CurrentState = State.ComingIn2;
                    }
                    break;

                case State.ComingIn2:
                    m_Timer += DeltaTime * kDisplay2Speed;
                    if( m_Timer >= 1f )
                    {
                        m_Timer = 0f;
                        m_CurrentState = State.Showing;
                    }
                    break;

                case State.Showing:
                    m_Timer += DeltaTime * kShowSpeed;
                    m_WobbleTimer += DeltaTime * kWobbleSpeed;
                    if( m_Timer >= 1f )
                    {
                        m_FadingOut = true;
                    }
                    break;

                case State.None:
                    break;
            }

            // The fade runs alongside the current stage, so a FadeOut during ComingIn1 keeps the
            // spin going while alpha drops.
            if( m_FadingOut )
            {
                m_FadeOutTimer += DeltaTime * kFadeOutSpeed;
                if( m_FadeOutTimer >= 1f )
                {
                    m_CurrentState = State.None;
                    m_FadingOut = false;
                    m_FadeOutTimer = 0f;
                    m_Timer = 0f;
                    m_WobbleTimer = 0f;
                }
            }
        }

        public void FadeOut()
        {
            if( m_CurrentState != State.None )
            {
                m_FadingOut = true;
            }
        }

        public void Draw( SpriteBatch Batch, Vector2 Position, SpriteFont Font )
        {
            if( m_CurrentState == State.None )
            {
                return;
            }

            float scale = kMaxScale;
            float alpha = 1f;
            float rotation = 0f;
            switch( m_CurrentState )
            {
                case State.ComingIn1:
                    scale = MathHelper.Lerp( kStartScale, kMaxScale, m_Timer );
                    // Alpha overshoots its ramp: at m_Timer 0.5 it is 0.875 and it reaches 1 at
                    // about 0.57, before the spin finishes.
                    alpha = MathHelper.Lerp( 0f, kFadeInSpeed, m_Timer );
                    rotation = m_Timer * (float)Math.PI * 2f * kNumRotationsIn;
                    break;

                case State.ComingIn2:
                    // Scale peaks at 1.25 halfway through ComingIn2, since sin(0.5π) is 1, and
                    // returns to 1 at the end of the stage.
                    scale = kMaxScale + ( (float)Math.Sin( m_Timer * Math.PI ) * kFadeInPulseAmount );
                    rotation = (float)Math.Sin( m_WobbleTimer * 2.0 * Math.PI ) * kWobbleAmount;
                    break;

                case State.Showing:
                    rotation = (float)Math.Sin( m_WobbleTimer * 2.0 * Math.PI ) * kWobbleAmount;
                    break;
            }

            // The fade-out is layered on top of the stage alpha, so at a fade timer of 0.5 a fully
            // opaque letter is at half alpha.
            alpha = MathHelper.Lerp( alpha, 0f, m_FadeOutTimer );

            float letterSpacing = kLetterSpacing * scale;
            // This centres the row on Position: with 5 letters at scale 1, the first letter sits
            // 24 × 4 × 0.5 = 48 units left of it.
            Position.X -= kLetterSpacing * scale * ( m_Parts.Count - 1 ) * 0.5f;

            for( int i = 0; i < m_Parts.Count; i++ )
            {
                // The position is truncated to whole pixels. The black copy drawn first is offset
                // one pixel down and right as a shadow.
                Vector2 drawPos = new Vector2( (int)Position.X, (int)Position.Y );
                Vector2 originPos = Font.MeasureString( m_Parts[i] ) * 0.5f;

                Batch.DrawString( Font, m_Parts[ i ], drawPos + new Vector2( 1, 1 ), new Color( 0, 0, 0, alpha ), rotation, originPos, scale, 0, 0 );
                Batch.DrawString( Font, m_Parts[ i ], drawPos, new Color( 1, 1, 1, alpha ), rotation, originPos, scale, 0, 0 );

                Position.X += letterSpacing;
            }
        }

        /// <summary>
        /// Show restarts from ComingIn1 even mid-animation. m_WobbleTimer is not reset here, only
        /// when a fade completes.
        /// </summary>
        internal void Show()
        {
            m_CurrentState = State.ComingIn1;
            m_FadingOut = false;
            m_FadeOutTimer = 0;
            m_Timer = 0;
        }
    }
}
