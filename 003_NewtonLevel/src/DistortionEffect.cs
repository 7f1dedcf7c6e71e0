/*
 * Draws a short-lived screen distortion sprite that grows from a start scale to an end scale while
 * its alpha fades from 1 to 0 over a fixed lifespan. The constructor picks the sprite, the scale
 * range and the lifespan from the effect type. Update advances the elapsed life and either flags
 * the effect destroyed or loops it back to 0. Draw turns the life fraction into scale and alpha
 * and hands the sprite to Level.DrawDistortionEffect. The owner calls Update and Draw each frame
 * and drops the effect once IsDestroyed is true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Game;

namespace NewtonLevel
{
    internal class DistortionEffect
    {
        /// <summary>
        /// Each type picks a sprite name, a scale range and a lifespan in the constructor;
        /// UpgradedKineticBlaster is the only type that loops instead of ending.
        /// </summary>
        public enum DistortionEffectType
        {
            Shockwave,
            BombBlast,
            KineticBlasterFired,
            UpgradedKineticBlasterFired,
            UpgradedKineticBlaster,
            KineticBlasterBeam
        };
        
        /// <summary>
        /// Divisor that makes a DrawScale of 6.4 draw the sprite at exactly the interpolated scale;
        /// at DrawScale 64 every scale is multiplied by 10.
        /// </summary>
        private const float kBaseDrawScale = 6.4f;

        /// <summary>
        /// Frames per second for the frame timer, used only when frame animation runs.
        /// </summary>
        private const float kAnimSpeed = 30f;

        /// <summary>
        /// In each Scale1/Scale2 pair below, Scale1 is the start scale and Scale2 the end scale,
        /// interpolated across the effect's lifespan.
        /// </summary>
        private const float kShockwaveScale1 = 0f;
        private const float kShockwaveScale2 = 10f;

        private const float kBombBlastScale1 = 0.25f;
        private const float kBombBlastScale2 = 5f;
        
        private const float kKineticBlasterFiredScale1 = 0.25f;
        private const float kKineticBlasterFiredScale2 = 1f;

        private const float kUpgradedKineticBlasterFiredScale1 = 0.25f;
        private const float kUpgradedKineticBlasterFiredScale2 = 2f;

        private const float kUpgradedKineticBlasterScale1 = 0.1f;
        private const float kUpgradedKineticBlasterScale2 = 0.65f;

        private const float kKineticBlasterBeamScale1 = 1.5f;
        private const float kKineticBlasterBeamScale2 = 2.5f;

        /// <summary>
        /// Source rectangles of consecutive frames on the sheet, starting at the named sprite.
        /// </summary>
        private Rectangle[] m_Sprites;

        private Vector2 m_Position;
        public Vector2 Position { get { return m_Position; } }

        private float m_AnimSpeed;
        /// <summary>
        /// Frame index held as a float; Draw truncates it to pick the source rectangle.
        /// </summary>
        private float m_AnimTimer;

        private bool m_Destroyed;
        public bool IsDestroyed { get { return m_Destroyed; } }

        private float m_InitialScale = 1f;
        private float m_EndScale = 1f;

        private float m_InitialAlpha = 1f;
        /// <summary>
        /// Never assigned, so it stays 0 and every effect fades to fully transparent by the end of
        /// its lifespan.
        /// </summary>
        private float m_EndAlpha;

        /// <summary>
        /// Seconds elapsed; with a positive lifespan, m_Life / m_Lifespan is the 0 to 1 progress
        /// used by Draw.
        /// </summary>
        private float m_Life;
        private float m_Lifespan;

        /// <summary>
        /// Never set, so progress comes from m_Life and m_AnimTimer stays 0.
        /// </summary>
        private bool m_Animates;

        /// <summary>
        /// When false, reaching the lifespan restarts the effect instead of destroying it;
        /// SetRemoveOnDone sets it back to true.
        /// </summary>
        private bool m_DestroyOnDone = true;

        private Texture2D m_SpriteTexture;

        private float m_Rotation;
        
        /// <summary>
        /// Fixed X scale that, when its flag is set, replaces the interpolated scale on that axis.
        /// </summary>
        private float m_XScale;
        private bool m_XScaleIsConstant;

        private float m_YScale;
        private bool m_YScaleIsConstant;

        /// <summary>
        /// Sprites must contain the named sprite, and numSprites frames are read from consecutive
        /// indices starting there. A non-null ConstantXScale or ConstantYScale pins that axis, so
        /// the effect grows only along the other one.
        /// </summary>
        public DistortionEffect(DistortionEffectType Type, SpriteSheetRuntime.SpriteSheet Sprites,
            Vector2 Position, float Rotation, float? ConstantXScale, float? ConstantYScale)
        {
            m_SpriteTexture = Sprites.Texture;

            string spriteName = "";
            int numSprites = 0;

            m_Position = Position;
            m_AnimSpeed = kAnimSpeed;
            
            switch (Type)
            {
                case DistortionEffectType.Shockwave:
                    spriteName = "Shockwave";
                    numSprites = 1;
                    m_InitialScale = kShockwaveScale1;
                    m_EndScale = kShockwaveScale2;
                    m_Lifespan = 1f;
                    break;
                case DistortionEffectType.BombBlast:
                    spriteName = "Shockwave";
                    numSprites = 1;
                    m_InitialScale = kBombBlastScale1;
                    m_EndScale = kBombBlastScale2;
                    m_Lifespan = 0.75f;
                    break;
                case DistortionEffectType.KineticBlasterFired:
                    spriteName = "Shockwave";
                    numSprites = 1;
                    m_InitialScale = kKineticBlasterFiredScale1;
                    m_EndScale = kKineticBlasterFiredScale2;
                    m_Lifespan = 0.25f;
                    break;
                case DistortionEffectType.UpgradedKineticBlasterFired:
                    spriteName = "Shockwave";
                    numSprites = 1;
                    m_InitialScale = kUpgradedKineticBlasterFiredScale1;
                    m_EndScale = kUpgradedKineticBlasterFiredScale2;
                    m_Lifespan = 0.25f;
                    break;
                case DistortionEffectType.UpgradedKineticBlaster:
                    m_DestroyOnDone = false;
                    spriteName = "Shockwave";
                    numSprites = 1;
                    m_InitialScale = kUpgradedKineticBlasterScale1;
                    m_EndScale = kUpgradedKineticBlasterScale2;
                    m_Lifespan = 0.25f;
                    break;
                case DistortionEffectType.KineticBlasterBeam:
                    spriteName = "BlasterDistortion";
                    numSprites = 1;
                    m_InitialScale = kKineticBlasterBeamScale1;
                    m_EndScale = kKineticBlasterBeamScale2;
                    m_Lifespan = 0.25f;
                    break;
            }

            m_Sprites = new Rectangle[numSprites];
            int baseIndex = Sprites.GetIndex(spriteName);
            for (int i = 0; i < numSprites; i++)
            {
                m_Sprites[i] = Sprites.SourceRectangle(baseIndex + i);
            }

            m_Rotation = Rotation;

            if (ConstantXScale != null)
            {
                m_XScaleIsConstant = true;
                m_XScale = (float)ConstantXScale;
            }
            if (ConstantYScale != null)
            {
                m_YScaleIsConstant = true;
                m_YScale = (float)ConstantYScale;
            }
        }

        public void Update(float DeltaTime)
        {
            // The frame timer rises at m_AnimSpeed frames per second; on reaching the last frame
            // index it either ends the effect or wraps to frame 0.
            if (m_Animates)
            {
                m_AnimTimer += DeltaTime * m_AnimSpeed;
                if (m_AnimTimer >= m_Sprites.Length - 1)
                {
                    m_AnimTimer = m_Sprites.Length - 1;
                    if (m_DestroyOnDone)
                        m_Destroyed = true;
                    else
                        m_AnimTimer = 0;
                }
            }

            // When the effect ends, life is clamped to m_Lifespan so the final Draw uses progress
            // exactly 1; a looping effect restarts at 0 and grows again from its start scale.
            m_Life += DeltaTime;
            if (m_Lifespan > 0)
            {
                if (m_Life >= m_Lifespan)
                {
                    if (m_DestroyOnDone)
                    {
                        m_Life = m_Lifespan;
                        m_Destroyed = true;
                    }
                    else
                    {
                        m_Life = 0;
                    }
                }
            }
        }

        public void Draw(CustomSpriteBatch SpriteBatch, float DrawScale, Level Level)
        {
            Rectangle sourceRect = m_Sprites[(int)m_AnimTimer];

            // World units are converted to pixels, and Y is negated to flip world Y into screen Y,
            // as the connector drawing also does.
            Vector2 position = m_Position * DrawScale;
            position.Y *= -1;

            float progress = 1f;
            if (m_Animates)
                progress = m_AnimTimer / (m_Sprites.Length - 1);
            else if (m_Lifespan > 0)
                progress = m_Life / m_Lifespan;

            Color spriteColor = new Color(1f, 1f, 1f, MathHelper.Lerp(m_InitialAlpha, m_EndAlpha, progress));

            // Example: BombBlast at m_Life 0.375 of its 0.75 s gives progress 0.5, scale
            // Lerp(0.25, 5, 0.5) = 2.625 and alpha 0.5; with DrawScale 64 the sprite scale is
            // 2.625 * 64 / 6.4 = 26.25.
            float scale = MathHelper.Lerp(m_InitialScale, m_EndScale, progress);
            Vector2 spriteScale = new Vector2(scale * DrawScale / kBaseDrawScale);
            if (m_XScaleIsConstant)
                spriteScale.X = m_XScale * DrawScale / kBaseDrawScale;
            if (m_YScaleIsConstant)
                spriteScale.Y = m_YScale * DrawScale / kBaseDrawScale;

            // The origin is the rectangle's centre, so the sprite scales and rotates about the
            // effect position.
            Level.DrawDistortionEffect(SpriteBatch, position, sourceRect, spriteColor, m_Rotation, new Vector2(0.5f * sourceRect.Width, 0.5f * sourceRect.Height), spriteScale);
        }

        /// <summary>
        /// Ends the effect immediately, whatever its lifespan or looping setting.
        /// </summary>
        public void Destroy()
        {
            m_Destroyed = true;
        }

        /// <summary>
        /// Lets a looping effect finish: the next time m_Life reaches m_Lifespan it is destroyed
        /// instead of restarting.
        /// </summary>
        internal void SetRemoveOnDone()
        {
            m_DestroyOnDone = true;
        }
    }
}
