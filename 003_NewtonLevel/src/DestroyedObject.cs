/*
 * Plays a one-shot sprite animation at a world position, such as an explosion, a closing portal, a
 * sprung spring or a connection flash, and can also drift and spin it. The constructor reads a run
 * of frame rectangles from the sprite sheet by name. Update advances a fractional frame timer and
 * moves the object, and Draw turns world coordinates into screen coordinates. When the last frame
 * is reached the object marks itself destroyed, unless it is a spring, which holds its final frame
 * until Destroy is called.
 */
#region Usings
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
#endregion

namespace NewtonLevel
{
    internal class DestroyedObject
    {
        #region Constants
        /// <summary>
        /// Draw divides its DrawScale by this, so at a DrawScale of 6.4 the sprite is drawn at its
        /// native pixel size.
        /// </summary>
        private const float kBaseDrawScale = 6.4f;

        /// <summary>
        /// Frames advanced per second; a 30-frame bomb reaches its last index, 29, after about 0.97
        /// s.
        /// </summary>
        private const float kAnimSpeed = 30.0f;

        /// <summary>
        /// Added to a spring's world position; since Draw flips Y, +5 places it higher on screen.
        /// </summary>
        private readonly Vector2 kSpringOffset = new Vector2( 0.0f, 5.0f );
        #endregion

        public enum DestroyedObjectType
        {
            Portal,
            Spring,
            Bomb,
            ConnectionMade,
        }

        #region Members
        Rectangle[] m_Sprites;

        Vector2 m_Position;

        float m_Rotation;

        public Vector2 Speed { get; set; }
        public Vector2 Acceleration { get; set; }
        public float AngularVelocity { get; set; }

        float m_AnimSpeed;

        /// <summary>
        /// Fractional frame index; Draw truncates it to choose the rectangle.
        /// </summary>
        float m_AnimTimer;

        bool m_Destroyed;

        /// <summary>
        /// Springs clear this so they persist on their last frame until Destroy is called.
        /// </summary>
        bool m_DestroyOnDone = true;

        Texture2D m_SpriteTexture;
        #endregion

        #region Interface
        public Vector2 Position { get { return m_Position; } }
        public bool IsDestroyed { get { return m_Destroyed; } }
        #endregion

        #region Constructors
        public DestroyedObject( DestroyedObjectType Type, SpriteSheet Sprites,
            Vector2 Position, float Rotation )
        {
            m_SpriteTexture = Sprites.Texture;

            string spriteName = "";
            int numSprites = 0;
            m_Position = Position;
            m_Rotation = Rotation;
            m_AnimSpeed = kAnimSpeed;

            switch (Type)
            {
                case DestroyedObjectType.Bomb:
                    spriteName = "boom_0001";
                    numSprites = 30;
                    break;

                case DestroyedObjectType.Portal:
                    spriteName = "portal_die_0001";
                    numSprites = 34;
                    break;

                case DestroyedObjectType.Spring:
                    spriteName = "spring_sprung_0001";
                    numSprites = 30;
                    m_Position += kSpringOffset;
                    m_DestroyOnDone = false;
                    break;

                case DestroyedObjectType.ConnectionMade:
                    spriteName = "connect_0001";
                    numSprites = 16;
                    break;
            }

            // An unlisted type leaves numSprites at 0, so the array is empty and Draw would index
            // out of range.
            m_Sprites = new Rectangle[numSprites];

            // Frames must sit at consecutive sheet indices starting at the "_0001" entry;
            // numSprites frames are read from there.
            int baseIndex = Sprites.GetIndex( spriteName );
            for ( int i = 0; i < numSprites; ++i )
                m_Sprites[i] = Sprites.SourceRectangle(baseIndex + i);
        }
        #endregion


        #region Logic
        public void Update( float DeltaTime )
        {
            m_AnimTimer += DeltaTime * m_AnimSpeed;
            // Clamping to the last index keeps Draw's truncated index in range; for the 34-frame
            // portal the timer stops at 33.
            if ( m_AnimTimer >= m_Sprites.Length - 1 ) 
            {
                m_AnimTimer = m_Sprites.Length - 1;
                if ( m_DestroyOnDone ) m_Destroyed = true;
            }

            // Velocity is updated before position, so this frame's acceleration already affects
            // this frame's movement.
            Speed += Acceleration * DeltaTime;
            m_Position += Speed * DeltaTime;
            m_Rotation += AngularVelocity * DeltaTime;
        }
        public void Draw( SpriteBatch SpriteBatch, float DrawScale )
        {
            Rectangle rect = m_Sprites[ (int) m_AnimTimer ];
            Vector2 pos = m_Position * DrawScale;
            // World Y points up and screen Y points down, so Y is flipped here and the rotation is
            // negated below.
            pos.Y *= -1;

            SpriteBatch.Draw( m_SpriteTexture, pos, rect, Color.White, -m_Rotation,
                new Vector2( 0.5f * rect.Width, 0.5f * rect.Height ),
                DrawScale / kBaseDrawScale, SpriteEffects.None, 0f );
        }

        /// <summary>
        /// The only way a spring, which never flags itself, gets marked destroyed.
        /// </summary>
        public void Destroy()
        {
            m_Destroyed = true;
        }
        #endregion
    }
}
