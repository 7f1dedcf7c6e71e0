/*
 * Drives one enemy in a level: its physics body and collision sensors, skinned model, particle
 * emitter, movement, dodging, attacks and death. The PhysicsBody setter must run before Update,
 * because it gives the body's geometry its collision filters, this enemy as tag, and an
 * attack-range sensor, and all of these report to OnCollision. Each Update advances the LanvaVik
 * countdown or the spawn glow, faces the model toward x = 0, checks nearby objects for a dodge,
 * then runs the walk, run, fly or hop routine chosen by Behaviour. OnCollision sets ground-contact
 * flags between updates and Update clears them at its end, so runners act only on contacts
 * reported since the last call. Animation events end attacks and dodges and trigger hops, while
 * Kill and CleanupPhysics release the handlers and the physics objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Object_Definitions;
using Object_Definitions.Enemies;
using SoundType = Object_Definitions.Sounds.SoundType;
using SpriteSheetRuntime;
using SkinnedModel;

namespace NewtonLevel
{
    /// <summary>
    /// The Level passed to the constructor supplies the physics simulator, sound playback, object
    /// list, emitter and attack counter used throughout the class.
    /// </summary>
    public class GameLevelEnemy
    {
        #region Constants

        // Movement constants

        private const float kWalkSpeed = 10.0f;
        private const float kRunSpeed = 30.0f;            // Runners
        private const float kFlySpeed = 15.0f;            // Flyers
        private const float kFlyBobSpeed = 0.25f;           // Flyers
        private const float kFlyBobAmount = 5.0f;           // Flyers
        private const float kFlyHeight = 10.0f;             // Flyers
        private const float kFlyForceScale = 10.0f;         // Flyers
        private const float kFlyDragCoefficient = 0.4f;     // Flyers
        private const float kHopJumpImpulseY = 50.0f;       // Hoppers
        private const float kHopJumpImpulseX = 30.0f;       // Hoppers
        /// <summary>
        /// Dodge impulse works out to (40, 50) before the per-behaviour multiplier; Dodge flips X
        /// so the jump goes away from the threatening object.
        /// </summary>
        private readonly Vector2 kDodgeJumpImpulse = new Vector2(4.0f, 5.0f) * 10.0f;
        /// <summary>
        /// Runner step-up impulse of (-2, 13.5), applied unchanged whenever the runner's
        /// ground-area sensor touches a block but its feeler does not.
        /// </summary>
        private readonly Vector2 kRunJumpImpulse = new Vector2(-0.2f, 1.35f) * 10.0f;

        /// <summary>
        /// Applied to hoppers on their first hop update and restored after each attack in place of
        /// kEnemyFriction.
        /// </summary>
        private const float kHopperFriction = 2.0f;
        private const float kMinPositionForTurn = 20.0f;    // Within this distance of x = 0 the enemy keeps its current facing
        private const float kMinDodgeSpeedToUs = 10.0f;     // The object must be travelling at least this fast towards the enemy for it to dodge
        private const float kMinDodgeXArea = 35.0f;         // Any objects in front within this range will cause the enemy to dodge
        private const float kMinDodgeYArea = 0.0f;          // Any objects in front within this range will cause the enemy to dodge
        private const float kMaxDodgeXArea = 15.0f;         // ..
        private const float kMaxDodgeYArea = 50.0f;         // ..
        /// <summary>
        /// Scale the dodge impulse per behaviour; only walkers differ, jumping with (30, 37.5)
        /// instead of (40, 50).
        /// </summary>
        private const float kRunDodgeJumpMultiplier = 1.0f;
        private const float kFlyDodgeJumpMultiplier = 1.0f;
        private const float kHopDodgeJumpMultiplier = 1.0f;
        private const float kWalkDodgeJumpMultiplier = 0.75f;
        /// <summary>
        /// Runner ground sensors, both rectangles on the enemy body: the feeler is 5 by 19 offset
        /// by (-10, -10), the ground area 2.5 by 2.5 offset by (0, -10).
        /// </summary>
        private readonly Vector2 kGroundFeelerGeomSize = new Vector2(0.5f, 1.9f) * 10.0f;
        private readonly Vector2 kGroundFeelerOffset = new Vector2(-1.0f, -1.0f) * 10.0f;
        private readonly Vector2 kGroundAreaGeomSize = new Vector2(0.25f, 0.25f) * 10.0f;
        private readonly Vector2 kGroundAreaOffset = new Vector2(0.0f, -1.0f) * 10.0f;
        /// <summary>
        /// Runners and walkers that touch a static block below their centre are squashed once their
        /// Y velocity is below -140, e.g. -150 kills and -120 does not.
        /// </summary>
        private const float kMaxFallSpeedForDeath = 140.0f;

        /// <summary>
        /// Normal friction, swapped for kEnemyAttackFriction during an attack and put back by
        /// AttackAnimFinished.
        /// </summary>
        private const float kEnemyFriction = 0.05f;
        private const float kEnemyRestitution = -1.2f;
        private const float kEnemyAttackFriction = 1.5f;

        // Objects 

        public const float kMinVelocityForOooh = 160.0f;
        public const float kMinVelocityForKilling = 40.0f;
        public const float kMinVelocityForKillingWithSharpObject = 20.0f;
        public const float kMinVelocityForKillingWithSpearHandle = 60.0f;

        /// <summary>
        /// Multiplies horizontal speed inside a freshness zone: walkers go from 10 to 8, flyers
        /// from 15 to 12, and the runners' minimum from 30 to 24.
        /// </summary>
        private const float kFreshnessZoneSlowdown = 0.8f;
        public const float kFreshnessZoneHealthReduction = 0.9f;

        /// <summary>
        /// Update plays a second sound when the LanvaVik timer passes 0.75 seconds, kills with
        /// DeathMethod.Slice at 2 seconds and clamps the timer there.
        /// </summary>
        public const float kHitByLanvaVikDelay = 2.0f;
        public const float kHitByLanvaVikExplodeSound = 0.75f;

        /// <summary>
        /// Flyer follower separation limit; beyond 60 units the follower is moved back to 30 units
        /// from the enemy.
        /// </summary>
        private const float kMaxSeparationForGroundFollower = 60.0f;

        /// <summary>
        /// Attack ellipse radii are these fractions of the body geometry's AABB size plus 0.5, so a
        /// 20 by 30 box gives radii of 10.5 and 15.5.
        /// </summary>
        private const float kAttackRangeXSize = 0.5f;
        private const float kAttackRangeYSize = 0.5f;

        /// <summary>
        /// Within 150 units of x = 0 a flyer's follower moves vertically toward y = 0 at 15 units
        /// per second; farther out its Y velocity is zero.
        /// </summary>
        private const float kFlyAttackYSpeed = 15.0f;
        private const float kMinDistanceForFlyAttack = 150.0f;

        #endregion
        #region Enum

        /// <summary>
        /// Selects which of the enemy definition's death sounds Kill plays.
        /// </summary>
        public enum DeathMethod
        {
            Normal,
            Squash,
            Slice,
            Throw
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning the body wires up collision: the body's Tag must already hold its Geom, which
        /// receives this enemy as its own Tag, and an attack-range ellipse is created on the same
        /// body. The constructor must have run first, since the simulator comes from the Level.
        /// Each assignment creates another attack geometry and subscribes OnCollision again.
        /// </summary>
        public Body PhysicsBody
        {
            get
            {
                return m_PhysicsBody;
            }
            set 
            {
                m_PhysicsBody = value;
                Geom geom = m_PhysicsBody.Tag as Geom;

                geom.Tag = this;
                geom.OnCollision += OnCollision;
                // Clearing the Cat2 and Cat5 bits stops the body from colliding with Cat2
                // geometries, which include the runner sensors and the flyer's follower created in
                // this class.
                geom.CollidesWith &= ~(CollisionCategory.Cat2 | CollisionCategory.Cat5);
                geom.CollisionCategories = CollisionCategory.Cat4;
                // Every geometry this class creates uses this same group, and Farseer skips
                // contacts between geometries that share a non-zero collision group.
                geom.CollisionGroup = (int)LevelCollisionGroups.NoPlayerCollision;
                geom.FrictionCoefficient = kEnemyFriction;
                geom.RestitutionCoefficient = kEnemyRestitution;
                m_Geometry = geom;
                
                m_AttackRangeGeometry = GeomFactory.Instance.CreateEllipseGeom(m_Level.PhysicsSimulator, m_PhysicsBody, 
                    kAttackRangeXSize * geom.AABB.Width + 0.5f, kAttackRangeYSize * geom.AABB.Height + 0.5f, 16);
                m_AttackRangeGeometry.OnCollision += OnCollision;
                m_AttackRangeGeometry.CollidesWith &= ~(CollisionCategory.Cat2 | CollisionCategory.Cat5);
                m_AttackRangeGeometry.CollisionCategories = CollisionCategory.Cat4;
                m_AttackRangeGeometry.CollisionGroup = (int)LevelCollisionGroups.NoPlayerCollision;
                // With response disabled the ellipse only reports overlaps through OnCollision
                // without pushing anything, and OnCollision also returns false for it.
                m_AttackRangeGeometry.CollisionResponseEnabled = false;
            }
        }

        /// <summary>
        /// Chooses the movement routine in Update, with unknown values falling back to walking, as
        /// well as the dodge multiplier, the friction restored after attacks, and whether landing
        /// on a static block can squash.
        /// </summary>
        public Enemy.Behaviour Behaviour
        {
            get;
            set;
        }

        /// <summary>
        /// Must be set before the first Update or Draw; Update places it at the body position and
        /// registers animation event handlers on its player.
        /// </summary>
        public SkinnedModel.SkinnedModel Model
        {
            get;
            set;
        }

        /// <summary>
        /// The setter writes the flag directly, bypassing Kill's sound and handler removal; once it
        /// is true, Kill does nothing.
        /// </summary>
        public bool IsDead
        {
            get
            {
                return m_IsDead;
            }
            set
            {
                m_IsDead = value;
            }
        }

        public string RagdollSetupName
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the value passed to the most recent Update, stored after that frame's movement has
        /// run.
        /// </summary>
        public bool IsInFreshnessZone
        {
            get
            {
                return m_IsInFreshnessZone;
            }
        }


        public bool IsAttacking
        {
            get
            {
                return m_Attacking;
            }
        }

        /// <summary>
        /// True from the attack animation's DestroyObject event until its AttackFinished event.
        /// </summary>
        public bool IsKillingObjects
        {
            get
            {
                return m_KillingObjects;
            }
        }

        /// <summary>
        /// Stays true once set; nothing in this class clears it.
        /// </summary>
        public bool WasHitByLanvaVik
        {
            get
            {
                return m_HitByLanvaVik;
            }
        }

        public Geom AttackRangeGeometry
        {
            get
            {
                return m_AttackRangeGeometry;
            }
        }

        #endregion

        #region Fields

        private Geom m_GroundFeelerGeometry;
        private Geom m_GroundAreaGeometry;
        private Geom m_Geometry;
        public Enemy EnemyDefinition;
        Body m_PhysicsBody;
        /// <summary>
        /// Set by OnCollision when the runner's ground-area sensor touches a static block and
        /// cleared at the end of each Update, so it covers only contacts reported since the last
        /// Update. Starting true lets a runner apply its velocity on the first frame.
        /// </summary>
        private bool m_CollidingWithBlock = true;
        /// <summary>
        /// Same cycle for the feeler sensor; starting true keeps the first frame from triggering a
        /// step-up jump.
        /// </summary>
        private bool m_GroundFeelerCollidingWithBlock = true;
        Level m_Level;
        bool m_IsDead;
        private bool m_IsInFreshnessZone;

        private float m_AliveTime;
        /// <summary>
        /// Facing sign, +1 or -1; zero until the first Update forces a choice.
        /// </summary>
        private float m_Direction;

        /// <summary>
        /// Created lazily by UpdateFlyingEnemy, so only flyers have one.
        /// </summary>
        private Body m_GroundFollowingPhysicsBody;
        private bool m_HasRegisteredHopCallback;
        /// <summary>
        /// Handlers can be registered only after the model's first update; see the comment in
        /// UpdateHoppingEnemy.
        /// </summary>
        private bool m_HasRegisteredAnimCallbacks;
        private bool m_Attacking;
        private bool m_KillingObjects;
        /// <summary>
        /// While true, walkers, runners and flyers skip their movement updates and no new dodge or
        /// attack starts; the DodgeFinished event clears it.
        /// </summary>
        private bool m_Dodging;

        private ParticleEmitter m_Emitter;

        private bool m_HitByLanvaVik;
        /// <summary>
        /// Seconds since the LanvaVik hit, advanced in Update and clamped at kHitByLanvaVikDelay.
        /// </summary>
        private float m_HitByLanvaVikTimer;

        private Geom m_AttackRangeGeometry;

        #endregion

        #region Constructor
        /// <summary>
        /// Configures the enemy's particle emitter: one particle every 0.1 seconds, with speeds of
        /// 5 to 15 and ages up to 1.5 seconds, emitted in one fixed direction with no spread from a
        /// small offset box around the enemy. Update moves it with the body, and Kill replaces the
        /// negative RemainingLife with 0.
        /// </summary>
        public GameLevelEnemy(Level Level, SpriteSheet Sprites)
        {
            m_Level = Level;
            m_Emitter = Level.CreateEmitter();
            m_Emitter.Colour1[0] = new Vector4(0.0f, 0.01f, 0.0f, 0.0f);
            m_Emitter.Colour1[1] = new Vector4(0.0f, 0.02f, 0.0f, 0.0f);
            m_Emitter.Colour1[2] = new Vector4(0.0f, 0.01f, 0.0f, 0.0f);
            m_Emitter.Colour2[0] = new Vector4(0.0f, 0.05f, 0.0f, 1.0f);
            m_Emitter.Colour2[1] = new Vector4(0.0f, 0.04f, 0.0f, 1.0f);
            m_Emitter.Colour2[2] = new Vector4(0.0f, 0.03f, 0.0f, 1.0f);
            m_Emitter.Colour3[0] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            m_Emitter.Colour3[1] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            m_Emitter.Colour3[2] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);


            m_Emitter.MaxParticleScale = 0.005f;
            m_Emitter.MinParticleScale = 0.0009999999f;
            m_Emitter.EmitRotation = MathHelper.PiOver2;
            m_Emitter.EmitSpread = 0.0f;
            m_Emitter.Emitting = true;
            m_Emitter.RemainingLife = -1.0f;
            m_Emitter.MaxParticleAge = 1.5f;
            m_Emitter.MaxParticleSpeed = 15.0f;
            m_Emitter.MinParticleSpeed = 5.0f;
            m_Emitter.MaxXOffset = new Vector2(0.5f, 0.0f) * 10.0f;
            m_Emitter.MaxYOffset = new Vector2(0.0f, 0.5f) * 10.0f;
            m_Emitter.NumParticlesToEmit = 1;
            m_Emitter.TimeBetweenEmissions = 0.1f;
            m_Emitter.SpriteRect = Sprites.SourceRectangle("Particle_Stinky_03");
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Forwards unchanged to the model; the caller carries render state between enemies through
        /// CurrentState.
        /// </summary>
        public void Draw(Effect DrawEffect, EffectParameter BonesParameter, EffectParameter GlowParameter, 
                        GraphicsDevice Device, ref SkinnedModel.SkinnedModel.CurrentRenderState CurrentState)
        {
            Model.Draw(DrawEffect, BonesParameter, GlowParameter, Device, ref CurrentState);
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs once per frame in this order: the LanvaVik timer or spawn glow, facing and model
        /// transform, the model's own update, one-time animation handler registration, the dodge
        /// check, then the behaviour's movement, and finally clearing the collision flags so that
        /// only later OnCollision reports set them.
        /// </summary>
        public void Update(float DeltaTime, bool IsInFreshnessZone)
        {
            if (m_HitByLanvaVik)
            {
                // startValue limits the second sound to the single frame in which the timer
                // crosses 0.75, e.g. going from 0.74 to 0.76.
                float startValue = m_HitByLanvaVikTimer;
                m_HitByLanvaVikTimer += DeltaTime;
                if (m_HitByLanvaVikTimer >= kHitByLanvaVikExplodeSound && startValue < kHitByLanvaVikExplodeSound)
                {
                    // At 0.75 seconds the sound plays again
                    m_Level.PlaySound(SoundType.LanvaVikHitEnemy, m_PhysicsBody.Position);
                }
                if (m_HitByLanvaVikTimer >= kHitByLanvaVikDelay)
                {
                    m_HitByLanvaVikTimer = kHitByLanvaVikDelay;
                    Kill(DeathMethod.Slice);
                }
                // Glow RGB follows the timer up to 2 while the emitter colours cap at 1; at 0.5
                // seconds both are 0.5, and at 1.5 seconds the glow is 1.5 and the scale 1.
                float scale = Math.Min(1.0f, m_HitByLanvaVikTimer);
                Model.Glow = new Vector4(m_HitByLanvaVikTimer, m_HitByLanvaVikTimer, m_HitByLanvaVikTimer, 0.0f);
                m_Emitter.Colour1[0] = new Vector4(scale, scale, scale, 0.0f);
                m_Emitter.Colour1[1] = new Vector4(scale, scale, scale, 0.0f);
                m_Emitter.Colour1[2] = new Vector4(scale, scale, scale, 0.0f);
                m_Emitter.Colour2[0] = new Vector4(scale, scale, scale, 1.0f);
                m_Emitter.Colour2[1] = new Vector4(scale, scale, scale, 1.0f);
                m_Emitter.Colour2[2] = new Vector4(scale, scale, scale, 1.0f);
                m_Emitter.Colour3[0] = new Vector4(scale, scale, scale, 0.0f);
                m_Emitter.Colour3[1] = new Vector4(scale, scale, scale, 0.0f);
                m_Emitter.Colour3[2] = new Vector4(scale, scale, scale, 0.0f);
            }
            else
            {
                // The darkness starts at 1 and fades to 0 over the first second alive
                float GlowDarkness = 1.0f - m_AliveTime;
                if (GlowDarkness < 0.0f)
                {
                    GlowDarkness = 0.0f;
                }
                // The darkness is stored as a negative W value, e.g. -0.75 at 0.25 seconds alive
                // and 0 after the first second.
                GlowDarkness = -GlowDarkness;
                Model.Glow = new Vector4(0.0f, 0.0f, 0.0f, GlowDarkness);
            }

            // Face the direction we are moving
            if (Math.Abs(m_PhysicsBody.Position.X) > kMinPositionForTurn || m_Direction == 0.0f)
            {
                // The enemy faces toward x = 0: +1 at or left of it, -1 right of it. Within 20
                // units of x = 0 the last facing is kept, e.g. at x = -50 it faces +1, and at x =
                // 10 it keeps whatever it had.
                m_Direction = 1;
                if (m_PhysicsBody.Position.X > 0.0f)
                {
                    m_Direction = -1;
                }
            }

            // Rotating by plus or minus 90 degrees about Y turns the model sideways toward its
            // facing before it is moved to the body's X and Y.
            Model.WorldPosition = Matrix.CreateRotationY(MathHelper.PiOver2 * m_Direction) *
                Matrix.CreateTranslation(m_PhysicsBody.Position.X, m_PhysicsBody.Position.Y, 0.0f);

            Model.Update(TimeSpan.FromSeconds(DeltaTime));
            m_Emitter.Position = m_PhysicsBody.Position;
            m_AliveTime += DeltaTime;

            // Registered here, after Model.Update, rather than in the constructor; Kill removes
            // these handlers again.
            if (!m_HasRegisteredAnimCallbacks)
            {
                Model.AnimPlayer.RegisteredEvents["AttackFinished"] = AttackAnimFinished;
                Model.AnimPlayer.RegisteredEvents["DestroyObject"] = DestroyObjectCallback;
                Model.AnimPlayer.RegisteredEvents["DodgeFinished"] = DodgeAnimFinished;
                m_HasRegisteredAnimCallbacks = true;
            }

            // Dodge away from any moving objects
            if (!m_Attacking && !m_Dodging)
            {
                // The check box runs from 35 units left to 15 units right of the enemy and from
                // its Y up to 50 above, e.g. an enemy at (100, 0) checks (65, 0) to (115, 50).
                Vector2 BottomLeft = new Vector2(PhysicsBody.Position.X - kMinDodgeXArea, PhysicsBody.Position.Y - kMinDodgeYArea);
                Vector2 TopRight = new Vector2(PhysicsBody.Position.X + kMaxDodgeXArea, PhysicsBody.Position.Y + kMaxDodgeYArea);
                AABB CheckArea = new AABB(ref BottomLeft, ref TopRight);
                foreach (GameLevelObject Object in m_Level.Objects)
                {
                    if (!Object.IsPoweredUp)
                    {
                        if (CheckArea.Contains(Object.PhysicsBody.Position))
                        {
                            // Check this object is heading towards us
                            Vector2 ObjectVelocity = Object.PhysicsBody.LinearVelocity;
                            Vector2 ToUs = PhysicsBody.Position - Object.PhysicsBody.Position;
                            // This guard avoids normalising a zero vector when an object sits
                            // exactly on the enemy's position.
                            if (ToUs.LengthSquared() > 0.0001f)
                            {
                                ToUs.Normalize();
                                // Dot is the object's speed along the line toward the enemy; an
                                // object 20 units to the left moving right at 15 gives 15, above
                                // the threshold of 10, so the enemy dodges.
                                float Dot = Vector2.Dot(ToUs, ObjectVelocity);
                                if (Dot > kMinDodgeSpeedToUs)
                                {
                                    Dodge(Object);
                                    // Only the first threatening object is handled each frame.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Movement runs after the dodge check, so a dodge started this frame already stops the
            // walk, run or fly update.
            switch (Behaviour)
            {
                case Enemy.Behaviour.Walk:
                    UpdateWalkingEnemy(DeltaTime, IsInFreshnessZone);
                    break;

                case Enemy.Behaviour.Run:
                    UpdateRunningEnemy(DeltaTime, IsInFreshnessZone);
                    break;

                case Enemy.Behaviour.Fly:
                    UpdateFlyingEnemy(DeltaTime, IsInFreshnessZone);
                    break;

                case Enemy.Behaviour.Hop:
                    UpdateHoppingEnemy(DeltaTime, IsInFreshnessZone);
                    break;

                // Just update the walking enemies by default
                default:
                    UpdateWalkingEnemy(DeltaTime, IsInFreshnessZone);
                    break;
            }

            m_IsInFreshnessZone = IsInFreshnessZone;

            // OnCollision sets these again for any contacts reported before the next Update.
            m_CollidingWithBlock = false;
            m_GroundFeelerCollidingWithBlock = false;
        }

        /// <summary>
        /// Hoppers move only through the Jump animation event handled by OnJump; this update just
        /// registers that handler once and sets the body friction to kHopperFriction.
        /// </summary>
        private void UpdateHoppingEnemy(float DeltaTime, bool IsInFreshnessZone)
        {
            // Register the animation callbacks. We can't do it in the constructor for Ragdoll/Hoppers because the
            // animation builds it's bone matrices on the first update, and AnimationPlayer then sets it's player
            // pointer to NULL :(
            if (!m_HasRegisteredHopCallback)
            {
                Model.AnimPlayer.RegisteredEvents["Jump"] = OnJump;
                m_HasRegisteredHopCallback = true;

                Geom geom = m_PhysicsBody.Tag as Geom;
                geom.FrictionCoefficient = kHopperFriction;
            }
        }

        /// <summary>
        /// Each Jump event pushes the hopper up and toward x = 0, e.g. at x = 80 the impulse is
        /// (-30, 50); at exactly x = 0 it goes right.
        /// </summary>
        void OnJump(string AnimEvent)
        {
            float DirX;
            if (m_PhysicsBody.Position.X > 0.0f)
            {
                DirX = -1.0f;
            }
            else
            {
                DirX = 1.0f;
            }

            m_PhysicsBody.ApplyImpulse(new Vector2(DirX * kHopJumpImpulseX, kHopJumpImpulseY));
        }

        /// <summary>
        /// Flyers move by tracking a follower body: the follower gets a horizontal speed toward x =
        /// 0 and a vertical speed from the attack rule and is kept within 60 units, while the enemy
        /// copies its X velocity and a force pulls the enemy to a bobbing height above it.
        /// </summary>
        private void UpdateFlyingEnemy(float DeltaTime, bool IsInFreshnessZone)
        {
            if (m_Dodging)
            {
                return;
            }
            // The follower is an ellipse body of mass 1 with a radius-5 geometry in Cat2 that
            // collides only with Cat3. The enemy body then ignores gravity and gets a drag of 0.4,
            // so its height comes only from the force applied below.
            if (m_GroundFollowingPhysicsBody == null)
            {
                m_GroundFollowingPhysicsBody = BodyFactory.Instance.CreateEllipseBody(m_Level.PhysicsSimulator, 10.0f, 10.0f, 1.0f);
                Geom geom = GeomFactory.Instance.CreateEllipseGeom(m_Level.PhysicsSimulator, m_GroundFollowingPhysicsBody, 5.0f, 5.0f, 10);
                geom.FrictionCoefficient = 0.0f;
                geom.CollisionCategories = CollisionCategory.Cat2;
                geom.CollidesWith = CollisionCategory.Cat3;
                geom.CollisionGroup = (int)LevelCollisionGroups.NoPlayerCollision;
                geom.RestitutionCoefficient = -2.0f;

                m_GroundFollowingPhysicsBody.Tag = geom;
                m_GroundFollowingPhysicsBody.Position = m_PhysicsBody.Position;
                m_PhysicsBody.IgnoreGravity = true;
                m_PhysicsBody.LinearDragCoefficient = kFlyDragCoefficient;
            }

            Vector2 GroundVelocity = m_GroundFollowingPhysicsBody.LinearVelocity;
            if (m_GroundFollowingPhysicsBody.Position.X > 0.0f)
            {
                GroundVelocity.X = -kFlySpeed;
            }
            else
            {
                GroundVelocity.X = kFlySpeed;
            }

            // More than 150 from x = 0, on either side, the follower keeps Y velocity at 0. Closer
            // in, it is driven toward y = 0.
            if (Math.Abs(m_GroundFollowingPhysicsBody.Position.X) > kMinDistanceForFlyAttack)
            {
                GroundVelocity.Y = 0.0f;
            }
            else if (m_GroundFollowingPhysicsBody.Position.Y > 0.0f)
            {
                GroundVelocity.Y = -kFlyAttackYSpeed;
            }
            else
            {
                GroundVelocity.Y = kFlyAttackYSpeed;
            }

            // Slow us down if we are inside the region inside the freshness zones
            if (IsInFreshnessZone)
            {
                GroundVelocity.X *= kFreshnessZoneSlowdown;
            }

            // While attacking, the follower is stopped so it does not move on its own.
            if (m_Attacking)
            {
                m_GroundFollowingPhysicsBody.LinearVelocity = new Vector2();
            }
            else
            {
                m_GroundFollowingPhysicsBody.LinearVelocity = GroundVelocity;
            }

            // Override the y component of the position of the target
            float YBob = (float)Math.Sin(m_AliveTime * kFlyBobSpeed) * kFlyBobAmount;
            YBob += kFlyHeight;
            Vector2 TargetPosition = m_GroundFollowingPhysicsBody.Position + new Vector2(0, YBob);

            // Adjust the ground following geometry to get it within a max distance of the enemy
            Vector2 DistanceFromUs = m_GroundFollowingPhysicsBody.Position - m_PhysicsBody.Position;
            // If the follower gets more than 60 units away, it is snapped back to 30 units from the
            // enemy, in the same direction.
            if (DistanceFromUs.Length() > kMaxSeparationForGroundFollower)
            {
                DistanceFromUs.Normalize();
                DistanceFromUs *= 30.0f;
                m_GroundFollowingPhysicsBody.Position = m_PhysicsBody.Position + DistanceFromUs;
            }

            // The attack animation manually updates the position of the enemy
            if (m_Attacking)
            {
                return;
            }

            // Position the enemy based on the rootbody position
            m_PhysicsBody.IsStatic = false;
            // Only X comes from the follower; the enemy keeps its own Y velocity, which the force
            // then corrects.
            GroundVelocity = m_PhysicsBody.LinearVelocity;
            GroundVelocity.X = m_GroundFollowingPhysicsBody.LinearVelocity.X;
            m_PhysicsBody.LinearVelocity = GroundVelocity;

            // Try to position it exacly using a scaled force
            m_PhysicsBody.ApplyForce(new Vector2(0.0f, (TargetPosition.Y - m_PhysicsBody.Position.Y) * kFlyForceScale));
        }

        /// <summary>
        /// Walkers get a fixed X speed toward x = 0 (10, or 8 in a freshness zone), with Y velocity
        /// left to physics; nothing changes while they are dodging or attacking.
        /// </summary>
        private void UpdateWalkingEnemy(float DeltaTime, bool IsInFreshnessZone)
        {
            if (m_Dodging)
            {
                return;
            }
            Vector2 Velocity = PhysicsBody.LinearVelocity;
            if (PhysicsBody.Position.X > 0.0f)
            {
                Velocity.X = -kWalkSpeed;
            }
            else
            {
                Velocity.X = kWalkSpeed;
            }

            // Slow us down if we are inside the region inside the freshness zones
            if (IsInFreshnessZone)
            {
                Velocity.X *= kFreshnessZoneSlowdown;
            }

            // Don't update the velocity if we are attacking our manually updating our position
            if (m_Attacking)
            {
                return;
            }
            
            PhysicsBody.LinearVelocity = Velocity;
        }

        /// <summary>
        /// Runners create two sensors on their first update, then push toward x = 0 at 30 or more
        /// (24 in a zone) only while the ground-area sensor touches a block, and step up when the
        /// feeler is not touching one.
        /// </summary>
        private void UpdateRunningEnemy(float DeltaTime, bool IsInFreshnessZone)
        {
            // Create the ground feeler geometry
            if (m_GroundFeelerGeometry == null)
            {
                // Both sensors use the Cat2-to-Cat3 filter with response disabled; OnCollision
                // tells them apart by reference to set the two flags.
                m_GroundFeelerGeometry = GeomFactory.Instance.CreateRectangleGeom(m_Level.PhysicsSimulator, m_PhysicsBody,
                    kGroundFeelerGeomSize.X, kGroundFeelerGeomSize.Y, kGroundFeelerOffset, 0.0f);
                m_GroundFeelerGeometry.CollidesWith = CollisionCategory.Cat3;
                m_GroundFeelerGeometry.CollisionCategories = CollisionCategory.Cat2;
                m_GroundFeelerGeometry.CollisionGroup = (int)LevelCollisionGroups.NoPlayerCollision;
                m_GroundFeelerGeometry.CollisionResponseEnabled = false;
                m_GroundFeelerGeometry.OnCollision += OnCollision;

                m_GroundAreaGeometry = GeomFactory.Instance.CreateRectangleGeom(m_Level.PhysicsSimulator, m_PhysicsBody,
                    kGroundAreaGeomSize.X, kGroundAreaGeomSize.Y, kGroundAreaOffset, 0.0f);
                m_GroundAreaGeometry.CollidesWith = CollisionCategory.Cat3;
                m_GroundAreaGeometry.CollisionCategories = CollisionCategory.Cat2;
                m_GroundAreaGeometry.CollisionGroup = (int)LevelCollisionGroups.NoPlayerCollision;
                m_GroundAreaGeometry.CollisionResponseEnabled = false;
                m_GroundAreaGeometry.OnCollision += OnCollision;
            }

            if (m_Dodging)
            {
                return;
            }

            Vector2 Velocity = PhysicsBody.LinearVelocity;
            float Speed = kRunSpeed;

            // Slow us down if we are inside the region inside the freshness zones
            if (IsInFreshnessZone)
            {
                Speed *= kFreshnessZoneSlowdown;
            }

            // Min and Max keep any faster speed toward x = 0: right of centre, a velocity of -45
            // stays -45 while 5 becomes -30.
            if (PhysicsBody.Position.X > 0.0f)
            {
                Velocity.X = Math.Min(Velocity.X, -Speed);
            }
            else
            {
                Velocity.X = Math.Max(Velocity.X, Speed);
            }

            // Don't update the velocity if we are attacking our manually updating our position
            if (m_Attacking)
            {
                return;
            }

            // Only change our velocity if we are touching a block
            if (m_CollidingWithBlock)
            {
                PhysicsBody.LinearVelocity = Velocity;
            }

            // If this runner isn't touching the ground below it should jump ontop of whatever it was touching
            if (m_CollidingWithBlock && !m_GroundFeelerCollidingWithBlock)
            {
                PhysicsBody.ApplyImpulse(kRunJumpImpulse);
            }
        }
        #endregion

        /// <summary>
        /// Shared handler for the body, the attack ellipse and the runner sensors; Geometry1 is
        /// compared with this enemy's geometries to tell which one touched. Objects decide the
        /// response themselves. A moving block runs its own handler, but its result is not used, so
        /// the contact still responds. Static blocks set the sensor flags and may squash walkers
        /// and runners.
        /// </summary>
        private bool OnCollision(Geom Geometry1, Geom Geometry2, ContactList List)
        {
            GameLevelObject GameObject = null;
            GameLevelBlock GameBlock = null;
            Geom ObjectGeom = null;

            // Geometry2's Tag decides what was hit: a GameLevelObject is checked first, then a
            // GameLevelBlock; with neither, the response stays true.
            if (Geometry2.Tag != null)
            {
                GameObject = Geometry2.Tag as GameLevelObject;
                if (GameObject != null)
                {
                    ObjectGeom = Geometry2;
                }
                else
                {
                    GameBlock = Geometry2.Tag as GameLevelBlock;
                    if (GameBlock != null)
                    {
                        ObjectGeom = Geometry2;
                    }
                }
            }

            bool Response = true;
            if (GameObject != null)
            {
                Response = GameObject.HandleCollisionWithEnemy(this, ObjectGeom);
            }
            else if (GameBlock != null)
            {
                // Let moving blocks have custom collision handling
                if (!GameBlock.PhysicsBody.IsStatic)
                {
                    GameBlock.HandleCollisionWithEnemy(this, ObjectGeom);
                }
                else
                {
                    // This is a callback for the small geometry that detects collision with the ground. Used by enemies that need to
                    // check if they are touching any other blocks. We don't want the 'attack' geometry to do this.
                    if (Geometry1 != m_AttackRangeGeometry)
                    {
                        if (Geometry1 == m_GroundFeelerGeometry)
                        {
                            m_GroundFeelerCollidingWithBlock = true;
                        }
                        else if (Geometry1 == m_GroundAreaGeometry)
                        {
                            m_CollidingWithBlock = true;
                        }
                    }

                    // For runners and walkers, kill them if they fall down onto a static block
                    if (Behaviour == Enemy.Behaviour.Run || Behaviour == Enemy.Behaviour.Walk)
                    {
                        // A squash needs the block's centre below the enemy's centre and a
                        // downward speed over 140, e.g. a Y velocity of -150.
                        if (GameBlock.PhysicsBody.Position.Y < m_PhysicsBody.Position.Y)
                        {
                            if (m_PhysicsBody.LinearVelocity.Y < -kMaxFallSpeedForDeath)
                            {
                                Kill(DeathMethod.Squash);
                            }
                        }
                    }
                }
            }

            // Returning false for the attack ellipse keeps it from pushing anything, whatever the
            // object handler answered.
            if (Geometry1 == m_AttackRangeGeometry)
            {
                Response = false;
            }

            return Response;
        }

        /// <summary>
        /// Plays the death sound chosen by DeadBy from the enemy definition and zeroes the
        /// emitter's RemainingLife. It then removes the animation handlers so that no attack, dodge
        /// or jump events reach a dead enemy.
        /// </summary>
        public void Kill(DeathMethod DeadBy)
        {
            // Kill only acts once. Later calls, such as the repeated ones from the LanvaVik timer,
            // do nothing.
            if (!m_IsDead)
            {
                m_IsDead = true;
                m_Emitter.RemainingLife = 0.0f;

                switch (DeadBy)
                {
                    case DeathMethod.Normal:
                        m_Level.PlaySound(EnemyDefinition.GetNormalDeathSound(), m_PhysicsBody.Position);
                        break;

                    case DeathMethod.Slice:
                        m_Level.PlaySound(EnemyDefinition.GetSliceDeathSound(), m_PhysicsBody.Position);
                        break;

                    case DeathMethod.Squash:
                        m_Level.PlaySound(EnemyDefinition.GetSquashDeathSound(), m_PhysicsBody.Position);
                        break;

                    case DeathMethod.Throw:
                        m_Level.PlaySound(EnemyDefinition.GetThrownDeathSound(), m_PhysicsBody.Position);
                        break;

                }

                // Now deregister the callbacks
                if (m_HasRegisteredHopCallback)
                {
                    Model.AnimPlayer.RegisteredEvents.Remove("Jump");
                }
                if (m_HasRegisteredAnimCallbacks)
                {
                    Model.AnimPlayer.RegisteredEvents.Remove("AttackFinished");
                    Model.AnimPlayer.RegisteredEvents.Remove("DestroyObject");
                    Model.AnimPlayer.RegisteredEvents.Remove("DodgeFinished");
                }

                // An attack is only counted when the death follows a LanvaVik hit.
                if (m_HitByLanvaVik)
                {
                    // Increase the number of attacks made
                    m_Level.AddAttack();
                }
            }
        }

        /// <summary>
        /// Disposes each geometry and body this enemy created or was given, geometries before their
        /// bodies, and nulls the fields. PhysicsBody must have been set, and the attack-range and
        /// body fields are used without null checks, so call this once.
        /// </summary>
        internal void CleanupPhysics()
        {
            if (m_GroundFollowingPhysicsBody != null)
            {
                Geom geom = m_GroundFollowingPhysicsBody.Tag as Geom;
                geom.Dispose();
                m_GroundFollowingPhysicsBody.Dispose();
                m_GroundFollowingPhysicsBody = null;
            }
            // A running enemy made its ground sensors on its first update.
            if (m_GroundFeelerGeometry != null)
            {
                m_GroundFeelerGeometry.Dispose();
                m_GroundFeelerGeometry = null;
                m_GroundAreaGeometry.Dispose();
                m_GroundAreaGeometry = null;
            }
            m_AttackRangeGeometry.Dispose();
            m_AttackRangeGeometry = null;

            Geom bodyGeom = m_PhysicsBody.Tag as Geom;
            bodyGeom.Dispose();
            m_PhysicsBody.Dispose();
            m_PhysicsBody = null;
        }

        /// <summary>
        /// Starts an attack unless the enemy is already attacking or dodging: it stops the body,
        /// raises friction to 1.5, switches to the Attack clip and plays the attack sound. Movement
        /// updates leave velocity alone until the clip's AttackFinished event calls
        /// AttackAnimFinished.
        /// </summary>
        internal void PlayAttack()
        {
            if (!m_Attacking && !m_Dodging)
            {
                m_Attacking = true;
                m_PhysicsBody.LinearVelocity = new Vector2();
                m_Geometry.FrictionCoefficient = kEnemyAttackFriction;

                Model.AnimPlayer.SetNextClip(Model.AnimPlayer.SkinningData.AnimationClips["Attack"]);
                m_Level.PlaySound(EnemyDefinition.GetAttackSound(), m_PhysicsBody.Position);
            }
        }


        /// <summary>
        /// Reverses PlayAttack and also closes the killing window opened by DestroyObjectCallback.
        /// </summary>
        internal void AttackAnimFinished(string Callback)
        {
            m_KillingObjects = false;
            m_Attacking = false;
            m_Geometry.FrictionCoefficient = kEnemyFriction;

            // Set back to the hopper friction so the hopping enemies can easily get off the ground
            if (Behaviour == Enemy.Behaviour.Hop)
            {
                m_Geometry.FrictionCoefficient = kHopperFriction;
            }
            Model.AnimPlayer.SetNextClip(Model.AnimPlayer.SkinningData.AnimationClips["Default"]);
        }

        /// <summary>
        /// Raised by the attack clip's DestroyObject event; IsKillingObjects stays true until
        /// AttackFinished.
        /// </summary>
        internal void DestroyObjectCallback(string Callback)
        {
            m_KillingObjects = true;
        }

        /// <summary>
        /// Starts the Dodge clip and jumps away from the object; it is ignored while attacking or
        /// dodging, and m_Dodging stays set until the DodgeFinished event.
        /// </summary>
        private void Dodge(GameLevelObject Object)
        {
            if (!m_Attacking && !m_Dodging)
            {
                m_Dodging = true;
                Model.AnimPlayer.SetNextClip(Model.AnimPlayer.SkinningData.AnimationClips["Dodge"]);

                // Different enemies dodge with more/less force
                float JumpMultiplier = 1.0f;
                switch (Behaviour)
                {
                    case Enemy.Behaviour.Walk:
                        JumpMultiplier = kWalkDodgeJumpMultiplier;
                        break;

                    case Enemy.Behaviour.Run:
                        JumpMultiplier = kRunDodgeJumpMultiplier;
                        break;

                    case Enemy.Behaviour.Fly:
                        JumpMultiplier = kFlyDodgeJumpMultiplier;
                        break;

                    case Enemy.Behaviour.Hop:
                        JumpMultiplier = kHopDodgeJumpMultiplier;
                        break;
                }

                // Work out the jump impulse
                Vector2 ActualJump = kDodgeJumpImpulse * JumpMultiplier;
                // Both branches flip X when the object is to the right, so on either side the jump
                // goes away from it: an object to the right gives (-40, 50) for a runner and (-30,
                // 37.5) for a walker.
                if (PhysicsBody.Position.X < 0.0f)
                {
                    if (Object.PhysicsBody.Position.X > PhysicsBody.Position.X)
                    {
                        ActualJump.X *= -1.0f;
                    }
                }
                else
                {
                    if (Object.PhysicsBody.Position.X > PhysicsBody.Position.X)
                    {
                        ActualJump.X *= -1.0f;
                    }
                }

                PhysicsBody.ApplyImpulse(ActualJump);
            }
        }

        /// <summary>
        /// Returns to the Default clip and lets movement, dodge checks and attacks resume.
        /// </summary>
        private void DodgeAnimFinished(string Callback)
        {
            m_Dodging = false;
            Model.AnimPlayer.SetNextClip(Model.AnimPlayer.SkinningData.AnimationClips["Default"]);
        }

        /// <summary>
        /// Starts the LanvaVik countdown that Update advances; a later call does not reset the
        /// timer and only plays the sound again.
        /// </summary>
        internal void HitByLanvaVik()
        {
            m_HitByLanvaVik = true;

            // Play the zap sound
            m_Level.PlaySound(SoundType.LanvaVikHitEnemy, m_PhysicsBody.Position);
        }
    }
}
