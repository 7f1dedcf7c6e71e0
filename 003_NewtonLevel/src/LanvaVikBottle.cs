/*
 * Runs a thrown bottle as a Farseer circle body with a particle trail. Its collision handler turns
 * contact with a tagged level object, block, enemy or portal into a game effect and then calls
 * Destroy. Destroy switches the trail emitter into a short, wide burst and plays the hit sound.
 * The owner calls Update each frame to keep the emitter on the body, and calls CleanupPhysics once
 * to dispose the geometry and body. After that PhysicsBody is null, so neither Draw nor Update may
 * be called again.
 */
#region Usings
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SoundType = Object_Definitions.Sounds.SoundType;
#endregion

namespace NewtonLevel
{
    internal class LanvaVikBottle
    {
        #region Constants
        /// <summary>
        /// Gives a body radius of 32/64 = 0.5, matching the geometry radius, and Draw scales the
        /// sprite by DrawScale / 32.
        /// </summary>
        private const float kUnitSize                       = 32.0f;
        private const float kSpriteScale                    = 0.1f;

        /// <summary>
        /// Burst spread offsets of (2.5, 0) and (0, 2.5), applied to the emitter only in Destroy.
        /// </summary>
        private readonly Vector2 kExplodeMaxX               = new Vector2(0.25f, 0.0f) * 10f;
        private readonly Vector2 kExplodeMaxY               = new Vector2(0.0f, 0.25f) * 10f;
        #endregion

        #region Members
        private Body m_PhysicsBody;
        private ParticleEmitter m_Emitter;
        private Level m_Level;
        private bool m_IsDestroyed;
        #endregion

        #region Interface
        public Body PhysicsBody { get { return m_PhysicsBody; } }
        public Rectangle SpriteRect { get; set; }
        public Texture2D SpriteTexture { get; set; }
        public bool IsDestroyed { get { return m_IsDestroyed; } set { m_IsDestroyed = value; } }
        #endregion

        public LanvaVikBottle( Level Level, Vector2 Position, Vector2 Velocity )
        {
            m_Level = Level;

            // Circle body with radius 0.5 and mass 1.
            m_PhysicsBody = BodyFactory.Instance.CreateCircleBody(Level.PhysicsSimulator, kUnitSize / 64, 1);

            // A circle geometry with only 4 edges, so the collision shape is effectively a square
            // of the same radius.
            Geom geom = GeomFactory.Instance.CreateCircleGeom( Level.PhysicsSimulator, PhysicsBody, 0.5f, 4 );
            geom.CollisionCategories = CollisionCategory.Cat6;
			// Removes Cat2 from the collision mask, so no collision is detected with Cat2
			// geometry.
			geom.CollidesWith &= ~CollisionCategory.Cat2;
			// The body's tag holds the geometry so CleanupPhysics can find it, and the geometry's
			// tag holds this bottle so collision handlers can identify it.
			m_PhysicsBody.Tag = geom;
            geom.Tag = this;
            geom.OnCollision += OnCollision;

            m_PhysicsBody.Position = Position;
			m_PhysicsBody.LinearVelocity = Velocity;
            m_PhysicsBody.AngularVelocity = 2f;

            // The trail fades from opaque white through partial alpha to transparent over 0.3 s
            // particle lifetimes. RemainingLife is -1 here, and Destroy later replaces it with a
            // finite life.
            m_Emitter = m_Level.CreateEmitter();
            m_Emitter.Colour1[0] = new Vector4(1f, 1f, 1f, 1f);
            m_Emitter.Colour1[1] = new Vector4(1f, 1f, 1f, 1f);
            m_Emitter.Colour1[2] = new Vector4(1f, 1f, 1f, 1f);
            m_Emitter.Colour2[0] = new Vector4(1f, 1f, 1f, 0.5f);
            m_Emitter.Colour2[1] = new Vector4(1f, 1f, 1f, 0.3f);
            m_Emitter.Colour2[2] = new Vector4(1f, 1f, 1f, 0.4f);
            m_Emitter.Colour3[0] = new Vector4(1f, 1f, 1f, 0f);
            m_Emitter.Colour3[1] = new Vector4(1f, 1f, 1f, 0f);
            m_Emitter.Colour3[2] = new Vector4(1f, 1f, 1f, 0f);
            m_Emitter.MaxParticleScale = 0.003f;
            m_Emitter.MinParticleScale = 0.0019999999f;
            // Particle gravity of (0, -98.1), ten times standard gravity.
            m_Emitter.Acceleration = new Vector2(0.0f, -9.81f) * 10;
            m_Emitter.Emitting = true;
            m_Emitter.RemainingLife = -1f;
            m_Emitter.MaxParticleAge = 0.3f;
            m_Emitter.MaxParticleSpeed = 15;
            m_Emitter.MinParticleSpeed = 5;
			m_Emitter.Position = Position;
            m_Emitter.NumParticlesToEmit = 2;
            m_Emitter.TimeBetweenEmissions = 0.01f;
            m_Emitter.SpriteRect = m_Level.Sprites.SourceRectangle("Particle_8point_W");
        }

