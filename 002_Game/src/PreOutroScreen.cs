#region File Description
//-----------------------------------------------------------------------------
// PreOutroScreen.cs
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
using Microsoft.Xna.Framework.Input.Touch;
using ScreenManagement;
using AviFramework;

using FarseerGames.FarseerPhysics.Dynamics;

using SpriteSheetRuntime;
#endregion

namespace Game
{
    /// <summary>
    /// Screen that plays a looping sprite animation and scrolls a list of credits upward, fading
    /// each line in near the bottom and out near the top. LoadContent loads the sprite sheet,
    /// caches source rectangles for its first 20 frames and upper-cases every credit line. Update
    /// moves the credits 50 units per second, steps the animation at 30 frames per second and
    /// starts the music on the first update. It hands off to OutroScreen through LoadingScreen when
    /// the player presses select or the music stops. Draw renders the frame and the lines, then
    /// fades the whole screen by the transition alpha.
    /// </summary>
    class PreOutroScreen : GameScreen
    {
        SpriteSheet m_Sprites;
        const float kAnimSpeed = 30;
        float m_AnimTimer = 0;
        int m_AnimFrame = 0;
        /// <summary>
        /// Frame rectangles are cached once in LoadContent, and this array's length sets where the
        /// animation wraps.
        /// </summary>
        Rectangle[] m_SpriteRects = new Rectangle[ 20 ];
        readonly Vector2 kDrawPos = new Vector2( 192, 232 );
        const float kCreditsSpeed = 50;
        /// <summary>
        /// The list starts 720 units down, below the fade-in band, so the first line enters fully
        /// transparent.
        /// </summary>
        float m_CreditsOffset = 720;
        string[] m_CreditsLines = 
        {
            "Bear Trainer",
            "Morgan",
            "",
            "Fish catcher",
            "The trained bear",
            "",
            "Caught crabs",
            "Ash",
            "",
            "Coolness consultant",
            "He's on a horse",
            "",
            "Blunt force trauma testing",
            "The monsters",
            "",
            "Masculine manliness",
            "Dr Scientist",
            "",
            "Feminine wiles and freshness testing",
            "Dr Denali",
            "",
            "Gravity consultant",
            "The Spirit formally known as Isaac Newton",
            "",
            "O yeah. We also did some coding and art",
            "And....  stuff",
            "",
            "",
            "Special Thanks to",
            "Squishing things being funny, and...",
            "",
            "The XNA team and community.",
            "For doing our code for us when we're lazy",
            "",
            "Oren",
            "He has a beard",
            "",
            "Farseer physics dudes",
            "For helping  gravity hurt more easily",
            "",
            "LanvaVik, Craig Allen, Eric Kallman and",
            "Isiah Mustafa for the great ad",
            "",
            "Everyone that votes for us...",
            "And idle threats to those that don't",
        };

        /// <summary>
        /// Fade-in band: alpha is 0 at Y 624 and below that on screen, and 1 at Y 560. For example,
        /// Y 592 gives 1 - 32/64 = 0.5.
        /// </summary>
        const float kCreditsFadeInStart = 624;
        const float kCreditsFadeInEnd = 560;

        /// <summary>
        /// Fade-out band: alpha is 1 at Y 128 and 0 at Y 96, with anything higher clamped to 0. For
        /// example, Y 112 gives 1 - 16/32 = 0.5.
        /// </summary>
        const float kCreditsFadeOutStart = 128;
        const float kCreditsFadeOutEnd = 96;

        /// <summary>
        /// This is the right edge of every line, because Draw subtracts each line's measured width
        /// from it.
        /// </summary>
        const float kCreditsPos = 1120;
        const float kCreditLineSpacing = 48;

        bool m_PlayedMusic;

        public PreOutroScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds( 1.5 );
            TransitionOffTime = TimeSpan.FromSeconds( 1.5 );
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_Sprites = ScreenManager.Game.Content.Load<SpriteSheet>( @"Sprites\PianoSprites" );

            for( int i = 0; i < 20; i++ )
            {
                m_SpriteRects[ i ] = m_Sprites.SourceRectangle( i );
            }

