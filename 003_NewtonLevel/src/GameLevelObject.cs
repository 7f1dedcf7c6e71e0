/*
 * Runs one physical level object: it ties a physics body to a sprite, filters and reacts to
 * collisions, tracks a timed powerup, and marks itself destroyed after idling. Assigning
 * PhysicsBody sorts the body's geometries into blade and spear lists and hooks this object's
 * collision callbacks onto them. The level then calls Update once per frame and Draw or
 * DrawPoweredUp to render, and the physics engine calls OnBroadphaseCollision and OnCollision.
 * Destroy only sets a flag; CleanupPhysics tears down the body, after which no other method that
 * touches the body may run. PhysicsBody must be set, and its Tag must hold a List<Geom>, before
 * anything else is called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using SpriteSheetRuntime;
using Object_Definitions.Objects;
using Object_Definitions;
using SoundType = Object_Definitions.Sounds.SoundType;
using Level_Data.LevelElements;

namespace NewtonLevel
{
	public class GameLevelObject
	{
		/// <summary>
		/// Handlers return false to veto the explosion; HandleCollisionWithEnemy then returns false
		/// without calling Destroy.
		/// </summary>
		public delegate bool EnemyActivatedExplosiveObject( GameLevelObject Object, GameLevelEnemy Enemy );
		public event EnemyActivatedExplosiveObject OnActivate;

		/// <summary>
		/// Sprite scale is DrawScale / 6.4, so a DrawScale of 6.4 draws sprites at their pixel size
		/// and 12.8 doubles them.
		/// </summary>
		private const float kBaseDrawScale = 6.4f;

		/// <summary>
		/// Compared against the body's velocity projected onto the direction from its centre to a
		/// contact point.
		/// </summary>
		private const float kMinVelocityForBombDetonation = 30f;

		/// <summary>
		/// Below both this speed and kMinAngularVelocityForIdle the object counts as resting, and
		/// the idle timer in Update runs.
		/// </summary>
		private const float kMinVelocityForIdle = 30f;
		private const float kMinAngularVelocityForIdle = 1f;

		/// <summary>
		/// Powerup length in seconds; Update subtracts DeltaTime from m_PowerupTime.
		/// </summary>
		private const float kLanvaVikPowerupTime = 20f;
		private const float kPowerupGlowSpeed = 2f;
		/// <summary>
		/// Negative friction is applied to every geometry of a non-explosive object while it is
		/// powered up.
		/// </summary>
		private const float kPowerupFriction = -1.5f;

		private const float kSpearEndBodyMass = 150f;

		/// <summary>
		/// Each impact-sound range is measured in normal speed times squared relative speed. Values
		/// from min to max map linearly to a volume from 0 to 1, and anything above max is clamped
		/// to 1.
		/// </summary>
		private const float kTimeBetweenSFX = 0.25f;
		private const float kMinVelocityForBlockImpactSound = 10000f;
		private const float kMaxVelocityForBlockImpactSound = 25000f;
		private const float kMinVelocityForObjectImpactSound = 10000f;
		private const float kMaxVelocityForObjectImpactSound = 25000f;

		/// <summary>
		/// Linear drag is set to 100 while dragged and unpowered, and to 0.001 otherwise.
		/// </summary>
		private const float kDraggedDragCoefficient = 100f;
		private const float kNormalDragCoefficient = 0.001f;

		/// <summary>
		/// Seconds the object may rest, after it has moved at least once, before Update calls
		/// Destroy.
		/// </summary>
		public float MaxIdleTime { get; set; }
		private float m_IdleTimer;
		/// <summary>
		/// The idle countdown starts only after real movement, so an object placed at rest never
		/// expires by itself.
		/// </summary>
		private bool m_HasMoved;

		/// <summary>
		/// Overwritten for each geometry in the PhysicsBody setter, so it keeps the last geometry's
		/// friction; that value is restored to all geometries when the powerup ends.
		/// </summary>
		private float m_OriginalFriction;

		private Body m_PhysicsBody;
		public Body PhysicsBody
		{
			get { return m_PhysicsBody; }
			// Each geometry's GeomInfo tag is read before it is replaced with this object. After
			// that, collision code can map any geometry back to its GameLevelObject, but the
			// original tag is gone.
			set 
			{ 
				m_PhysicsBody = value;
				m_PhysicsBody.IsAutoIdle = true;
				m_PhysicsBody.MinimumVelocity = 0.25f;

				List<Geom> geometries = (List<Geom>)m_PhysicsBody.Tag;
				foreach (Geom geom in geometries)
				{
					if (geom.Tag != null)
					{
						Object_Definitions.ObjectGeomSetup.GeomInfo info = geom.Tag as Object_Definitions.ObjectGeomSetup.GeomInfo;
						if (info != null)
						{
							switch (info.Special)
							{
								case Object_Definitions.ObjectGeomSetup.GeomInfo.SpecialAttribute.Slicing:
									m_BladeGeometries.Add(geom);
									break;

								case Object_Definitions.ObjectGeomSetup.GeomInfo.SpecialAttribute.Spearing:
									m_SpearGeometries.Add(geom);
									break;
							}
						}
					}

					geom.Tag = this;
					geom.CollisionCategories = CollisionCategory.Cat1;
					// Removes Cat2 and Cat5 from the categories these geometries collide with,
					// while keeping the rest of the existing mask.
					geom.CollidesWith &= ~(CollisionCategory.Cat2 | CollisionCategory.Cat5);
					geom.OnCollision += OnCollision;
					geom.OnBroadphaseCollision += OnBroadphaseCollision;
					m_OriginalFriction = geom.FrictionCoefficient;
				}
			}
		}

		public Rectangle SpriteRect { get; set; }
		public Texture2D SpriteTexture { get; set; }
		public bool AddedToSimulation { get; set; }

		private List<GameLevelConnector> m_Connectors = new List<GameLevelConnector>();
		public List<GameLevelConnector> Connectors { get { return m_Connectors; } }

		public Object_Definitions.Objects.Object ObjectDefinition;

		private Level m_Level;
		private bool m_IsDestroyed;
		/// <summary>
		/// Set by DestroyNextFrame; the next Update turns it into a Destroy call.
		/// </summary>
		private bool m_DestroyNextFrame;
		public bool IsDestroyed
		{
			get { return m_IsDestroyed; }
			set { m_IsDestroyed = value; }
		}

		private List<Geom> m_BladeGeometries = new List<Geom>();
		public List<Geom> BladeGeometries { get { return m_BladeGeometries; } }

		private List<Geom> m_SpearGeometries = new List<Geom>();
		public List<Geom> SpearGeometries { get { return m_SpearGeometries; } }

		/// <summary>
		/// The zone currently holding this object; OnCollision and CleanupPhysics take the object
		/// out of it.
		/// </summary>
		private SuspendZone m_SuspendedZone;
		public SuspendZone SuspendZone
		{
			get { return m_SuspendedZone; }
			set { m_SuspendedZone = value; }
		}

		/// <summary>
		/// A zone this object owns. Broadphase filtering ignores objects inside it, and
		/// CleanupPhysics cleans it up and removes it from the level.
		/// </summary>
		private SuspendZone m_OwnedSuspendZone;
		public SuspendZone OwnedSuspendZone
		{
			get { return m_OwnedSuspendZone; }
			set { m_OwnedSuspendZone = value; }
		}

		public Vector2 OwnedSuspendZoneOffset { get; set; }

		private bool m_IsExplosive;
		public bool IsExplosive
		{
			get { return m_IsExplosive; }
			set { m_IsExplosive = value; }
		}

		private Object_Definitions.Objects.Object.DestroyedType m_DestroyedType;
		public Object_Definitions.Objects.Object.DestroyedType DestroyedType
		{
			get { return m_DestroyedType; }
			set { m_DestroyedType = value; }
		}

		/// <summary>
		/// Recomputed on every connector add or remove; while true, the idle timeout is disabled.
		/// </summary>
		private bool m_IsConnectedToBlock;

		public string PushCursorName { get; set; }
		public string PushCursorNameLeft { get; set; }

		/// <summary>
		/// Seconds of powerup left. It is 0 when the object is not powered up, because Update
		/// clamps it there.
		/// </summary>
		private float m_PowerupTime;
		public bool IsPoweredUp
		{
			get { return m_PowerupTime > 0; }
		}

		/// <summary>
		/// Created on the first HitByLanvaVik call and reused afterwards. The two sizes are
		/// half-extents of the geometries' combined local bounds.
		/// </summary>
		private ParticleEmitter m_PowerUpEmitter;
		private float m_PowerUpEmitterXSize;
		private float m_PowerUpEmitterYSize;

		/// <summary>
		/// Sound cooldown in seconds, where 0 means an impact sound may play. It is public so a
		/// collision can also set the other object's timer.
		/// </summary>
		public float SoundEffectTimer;
		private bool m_IsBeingDragged;

		public GameLevelObject( Level Level )
		{
			m_Level = Level;
		}


		/// <summary>
		/// Physics Y points up and screen Y points down, so the position's Y and the rotation are
		/// negated. The origin is the sprite's centre, so the body position maps to the sprite's
		/// middle.
		/// </summary>
		public void Draw( SpriteBatch SpriteBatch, float DrawScale )
		{
			Vector2 position = PhysicsBody.Position * DrawScale;
			position.Y = position.Y * -1;
			SpriteBatch.Draw( SpriteTexture, position, SpriteRect, Color.White, -PhysicsBody.Rotation,
				new Vector2( 0.5f * SpriteRect.Width, 0.5f * SpriteRect.Height ), DrawScale / kBaseDrawScale, SpriteEffects.None, 0 );
		}

		/// <summary>
		/// Alpha is 1 + 0.5·sin(2t), so it swings between 0.5 and 1.5. It fades in over the first 2
		/// seconds and out over the last 2. For example, 19 seconds left gives a weight of (19 −
		/// 18) / 2 = 0.5 toward 0.
		/// </summary>
		public void DrawPoweredUp( SpriteBatch SpriteBatch, float DrawScale )
		{
			Vector2 position = PhysicsBody.Position * DrawScale;
			position.Y = position.Y * -1;

			float alphaPercentage = 1;
			alphaPercentage += (float)Math.Sin(m_PowerupTime * kPowerupGlowSpeed) * 0.5f;

			float fadeTime = 2f;
			if (m_PowerupTime < fadeTime)
			{
				alphaPercentage = MathHelper.Lerp(0, alphaPercentage, m_PowerupTime / fadeTime);
			}

			if (m_PowerupTime > kLanvaVikPowerupTime - fadeTime)
			{
				alphaPercentage = MathHelper.Lerp(alphaPercentage, 0, (m_PowerupTime - (kLanvaVikPowerupTime - fadeTime)) / fadeTime);
			}

			SpriteBatch.Draw( SpriteTexture, position, SpriteRect, new Color(alphaPercentage, alphaPercentage, alphaPercentage, alphaPercentage), -PhysicsBody.Rotation,
				new Vector2( 0.5f * SpriteRect.Width, 0.5f * SpriteRect.Height ), DrawScale / kBaseDrawScale, SpriteEffects.None, 0 );
		}

		/// <summary>
		/// Returning false skips the pair. Objects sharing a suspend zone do not collide, and
		/// neither do an object and the zone owner it is suspended in. Only Geometry2's tag is
		/// checked against this object.
		/// </summary>
		private bool OnBroadphaseCollision( Geom Geometry1, Geom Geometry2 )
		{
			if (this.SuspendZone != null)
			{
				GameLevelObject otherObject = Geometry2.Tag as GameLevelObject;
				if (otherObject != null)
				{
					if (otherObject.OwnedSuspendZone == this.SuspendZone)
					{
						return false;
					}
					if (otherObject.SuspendZone == this.SuspendZone)
					{
						return false;
					}
				}
			}
			if (m_OwnedSuspendZone != null)
			{
				GameLevelObject otherObject = Geometry2.Tag as GameLevelObject;
				if (otherObject != null)
				{
					if (m_OwnedSuspendZone == otherObject.SuspendZone)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Contacts with untagged geometry collide without side effects. Any tagged contact first
		/// wakes the object and takes it out of its suspend zone. For an explosive object, moving
		/// toward a contact point faster than 30 destroys it, and no sound or block logic follows.
		/// </summary>
		private bool OnCollision( Geom Geometry1, Geom Geometry2, ContactList ContactList )
		{
			if (Geometry2.Tag == null)
			{
				return true;
			}

			RemoveFromSuspendedZone( null );
			if (m_IsExplosive)
			{
				for (int i=0; i<ContactList.Count; ++i)
				{
					Vector2 contactDirection = ContactList[i].Position - PhysicsBody.Position;
					// Skips contacts within 0.01 of the body centre, because normalizing a
					// near-zero vector is undefined.
					if (contactDirection.LengthSquared() > 0.0001f)
					{
						contactDirection.Normalize();
						float speedInDirection = Vector2.Dot(contactDirection, PhysicsBody.LinearVelocity);
						if (speedInDirection > kMinVelocityForBombDetonation)
						{
							Destroy();
							return true;
						}
					}
				}
			}

			GameLevelObject otherObject = Geometry2.Tag as GameLevelObject;
			if (otherObject != null)
			{
				// Either object being off cooldown allows a sound. Both timers are then set, so
				// the pair does not repeat the sound for 0.25 seconds.
				if (this.SoundEffectTimer == 0 || otherObject.SoundEffectTimer == 0)
				{
					for (int i=0, iEnd=ContactList.Count; i<iEnd; ++i)
					{
						Vector2 position = ContactList[i].Position;
						Vector2 normal = ContactList[i].Normal;
						Vector2 otherObjectVelocity;
						otherObject.PhysicsBody.GetVelocityAtWorldPoint( ref position, out otherObjectVelocity );
						Vector2 thisObjectVelocity;
						m_PhysicsBody.GetVelocityAtWorldPoint( ref position, out thisObjectVelocity );
						Vector2 relativeVelocity = otherObjectVelocity - thisObjectVelocity;
						float velocityInDirection;
						Vector2.Dot( ref relativeVelocity, ref normal, out velocityInDirection );

						// Weights the normal component by the squared relative speed. For example,
						// a normal component of 20 at a speed of 25 gives 12500, and a volume of
						// (12500 − 10000) / 15000 ≈ 0.17.
						velocityInDirection *= relativeVelocity.LengthSquared();

						if (velocityInDirection >= kMinVelocityForObjectImpactSound)
						{
							float volume = (velocityInDirection - kMinVelocityForObjectImpactSound) / (kMaxVelocityForObjectImpactSound - kMinVelocityForObjectImpactSound);
							if (volume > 1)
							{
								volume = 1;
							}
							m_Level.PlaySound( ObjectDefinition.GetImpactSound(), position, volume );
							this.SoundEffectTimer = kTimeBetweenSFX;
							otherObject.SoundEffectTimer = kTimeBetweenSFX;
						}
					}
				}
			}
			else
			{
				GameLevelBlock block = Geometry2.Tag as GameLevelBlock;
				if (block != null)
				{
					// Any tagged contact with a destructable block dislodges it, whatever the
					// speed.
					if (block.IsDestructable)
					{
						block.Dislodge();
					}

					if (block.IsExplosive)
					{
						for (int i=0; i<ContactList.Count; ++i)
						{
							Vector2 contactDirection = ContactList[i].Position - PhysicsBody.Position;
							if (contactDirection.LengthSquared() > 0.0001f)
							{
								contactDirection.Normalize();
								float speedInDirection = Vector2.Dot(contactDirection, PhysicsBody.LinearVelocity);
								// An explosive block needs this object to move toward the contact
								// at more than 100, well above the bomb's own threshold of 30.
								if (speedInDirection > 100f)
								{
									block.Destroy();
									return true;
								}
							}
						}
					}

					// Only this object's cooldown gates block impact sounds, because blocks have
					// no timer here.
					if (this.SoundEffectTimer == 0)
					{
						for (int i=0, iEnd=ContactList.Count; i<iEnd; ++i)
						{
							Vector2 position = ContactList[i].Position;
							Vector2 normal = ContactList[i].Normal;
							Vector2 blockVelocity;
							block.PhysicsBody.GetVelocityAtWorldPoint( ref position, out blockVelocity );
							Vector2 thisObjectVelocity;
							m_PhysicsBody.GetVelocityAtWorldPoint( ref position, out thisObjectVelocity );
							Vector2 relativeVelocity = blockVelocity - thisObjectVelocity;
							float velocityInDirection;
							Vector2.Dot( ref relativeVelocity, ref normal, out velocityInDirection );

							velocityInDirection *= relativeVelocity.LengthSquared();

							if (velocityInDirection >= kMinVelocityForBlockImpactSound)
							{
								float volume = (velocityInDirection - kMinVelocityForBlockImpactSound) / (kMaxVelocityForBlockImpactSound - kMinVelocityForBlockImpactSound);
								if (volume > 1)
								{
									volume = 1;
								}
								m_Level.PlaySound( ObjectDefinition.GetImpactBlockSound(), position, volume );
								this.SoundEffectTimer = kTimeBetweenSFX;
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Only flags the object; the physics body stays in place until CleanupPhysics runs.
		/// </summary>
		internal void Destroy()
		{
			m_IsDestroyed = true;
		}

		/// <summary>
		/// Leaves the suspend zone first, because RemoveFromSuspendedZone still needs the body.
		/// Then the owned zone and connector joints are released, and the geometries and body are
		/// disposed. m_PhysicsBody is null afterwards. Setting the emitter's remaining life to 0
		/// stops the powerup particles from following a body that no longer exists.
		/// </summary>
		internal void CleanupPhysics()
		{
			RemoveFromSuspendedZone( null );

			if (m_OwnedSuspendZone != null)
			{
				m_OwnedSuspendZone.Cleanup();
				m_Level.RemoveSuspendedZone( m_OwnedSuspendZone );
				m_OwnedSuspendZone = null;
			}

			foreach (GameLevelConnector connector in m_Connectors)
			{
				connector.RemoveJoint( this );
			}

			List<Geom> geometries = (List<Geom>)m_PhysicsBody.Tag;
			foreach (Geom geom in geometries)
			{
				geom.Dispose();
			}
			m_PhysicsBody.Dispose();
			m_PhysicsBody = null;

			if (m_PowerUpEmitter != null)
			{
				m_PowerUpEmitter.RemainingLife = 0;
			}
		}

		/// <summary>
		/// Returns false when the bomb fires or its handler vetoes it, when the enemy dies at zero
		/// distance, or when a blade or spear geometry made the kill. It returns true otherwise.
		/// </summary>
		internal bool HandleCollisionWithEnemy( GameLevelEnemy Enemy, Geom CollidingGeometry )
		{
			if (m_IsExplosive)
			{
				if (OnActivate != null)
				{
					if (OnActivate( this, Enemy ) == false)
					{
						return false;
					}
				}

				Destroy();
				return false;
			}

			// An unpowered or dragged object snaps all its connectors on enemy contact. The loop
			// runs over a copy, so Snap can change m_Connectors without breaking the enumeration.
			if (m_PowerupTime == 0 || m_IsBeingDragged)
			{
				List<GameLevelConnector> connectorsCopy = new List<GameLevelConnector>(m_Connectors);
				foreach (GameLevelConnector connector in connectorsCopy)
				{
					connector.Snap();
				}
			}

			Vector2 enemyDirection = Enemy.PhysicsBody.Position - PhysicsBody.Position;
			if (enemyDirection.LengthSquared() < 0.0001f)
			{
				Enemy.Kill( GameLevelEnemy.DeathMethod.Normal );
				return false;
			}

			enemyDirection.Normalize();
			// The kill threshold depends on the geometry: a blade or spear geometry uses the sharp
			// value, and any other part of a spear object uses the handle value. The freshness
			// zone then scales it, and a powerup halves it.
			float minVelocity = GameLevelEnemy.kMinVelocityForKilling;
			if (m_BladeGeometries.Contains( CollidingGeometry ) || m_SpearGeometries.Contains(CollidingGeometry))
			{
				minVelocity = GameLevelEnemy.kMinVelocityForKillingWithSharpObject;
			}
			else if (m_SpearGeometries.Count > 0)
			{
				minVelocity = GameLevelEnemy.kMinVelocityForKillingWithSpearHandle;
			}

			if (Enemy.IsInFreshnessZone)
			{
				minVelocity *= GameLevelEnemy.kFreshnessZoneHealthReduction;
			}

			if (m_PowerupTime > 0)
			{
				minVelocity *= 0.5f;
			}

			float speedInEnemyDirection = Vector2.Dot( enemyDirection, PhysicsBody.LinearVelocity );
			if (speedInEnemyDirection > minVelocity)
			{
				GameLevelEnemy.DeathMethod deathMethod = GameLevelEnemy.DeathMethod.Normal;
				// With physics Y up, the enemy lies below and the object is falling, so the kill
				// is a squash.
				if (enemyDirection.Y < 0 && PhysicsBody.LinearVelocity.Y < 0)
				{
					deathMethod = GameLevelEnemy.DeathMethod.Squash;
				}
				Enemy.Kill( deathMethod );
	
				// Truncates before multiplying by 1000, so scores are whole thousands. For
				// example, speed 50 and mass 20 give 50 / 10 × 20 / 10 = 10, which is 10000, or
				// 20000 when powered up.
				int score = (int)(PhysicsBody.LinearVelocity.Length() / 10f * PhysicsBody.Mass / 10f) * 1000;
				if (m_PowerupTime > 0)
				{
					score *= 2;
				}

				m_Level.AddScore( score );

				if (speedInEnemyDirection >= GameLevelEnemy.kMinVelocityForOooh)
				{
					m_Level.PlaySound( SoundType.StrongKill );
				}

				if (m_BladeGeometries.Contains( CollidingGeometry ))
				{
					return false;
				}
				if (m_SpearGeometries.Contains( CollidingGeometry ))
				{
					return false;
				}
			}
			else 
			{
				// A hit that is too slow matters only when the object is left of the enemy. The
				// enemy starts attacking, or, if it is already attacking and killing objects, this
				// object is destroyed.
				if (PhysicsBody.Position.X < Enemy.PhysicsBody.Position.X)
				{
					if (Enemy.IsAttacking == false)
					{
						Enemy.PlayAttack();
					}
					else
					{
						if (Enemy.IsKillingObjects)
						{
							Destroy();
						}
					}
				}
			}

			return true;

		}

		/// <summary>
		/// A blade contact slices even if the geometry is also a spear. A spear contact skewers
		/// only a ragdoll not already on a spear, and every other contact is Normal.
		/// </summary>
		internal RagDoll.RagdollObjectCollisionResult HandleCollisionWithRagdoll( RagDoll RagDoll, Geom CollidingGeometry )
		{
			if (m_BladeGeometries.Count == 0 && m_SpearGeometries.Count == 0)
			{
				return RagDoll.RagdollObjectCollisionResult.Normal;
			}

			if (m_BladeGeometries.Contains( CollidingGeometry ))
			{
				return RagDoll.RagdollObjectCollisionResult.Slice;
			}

			if (m_SpearGeometries.Contains( CollidingGeometry ) && !RagDoll.IsAttachedToSpear)
			{
				return RagDoll.RagdollObjectCollisionResult.Skewer;
			}

			return RagDoll.RagdollObjectCollisionResult.Normal;
		}

		/// <summary>
		/// Always restores gravity, re-enables the body and resets its idle time. Only a null Zone
		/// also detaches the object from m_SuspendedZone; a non-null Zone leaves the membership
		/// unchanged.
		/// </summary>
		internal void RemoveFromSuspendedZone( SuspendZone Zone )
		{
			if (m_PhysicsBody.IgnoreGravity)
			{
				m_PhysicsBody.IgnoreGravity= false;
			}
			m_PhysicsBody.IdleTime = 0;
			m_PhysicsBody.Enabled = true;

			if (Zone == null && m_SuspendedZone != null)
			{
				m_SuspendedZone.RemoveObject( this );
				m_SuspendedZone = null;
			}
		}

		internal void Update( float DeltaTime )
		{
			// High drag makes a dragged object follow the pointer sluggishly; a powerup keeps the
			// normal drag even while dragging.
			if (m_IsBeingDragged && m_PowerupTime == 0)
			{
				m_PhysicsBody.LinearDragCoefficient = kDraggedDragCoefficient;
			}
			else
			{
				m_PhysicsBody.LinearDragCoefficient = kNormalDragCoefficient;
			}

			if (this.SoundEffectTimer > 0)
			{
				this.SoundEffectTimer -= DeltaTime;
				if (this.SoundEffectTimer < 0)
				{
					this.SoundEffectTimer = 0;
				}
			}

			// Turns a deferred destroy into Destroy one frame later, and only once.
			if (m_DestroyNextFrame && m_IsDestroyed == false)
			{
				Destroy();
			}

			List<Geom> geometries = m_PhysicsBody.Tag as List<Geom>;
			// Connected objects run 2 collision iterations; all others use the simulator-wide
			// setting.
			if (Connectors.Count > 0)
			{
				foreach (Geom geom in geometries)
				{
					geom.Iterations = 2;
				}
			}
			else
			{
				foreach (Geom geom in geometries)
				{
					geom.Iterations = PhysicsSimulator.Iterations;
				}
			}


			// While powered, the emitter follows the body and its rotated half-extents. At expiry,
			// friction is restored, Cat5 is cleared from the collision mask, and emission stops,
			// but the emitter is kept for the next hit.
			if (m_PowerupTime > 0)
			{
				m_PowerupTime -= DeltaTime;
				m_PowerUpEmitter.Position = m_PhysicsBody.Position;
				m_PowerUpEmitter.MaxXOffset = m_PhysicsBody.XVectorInWorldCoordinates * m_PowerUpEmitterXSize;
				m_PowerUpEmitter.MaxYOffset = m_PhysicsBody.YVectorInWorldCoordinates * m_PowerUpEmitterYSize;

				if (m_PowerupTime <= 0)
				{
					m_PowerupTime = 0;
					foreach (Geom geom in geometries)
					{
						geom.FrictionCoefficient = m_OriginalFriction;
						geom.CollidesWith &= ~CollisionCategory.Cat5;
					}

					m_PowerUpEmitter.Emitting = false;
				}
			}

			// Explosive objects and objects tied to a static object never time out. Connecting to
			// one also clears any progress toward the timeout.
			if (m_IsExplosive == false)
			{
				if (m_IsConnectedToBlock == false)
				{
					if (m_PhysicsBody.LinearVelocity.Length() > kMinVelocityForIdle 
						|| Math.Abs(m_PhysicsBody.AngularVelocity) > kMinAngularVelocityForIdle)
					{
						m_IdleTimer = 0;
						m_HasMoved = true;
					}
					else if (m_HasMoved)
					{
						m_IdleTimer += DeltaTime;
						if (m_IdleTimer >= MaxIdleTime)
						{
							Destroy();
						}
					}
				}
				else
				{
					m_HasMoved = false;
					m_IdleTimer = 0;
				}
			}
		}

		internal void AddConnector( GameLevelConnector Connector )
		{
			m_Connectors.Add( Connector );
			CheckConnectionToBlock();
		}

		/// <summary>
		/// The object is tied to a block if any connector reaches a static object, as reported by
		/// the level.
		/// </summary>
		private void CheckConnectionToBlock()
		{
			m_IsConnectedToBlock = false;
			foreach (GameLevelConnector connector in m_Connectors)
			{
				if (m_Level.IsConnectedToStaticObject( connector ) == true)
				{
					m_IsConnectedToBlock = true;
					break;
				}
			}
		}

		internal bool HasConnector()
		{
			return m_Connectors.Count > 0;
		}

		internal void RemoveConnector( GameLevelConnector Connector )
		{
			m_Connectors.Remove( Connector );
			CheckConnectionToBlock();
		}

		/// <summary>
		/// Resets the powerup to the full 20 seconds even if one is already running. It sets
		/// negative friction on non-explosive objects and merges the local bounds of all geometries
		/// into emitter half-extents. For example, bounds spanning x from −1 to 3 give an X size of
		/// 2.
		/// </summary>
		internal void HitByLanvaVik()
		{
			m_PowerupTime = kLanvaVikPowerupTime;
			List<Geom> geometries = m_PhysicsBody.Tag as List<Geom>;
			bool hasBounds = false;
			Vector2 min = new Vector2();
			Vector2 max = new Vector2();
			float xSize = 0;
			float ySize = 0;
			foreach (Geom geom in geometries)
			{
				if (m_IsExplosive == false)
				{
					geom.FrictionCoefficient = kPowerupFriction;
				}

				AABB aabb = new AABB();
				aabb.Update(geom.LocalVertices);
				if (hasBounds == false)
				{
					min = aabb.Min;
					max = aabb.Max;
					hasBounds = true;
				}
				else
				{
					min.X = Math.Min(aabb.Min.X, min.X);
					min.Y = Math.Min(aabb.Min.Y, min.Y);
					max.X = Math.Max(aabb.Max.X, max.X);
					max.Y = Math.Max(aabb.Max.Y, max.Y);
				}
			}
			m_PowerUpEmitterXSize = 0.5f * (max.X - min.X);
			m_PowerUpEmitterYSize = 0.5f * (max.Y - min.Y);

			if (m_PowerUpEmitter == null)
			{
				m_PowerUpEmitter = m_Level.CreateEmitter();
				m_PowerUpEmitter.Colour1[0] = new Vector4( 1, 1, 1, 1 );
				m_PowerUpEmitter.Colour1[1] = new Vector4( 1, 1, 1, 1 );
				m_PowerUpEmitter.Colour1[2] = new Vector4( 1, 1, 1, 1 );
				m_PowerUpEmitter.Colour2[0] = new Vector4( 1, 1, 1, 0.5f );
				m_PowerUpEmitter.Colour2[1] = new Vector4( 1, 1, 1, 0.3f );
				m_PowerUpEmitter.Colour2[2] = new Vector4( 1, 1, 1, 0.4f );
				m_PowerUpEmitter.Colour3[0] = new Vector4( 1, 1, 1, 0 );
				m_PowerUpEmitter.Colour3[1] = new Vector4( 1, 1, 1, 0 );
				m_PowerUpEmitter.Colour3[2] = new Vector4( 1, 1, 1, 0 );
				m_PowerUpEmitter.MaxParticleScale = 0.003f;
				m_PowerUpEmitter.MinParticleScale = 0.002f;
				m_PowerUpEmitter.Acceleration = new Vector2( 0, -4.5f ) * 10f; 
				m_PowerUpEmitter.RemainingLife = -1;
				m_PowerUpEmitter.MaxXOffset = m_PhysicsBody.XVectorInWorldCoordinates * m_PowerUpEmitterXSize;
				m_PowerUpEmitter.MaxYOffset = m_PhysicsBody.YVectorInWorldCoordinates * m_PowerUpEmitterYSize;
				m_PowerUpEmitter.MaxParticleAge = 0.75f;
				m_PowerUpEmitter.MaxParticleSpeed = 0;
				m_PowerUpEmitter.MinParticleSpeed = 0;
				m_PowerUpEmitter.Position = m_PhysicsBody.Position;
				m_PowerUpEmitter.NumParticlesToEmit = 2;
				m_PowerUpEmitter.TimeBetweenEmissions = 0.01f;
				m_PowerUpEmitter.SpriteRect = m_Level.Sprites.SourceRectangle( "Particle_8point_W" );
			}
			// Emission restarts on every hit, whether the emitter was just created or reused.
			m_PowerUpEmitter.Emitting = true;

			m_Level.PlaySound( SoundType.LanvaVikPowerUp, m_PhysicsBody.Position );
		}
		
		/// <summary>
		/// Defers destruction to the next Update call rather than flagging the object immediately.
		/// </summary>
		internal void DestroyNextFrame()
		{
			m_DestroyNextFrame = true;
		}

		/// <summary>
		/// Read by Update to choose the drag, and by HandleCollisionWithEnemy to force connectors
		/// to snap.
		/// </summary>
		public void SetDragged( bool IsDragged )
		{
			m_IsBeingDragged = IsDragged;
		}
	}
}