        public void Draw( SpriteBatch SpriteBatch, float DrawScale )
        {
            // World Y points up and screen Y points down, so Y and the rotation are both negated.
            Vector2 pos = PhysicsBody.Position * DrawScale;
            pos.Y *= -1;

            SpriteBatch.Draw( SpriteTexture, pos, SpriteRect, Color.White, -PhysicsBody.Rotation,
                new Vector2( 0.5f * SpriteRect.Width, 0.5f * SpriteRect.Height ),
                DrawScale / kUnitSize, SpriteEffects.None, 0f );
        }

        /// <summary>
        /// Returning false on every path tells Farseer to ignore the contact physically. The bottle
        /// therefore never bounces, and all its effects come from the tag checks below.
        /// </summary>
        private bool OnCollision(Geom Geometry1, Geom Geometry2, ContactList List)
        {
            // Object. A burst bottle still overlaps what it hit until it is removed, and only its
            // first contact counts.
            if (Geometry2.Tag != null && !m_IsDestroyed)
            {
                GameLevelObject obj = Geometry2.Tag as GameLevelObject;
                if (obj != null)
                {
                    obj.HitByLanvaVik();
                    Destroy();
                    m_Level.AddAttack();
                }

                GameLevelBlock blk = Geometry2.Tag as GameLevelBlock;
                if (blk != null)
                {
                    // Hitting a block leaves a secondary freshness zone at the bottle's current
                    // position.
                    m_Level.CreateSecondaryFreshnessZone( m_PhysicsBody.Position );
                    Destroy();
                    m_Level.AddAttack();
                }

                GameLevelEnemy enemy = Geometry2.Tag as GameLevelEnemy;
                if (enemy != null)
                {
                    // Unlike the other three hit types, an enemy hit does not call AddAttack.
                    enemy.HitByLanvaVik();
                    Destroy();
                }

                GameLevelPortal portal = Geometry2.Tag as GameLevelPortal;
                if (portal != null)
                {
                    // A portal is closed directly rather than told it was hit.
                    portal.Close();
                    Destroy();
                    m_Level.AddAttack();
                }
            }

            return false;
        }

        internal void Destroy()
        {
            // A bottle leaving the play area lands here as well, so only the first call
            // reconfigures the emitter and plays the sound.
            if ( !m_IsDestroyed )
            {
                m_IsDestroyed = true;
                // A short life (0.02 s) ends the trail with a burst of faster, larger particles,
                // 20 per emission.
                m_Emitter.RemainingLife = 0.02f;
                m_Emitter.MaxXOffset = kExplodeMaxX;
                m_Emitter.MaxYOffset = kExplodeMaxY;
                m_Emitter.NumParticlesToEmit = 20;
                m_Emitter.MaxParticleScale = 0.005f;
                m_Emitter.MinParticleScale = 0.003f;
                m_Emitter.MaxParticleSpeed = 150;
                m_Emitter.MinParticleSpeed = 100;
                m_Level.PlaySound(SoundType.LanvaVikHit, m_PhysicsBody.Position);
            }
        }

        /// <summary>
        /// Requires the geometry stored in the body's tag by the constructor. A second call would
        /// fail because m_PhysicsBody is already null.
        /// </summary>
        internal void CleanupPhysics()
        {
            Geom geom = (Geom)m_PhysicsBody.Tag;
            geom.Dispose();
            m_PhysicsBody.Dispose();
            m_PhysicsBody = null;
        }

        internal void Update(float DeltaTime)
        {
            // Moves the emitter with the body, so the trail follows the bottle and the burst
            // starts where it was destroyed.
            m_Emitter.Position = m_PhysicsBody.Position;
        }
    }
}