            // Capitalize all credits lines
            for( int i = 0; i < m_CreditsLines.Length; i++ )
            {
                m_CreditsLines[ i ] = m_CreditsLines[ i ].ToUpper();
            }
        }

        public override void Update( GameTime gameTime, InputState inputState, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            // Call base class update first
            base.Update( gameTime, inputState, otherScreenHasFocus, coveredByOtherScreen );

            // Only the Milliseconds component of the frame time is used, so a 16 ms frame moves
            // the credits 50 × 0.016 = 0.8 units.
            m_CreditsOffset -= kCreditsSpeed * ( gameTime.ElapsedGameTime.Milliseconds / 1000f );

            NewtonGame newtonGame = (NewtonGame)this.ScreenManager.Game;

            // The flag keeps the track from being restarted on every later update.
            if( !m_PlayedMusic )
            {
                newtonGame.Audio.PlayMusic( "EndStupid" );
                m_PlayedMusic = true;
            }

            // Advance the sprite animation
            m_AnimTimer += kAnimSpeed * ( gameTime.ElapsedGameTime.Milliseconds / 1000f );
            // The loop lets a long frame step several animation frames: 0.1 s adds 3 to the timer
            // and advances three frames.
            while( m_AnimTimer >= 1f )
            {
                m_AnimTimer -= 1;
                m_AnimFrame++;
            }

            // The frame index wraps after 19 back to 0.
            m_AnimFrame %= m_SpriteRects.Length;

            PlayerIndex player;

            // No new hand-off to the outro is started once this screen is exiting.
            if( !IsExiting )
            {
                if( inputState != null )
                {
                    // The end of the music also triggers the hand-off, so the screen lasts no
                    // longer than the track unless the player skips it.
                    if( ( inputState.IsMenuSelect( ControllingPlayer, out player ) ) ||
                        ( newtonGame.Audio.IsMusicPlaying() == false ) )
                    {
                        newtonGame.Audio.FadeMusicOut( null );
                        LoadingScreen.Load( ScreenManager, false, ControllingPlayer, new OutroScreen() );
                    }
                }
            }
        }

        public override void Draw( GameTime gameTime )
        {
            // Call base class draw first
            base.Draw( gameTime );

            ScreenManager.SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );

            ScreenManager.SpriteBatch.Draw( m_Sprites.Texture,
                                         kDrawPos,
                                         m_SpriteRects[ m_AnimFrame ],
                                         Color.White );

            for( int i = 0; i < m_CreditsLines.Length; i++ )
            {
                Vector2 pos = new Vector2( kCreditsPos, m_CreditsOffset + i * kCreditLineSpacing );

                float alpha = 1f;

                if( pos.Y > kCreditsFadeInEnd )
                {
                    alpha = ( pos.Y - kCreditsFadeInEnd ) / ( kCreditsFadeInStart - kCreditsFadeInEnd );
                    alpha = 1 - alpha;

                    if( alpha < 0 )
                    {
                        alpha = 0;
                    }
                }
                else if( pos.Y < kCreditsFadeOutStart )
                {
                    alpha = ( kCreditsFadeOutStart - pos.Y ) / ( kCreditsFadeOutStart - kCreditsFadeOutEnd );
                    alpha = 1 - alpha;
                    
                    if( alpha < 0 )
                    {
                        alpha = 0;
                    }
                }

                // Lines are right-aligned at kCreditsPos by shifting each one left by its own
                // measured width.
                pos.X -= ScreenManager.Font.MeasureString( m_CreditsLines[ i ] ).X;
                
                ScreenManager.SpriteBatch.DrawString( ScreenManager.Font, m_CreditsLines[ i ], pos, new Color( 1, 1, 1, alpha ) );
            }

            ScreenManager.SpriteBatch.End();

            // The back buffer is darkened by the inverse of TransitionAlpha, so at 255 no
            // darkening is applied.
            ScreenManager.FadeBackBufferToBlack( 255 - TransitionAlpha );
        }
    }
}
