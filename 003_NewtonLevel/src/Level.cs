using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using SpriteSheetRuntime;
using NewtonLevelData;
using Object_Definitions.Connectors;
using Object_Definitions.Enemies;
using Object_Definitions.Level_Blocks;
using Object_Definitions.Portals;
using Game;
using Object = Object_Definitions.Objects.Object;
using SoundType = Object_Definitions.Sounds.SoundType;

namespace NewtonLevel
{
	/// <summary>
	/// One level in play: the physics world with its blocks, objects, connectors, portals and
	/// enemies, the freshness zones, the LanvaVik and the kinetic blaster, the effects, and the
	/// counters that decide when the level is won or lost.
	/// </summary>
	public class Level
	{
		#region Types
		/// <summary>
		/// The first four follow the locations' order in level select, so a location index casts
		/// to its type.
		/// </summary>
		public enum LevelType
		{
			Denali,
			Matterhorn,
			FIGI,
			Cyprus,
			TUTORIAL,
		}

		/// <summary>
		/// One object slot of the inventory. A finite item is used up by placing it once.
		/// </summary>
		public class InventoryItem
		{
			public int TypeID { get; set; }
			public bool IsInfinite { get; set; }
		}

		public delegate void SoundCallback( SoundType SFX, bool UsePosition, Vector2 Position, float Volume, int ChannelID );
		/// <summary>
		/// Called from Draw with the level's sprite batch ended; the handler begins its own.
		/// </summary>
		public delegate void ScientistDraw( SpriteBatch SpriteBatch, Matrix View, Matrix Projection, float DrawScale );
		/// <summary>
		/// Called from Draw inside a sprite batch already begun in world pixels.
		/// </summary>
		public delegate void TutorialHighlightDraw( SpriteBatch SpriteBatch, Matrix View, float DrawScale );
		public delegate void EnemySpawnedCallback( GameLevelEnemy Enemy );
		/// <summary>
		/// Reports how much of Load is done, from 0 to 1.
		/// </summary>
		public delegate void LoadProgressCallback( float Amount );
		#endregion

		#region Constants
		public const int kMaxObjectsAvailable = 3;
		public const int kMaxConnectorsAvailable = 2;

		/// <summary>
		/// The scientist, who fires the blaster. Dr Denali throws the LanvaVik.
		/// </summary>
		public readonly Vector2 kKineticBlasterFirePosition = new Vector2( 2.75f, 1.0f ) * 10f;
		private readonly Vector2 kThrowPosition = new Vector2( -0.65f, 1.0f ) * 10f;
		private readonly Vector2 kGravity = new Vector2( 0.0f, -9.81f ) * 10f;

		private const string kLanvaVikBottleSpriteName = "LanvaVik_Bottle";

		private const float kPhysicsTimeStep = 1f / 60f;
		/// <summary>
		/// An enemy this close to the origin has reached the scientists, and the level is lost.
		/// </summary>
		private const float kLabRadius = 30f;
		private const float kViewBorder = 50f;
		/// <summary>
		/// Anything this far outside the view bounds has left the play area.
		/// </summary>
		private const float kPlayAreaBorder = 200f;
		private const float kTimeBeforeEnd = 2f;

		private const float kComboTime = 2f;
		private const int kComboScorePerKill = 5000;

		private const float kMinTimeBetweenSpawns = 0.5f;

		private const int kMaxLanvaVikBottles = 5;
		private const float kBottleThrowSpeed = 150f;
		private const float kMinBottleFlightTime = 0.25f;
		private const float kSecondaryFreshnessRadiusScale = 0.5f;
		private const float kSecondaryFreshnessLife = 20f;
		private const float kFreshnessPowerupPercentage = 25f;

		private const float kKineticBlasterRechargeTime = 1f;
		private const float kKineticBlasterSpeedChange = 60f;
		private const float kUpgradedKineticBlasterSpeedChange = 100f;
		private const float kUpgradedKineticBlasterTime = 15f;

		private const float kConnectorPickDistance = 2.5f;
		private const float kConnectorMaxDragScale = 5f;

		private const float kBlockExplosionRadius = 30f;
		private const float kBlockExplosionMinPower = 0.25f;
		private const float kBlockExplosionForce = 1000f;

		private const float kBaseDrawScale = 6.4f;
		/// <summary>
		/// Particle scales are tiny (0.001 to 0.005); this turns them into sprite scales at the
		/// base draw scale.
		/// </summary>
		private const float kParticleSpriteScale = 500f;
		#endregion

		#region Events
		public event SoundCallback OnSoundPlayed;
		public event TutorialHighlightDraw DrawTutorialHighlights;
		public event EnemySpawnedCallback OnEnemySpawned;
		public ScientistDraw DrawScientists { get; set; }
		#endregion

		#region World
		public PhysicsSimulator PhysicsSimulator { get; private set; }
		public SpriteSheet Sprites { get; private set; }

		public Dictionary<int, Object> ObjectTypes { get; private set; }
		public Dictionary<int, Connector> ConnectorTypes { get; private set; }
		public Dictionary<int, Enemy> EnemyTypes { get; private set; }
		private Dictionary<int, Portal> m_PortalTypes;
		private Dictionary<int, LevelBlock> m_BlockTypes;

		/// <summary>
		/// Portal type, then enemy type, to the number of enemies still to come; -1 is endless.
		/// </summary>
		public Dictionary<int, Dictionary<int, int>> PortalEnemyTypes { get; private set; }
		public Dictionary<string, Model> Models { get; private set; }
		private Dictionary<string, RagdollDefinition> m_RagdollDefinitions = new Dictionary<string, RagdollDefinition>();

		private List<GameLevelBlock> m_Blocks = new List<GameLevelBlock>();
		public List<GameLevelBlock> Blocks { get { return m_Blocks; } }

		/// <summary>
		/// In level data order, then in order of placing; the tutorials index it.
		/// </summary>
		private List<GameLevelObject> m_Objects = new List<GameLevelObject>();
		public List<GameLevelObject> Objects { get { return m_Objects; } }

		private List<GameLevelConnector> m_Connectors = new List<GameLevelConnector>();
		public List<GameLevelConnector> Connectors { get { return m_Connectors; } }

		private List<GameLevelPortal> m_Portals = new List<GameLevelPortal>();
		public List<GameLevelPortal> Portals { get { return m_Portals; } }
		private Dictionary<GameLevelPortal, float> m_SpawnTimers = new Dictionary<GameLevelPortal, float>();

		private List<GameLevelEnemy> m_Enemies = new List<GameLevelEnemy>();
		public List<GameLevelEnemy> Enemies { get { return m_Enemies; } }

		private List<RagDoll> m_Ragdolls = new List<RagDoll>();
		private List<SuspendZone> m_SuspendZones = new List<SuspendZone>();
		private List<LanvaVikBottle> m_Bottles = new List<LanvaVikBottle>();

		private List<PoweringUpLanvaVik> m_LanvaVikPowerups = new List<PoweringUpLanvaVik>();
		public List<PoweringUpLanvaVik> LanvaVikPowerups { get { return m_LanvaVikPowerups; } }

		/// <summary>
		/// The permanent zone comes first; each circle's centre is kept alongside it.
		/// </summary>
		private List<FreshnessCircle> m_FreshnessCircles = new List<FreshnessCircle>();
		private List<Vector2> m_FreshnessCirclePositions = new List<Vector2>();
		private float m_SecondaryFreshnessRadius;

		private ContentManager m_Content;
		private LevelData m_LevelData;
		private AABB m_PlayArea;
		private Random m_Random = new Random();
		#endregion

		#region Effects
		private struct LiveParticle
		{
			public Vector2 Position;
			public Vector2 Velocity;
			public Vector2 Acceleration;
			public Rectangle SpriteRect;
			public float Age;
			public float MaxAge;
			public float Scale;
			public float Rotation;
			public Vector4 Colour1;
			public Vector4 Colour2;
			public Vector4 Colour3;
		}

		private List<ParticleEmitter> m_Emitters = new List<ParticleEmitter>();
		private List<LiveParticle> m_Particles = new List<LiveParticle>();
		private List<DestroyedObject> m_DestroyedObjects = new List<DestroyedObject>();
		private List<DistortionEffect> m_DistortionEffects = new List<DistortionEffect>();

		/// <summary>
		/// Explosions asked for since the last update. They can be asked for from collision
		/// callbacks and from object cleanup, so they go off at the start of the next update.
		/// </summary>
		private List<Explosion> m_PendingExplosions = new List<Explosion>();
		private List<Vector2> m_PendingExplosionPositions = new List<Vector2>();

		private bool m_ExplosionHappenedThisFrame;
		public bool ExplosionHappenedThisFrame { get { return m_ExplosionHappenedThisFrame; } }
		private List<Vector2> m_ExplosionPositionsThisFrame = new List<Vector2>();
		public List<Vector2> ExplosionPositionsThisFrame { get { return m_ExplosionPositionsThisFrame; } }

		private BasicEffect m_BlockEffect;
		private VertexDeclaration m_BlockDeclaration;
		private VertexDeclaration m_BlockOutlineDeclaration;
		private Matrix m_DistortionTransform;

		private Effect m_ModelEffect;
		private EffectParameter m_ModelView;
		private EffectParameter m_ModelProjection;
		private EffectParameter m_ModelBones;
		private EffectParameter m_ModelGlow;
		#endregion

		#region State
		public LevelType CurrentLevelType { get; private set; }
		public int LevelIndex { get; private set; }

		public int Win_KillXEnemies { get; private set; }
		public int Win_WithXAttacks { get; private set; }
		public int Win_SurviveXSeconds { get; private set; }
		public int Win_DestroyXPortals { get; private set; }
		public int Win_BreakXBones { get; private set; }
		/// <summary>
		/// The finite enemies of the level's portals; killing them all is the goal of a level
		/// that sets no other.
		/// </summary>
		public int NumEnemiesInLevel { get; private set; }
		public List<LevelData.SpeechLine> SpeechLines { get; private set; }

		public Vector2 MinViewBounds { get; private set; }
		public Vector2 MaxViewBounds { get; private set; }

		private int m_NumKills;
		private int m_NumBonesBroken;
		private int m_NumPortalsDestroyed;
		private float m_SecondsSurvived;
		private int m_NumAttacks;
		public int NumAttacks { get { return m_NumAttacks; } }

		private int m_Score;
		private int m_BonusScore;
		private int m_ComboKills;
		private float m_ComboTimer;

		private bool m_EnemyReachedLab;
		private bool m_LevelCompleted;
		public bool LevelCompleted { get { return m_LevelCompleted; } }
		private bool m_LevelFailed;
		public bool LevelFailed { get { return m_LevelFailed; } }
		private float m_EndTimer;
		private bool m_HasEnded;
		/// <summary>
		/// Set a short while after the level is completed or failed, once the end can be shown.
		/// </summary>
		public bool HasEnded { get { return m_HasEnded; } }

		private List<InventoryItem> m_AvailableObjects = new List<InventoryItem>();
		/// <summary>
		/// Always at least kMaxObjectsAvailable long; null is an empty slot.
		/// </summary>
		public List<InventoryItem> AvailableObjects { get { return m_AvailableObjects; } }
		private List<int> m_AvailableConnectors;
		/// <summary>
		/// Connector type IDs per slot; -1 is an empty slot.
		/// </summary>
		public List<int> AvailableConnectors { get { return m_AvailableConnectors; } }

		private int m_NumLanvaVikBottles;
		public int NumLanvaVikBottles { get { return m_NumLanvaVikBottles; } }
		private float m_BottleFill;
		public string LanvaVikBottleSpriteName { get { return kLanvaVikBottleSpriteName; } }

		private float m_KineticBlasterCharge = 1f;
		private float m_UpgradedKineticBlasterTime;
		private DistortionEffect m_UpgradedKineticBlasterEffect;
		#endregion

		public Level()
		{
		}

		#region Loading
		/// <summary>
		/// Builds the level from the LevelData asset Levels\LevelName, with the models and ragdoll
		/// definitions of the enemies its portals send.
		/// </summary>
		public void Load( string LevelName, ContentManager Content, GraphicsDevice Device, LevelType Type, int LevelIndex, LoadProgressCallback Progress )
		{
			m_Content = Content;
			CurrentLevelType = Type;
			this.LevelIndex = LevelIndex;

			PhysicsSimulator = new PhysicsSimulator( kGravity );

			ObjectTypes = Object.GetObjectTypes();
			ConnectorTypes = Connector.GetConnectorTypes();
			EnemyTypes = Enemy.GetEnemyTypes();
			m_PortalTypes = Portal.GetPortalTypes();
			m_BlockTypes = LevelBlock.GetBlockTypes();
			Models = new Dictionary<string, Model>();

			Sprites = Content.Load<SpriteSheet>( "Sprites\\ObjectSprites" );
			LevelData data = m_LevelData = Content.Load<LevelData>( "Levels\\" + LevelName );
			Progress( 0.2f );

			Win_KillXEnemies = data.Win_KillXEnemies;
			Win_WithXAttacks = data.Win_WithXAttacks;
			Win_SurviveXSeconds = data.Win_SurviveXSeconds;
			Win_DestroyXPortals = data.Win_DestroyXPortals;
			Win_BreakXBones = data.Win_BreakXBones;
			SpeechLines = data.SpeechLines ?? new List<LevelData.SpeechLine>();
			m_NumLanvaVikBottles = data.StartingBottles;

			Vector2 min = Vector2.Zero;
			Vector2 max = Vector2.Zero;

			if (data.Blocks != null)
			{
				foreach (LevelData.Block block in data.Blocks)
				{
					m_Blocks.Add( new GameLevelBlock( this, m_BlockTypes[block.TypeID], block.Vertices, block.ExplosionPoints ) );
					foreach (Vector2 vertex in block.Vertices)
					{
						min = Vector2.Min( min, vertex );
						max = Vector2.Max( max, vertex );
					}
				}
			}
			Progress( 0.4f );

			if (data.Objects != null)
			{
				foreach (LevelData.Object obj in data.Objects)
				{
					CreateObject( obj.TypeID, obj.Position, obj.Rotation );
					min = Vector2.Min( min, obj.Position );
					max = Vector2.Max( max, obj.Position );
				}
			}

			// Connectors come after the objects and blocks, so their ends attach to whatever lies
			// under them.
			if (data.Connectors != null)
			{
				foreach (LevelData.Connector connectorData in data.Connectors)
				{
					GameLevelConnector connector = CreateConnector( connectorData.TypeID, connectorData.EndPos1, connectorData.EndPos2, connectorData.Tension );
					if (connector.Path.ConnectedBody1 != null && connector.Path.ConnectedBody2 != null)
					{
						connector.Activate();
					}
				}
			}

			if (data.Portals != null)
			{
				foreach (LevelData.Portal portalData in data.Portals)
				{
					GameLevelPortal portal = new GameLevelPortal( Sprites, PhysicsSimulator, this );
					portal.Position = portalData.Position;
					portal.TypeID = portalData.TypeID;
					m_Portals.Add( portal );
					m_SpawnTimers[portal] = m_PortalTypes[portal.TypeID].IsGrey ? data.DelayBeforeSpawningGrey : data.DelayBeforeSpawning;
					min = Vector2.Min( min, portalData.Position );
					max = Vector2.Max( max, portalData.Position );
				}
			}
			Progress( 0.6f );

			// The counts are used up as enemies spawn, so the level keeps its own copy.
			PortalEnemyTypes = new Dictionary<int, Dictionary<int, int>>();
			if (data.PortalTypeEnemyCounts != null)
			{
				foreach (KeyValuePair<int, Dictionary<int, int>> portalType in data.PortalTypeEnemyCounts)
				{
					bool portalInLevel = m_Portals.Exists( p => p.TypeID == portalType.Key );
					foreach (KeyValuePair<int, int> enemyType in portalType.Value)
					{
						if (portalInLevel && enemyType.Value > 0)
						{
							NumEnemiesInLevel += enemyType.Value;
						}
						LoadEnemy( EnemyTypes[enemyType.Key].GetModelName() );
					}
					PortalEnemyTypes[portalType.Key] = new Dictionary<int, int>( portalType.Value );
				}
			}
			Progress( 0.9f );

			if (data.Inventory != null)
			{
				foreach (KeyValuePair<int, int> item in data.Inventory)
				{
					// A count of -1 is an endless supply, shown as one slot that never empties.
					for (int i = 0; i < item.Value || (item.Value < 0 && i == 0); i++)
					{
						m_AvailableObjects.Add( new InventoryItem { TypeID = item.Key, IsInfinite = item.Value < 0 } );
					}
				}
			}
			PadAvailableObjects();
			m_AvailableConnectors = new List<int>( ConnectorTypes.Keys );

			m_FreshnessCircles.Add( new FreshnessCircle( Vector2.Zero, data.StartingRadius, true ) );
			m_FreshnessCirclePositions.Add( Vector2.Zero );
			m_SecondaryFreshnessRadius = data.StartingRadius * kSecondaryFreshnessRadiusScale;

			MinViewBounds = min - new Vector2( kViewBorder );
			MaxViewBounds = max + new Vector2( kViewBorder );
			Vector2 playAreaMin = MinViewBounds - new Vector2( kPlayAreaBorder );
			Vector2 playAreaMax = MaxViewBounds + new Vector2( kPlayAreaBorder );
			m_PlayArea = new AABB( ref playAreaMin, ref playAreaMax );

			m_BlockEffect = new BasicEffect( Device );
			m_BlockDeclaration = BlockVertex.CreateVertexDeclaration( Device );
			m_BlockOutlineDeclaration = BlockOutlineVertex.CreateVertexDeclaration( Device );
			Progress( 1f );
		}

		/// <summary>
		/// Enemy models and ragdoll definitions are both named after the model.
		/// </summary>
		private void LoadEnemy( string ModelName )
		{
			if (!Models.ContainsKey( ModelName ))
			{
				Models[ModelName] = m_Content.Load<Model>( "Models\\" + ModelName );
				RagdollDefinition ragdoll = m_Content.Load<RagdollDefinition>( "Ragdolls\\" + ModelName );
				ragdoll.SetupTemplateGeoms();
				m_RagdollDefinitions[ModelName] = ragdoll;
			}
		}

		/// <summary>
		/// Called after Load with the effect that draws enemies and ragdolls.
		/// </summary>
		public void SetModelShader( Effect ModelEffect )
		{
			m_ModelEffect = ModelEffect;
			m_ModelView = ModelEffect.Parameters["View"];
			m_ModelProjection = ModelEffect.Parameters["Projection"];
			m_ModelBones = ModelEffect.Parameters["Bones"];
			m_ModelGlow = ModelEffect.Parameters["GlowColour"];
		}

		/// <summary>
		/// Takes everything out of the physics world. Live ragdolls must be cleaned up, as they
		/// are counted across levels.
		/// </summary>
		public void Dispose()
		{
			foreach (RagDoll ragdoll in m_Ragdolls)
			{
				ragdoll.CleanupPhysics();
			}
			foreach (GameLevelEnemy enemy in m_Enemies)
			{
				enemy.CleanupPhysics();
			}
			foreach (LanvaVikBottle bottle in m_Bottles)
			{
				bottle.CleanupPhysics();
			}
			// Blocks snap their connectors and objects release theirs before the connectors
			// leave the world.
			foreach (GameLevelBlock block in m_Blocks)
			{
				block.CleanupPhysics();
			}
			foreach (GameLevelObject obj in m_Objects)
			{
				obj.CleanupPhysics();
			}
			foreach (GameLevelConnector connector in m_Connectors)
			{
				connector.CleanupPhysics();
			}
			foreach (GameLevelPortal portal in m_Portals)
			{
				portal.CleanupPhysics();
			}
			m_Ragdolls.Clear();
			m_Enemies.Clear();
			m_Bottles.Clear();
			m_Blocks.Clear();
			m_Objects.Clear();
			m_Connectors.Clear();
			m_Portals.Clear();
			m_BlockEffect.Dispose();
		}
		#endregion

		#region Update
		/// <summary>
		/// Runs one frame. DeltaTime may be 0 while a tutorial pauses the level. Hold keeps the
		/// world moving but stops enemies spawning and the survival clock, while another screen or
		/// a tutorial has the player's attention.
		/// </summary>
		public void Update( float DeltaTime, bool Hold )
		{
			m_ExplosionHappenedThisFrame = false;
			m_ExplosionPositionsThisFrame.Clear();
			for (int i = 0; i < m_PendingExplosions.Count; i++)
			{
				m_PendingExplosions[i].AddToSimulator( PhysicsSimulator, this );
				m_PendingExplosions[i].Cleanup();
				AddExplosionEffect( m_PendingExplosionPositions[i], DistortionEffect.DistortionEffectType.Shockwave );
				PlaySound( SoundType.Explosion, m_PendingExplosionPositions[i] );
			}
			m_PendingExplosions.Clear();
			m_PendingExplosionPositions.Clear();

			// Frames can last up to a second, so the world is stepped in small equal steps.
			if (DeltaTime > 0)
			{
				int steps = (int)Math.Ceiling( DeltaTime / kPhysicsTimeStep );
				for (int i = 0; i < steps; i++)
				{
					PhysicsSimulator.Update( DeltaTime / steps );
				}
			}

			UpdateObjects( DeltaTime );
			UpdateBlocks();
			UpdateConnectors( DeltaTime );
			// An enemy a portal lets out is posed by its first update before it is drawn.
			UpdatePortals( DeltaTime, Hold );
			UpdateEnemies( DeltaTime );
			UpdateLanvaVik( DeltaTime );
			UpdateEffects( DeltaTime );
			UpdateOutcome( DeltaTime, Hold );
		}

		private void UpdateObjects( float DeltaTime )
		{
			foreach (GameLevelObject obj in m_Objects)
			{
				if (obj.OwnedSuspendZone != null)
				{
					obj.OwnedSuspendZone.UpdatePosition( obj.PhysicsBody, obj.OwnedSuspendZoneOffset );
				}
				obj.Update( DeltaTime );
				if (!m_PlayArea.Contains( obj.PhysicsBody.Position ))
				{
					obj.Destroy();
				}
			}

			// A destroyed bomb or spring sets off its zone before the object's cleanup removes the
			// zone. The zone test skips objects already cleaned up in this pass.
			foreach (GameLevelObject obj in m_Objects)
			{
				if (obj.IsDestroyed)
				{
					Vector2 position = obj.PhysicsBody.Position;
					if (obj.OwnedSuspendZone != null)
					{
						obj.OwnedSuspendZone.Activate( this, obj.IsPoweredUp );
					}
					switch (obj.DestroyedType)
					{
						case Object.DestroyedType.Bomb:
							m_DestroyedObjects.Add( new DestroyedObject( DestroyedObject.DestroyedObjectType.Bomb, Sprites, position, 0 ) );
							AddExplosionEffect( position, DistortionEffect.DistortionEffectType.BombBlast );
							break;
						case Object.DestroyedType.Spring:
							m_DestroyedObjects.Add( new DestroyedObject( DestroyedObject.DestroyedObjectType.Spring, Sprites, position, obj.PhysicsBody.Rotation ) );
							break;
					}
					obj.CleanupPhysics();
				}
			}
			m_Objects.RemoveAll( obj => obj.IsDestroyed );
		}

		private void UpdateBlocks()
		{
			foreach (GameLevelBlock block in m_Blocks)
			{
				if (block.Destroyed)
				{
					List<Vector2> points = block.ExplosionPoints;
					if (points.Count == 0)
					{
						points = new List<Vector2> { block.PhysicsBody.Position };
					}
					foreach (Vector2 point in points)
					{
						CreateExplosion( point, kBlockExplosionRadius, kBlockExplosionMinPower, kBlockExplosionForce );
						m_DestroyedObjects.Add( new DestroyedObject( DestroyedObject.DestroyedObjectType.Bomb, Sprites, point, 0 ) );
					}
					block.CleanupPhysics();
				}
			}
			m_Blocks.RemoveAll( block => block.Destroyed );
		}

		private void UpdateConnectors( float DeltaTime )
		{
			foreach (GameLevelConnector connector in m_Connectors)
			{
				if (!connector.Snapped)
				{
					connector.Update( DeltaTime );
					// A connector with a free end is being placed or dragged, and the screen
					// decides when that one breaks.
					if (connector.Path.ConnectedBody1 != null && connector.Path.ConnectedBody2 != null)
					{
						connector.CheckForSnapping();
					}
				}
			}
			foreach (GameLevelConnector connector in m_Connectors)
			{
				if (connector.Snapped)
				{
					connector.CleanupPhysics();
				}
			}
			m_Connectors.RemoveAll( connector => connector.Snapped );
		}

		private void UpdateEnemies( float DeltaTime )
		{
			foreach (GameLevelEnemy enemy in m_Enemies)
			{
				if (!enemy.IsDead)
				{
					Vector2 position = enemy.PhysicsBody.Position;
					enemy.Update( DeltaTime, IsInFreshnessZone( position ) );
					if (!m_PlayArea.Contains( position ))
					{
						enemy.Kill( GameLevelEnemy.DeathMethod.Throw );
					}
					else if (position.Length() < kLabRadius)
					{
						m_EnemyReachedLab = true;
					}
				}
			}

			// The ragdoll takes the enemy's pose and speed, so it is built before the enemy's
			// body goes.
			foreach (GameLevelEnemy enemy in m_Enemies)
			{
				if (enemy.IsDead)
				{
					m_Ragdolls.Add( new RagDoll( enemy, PhysicsSimulator, m_RagdollDefinitions[enemy.RagdollSetupName], this ) );
					enemy.CleanupPhysics();
					CountKill();
				}
			}
			m_Enemies.RemoveAll( enemy => enemy.IsDead );

			foreach (RagDoll ragdoll in m_Ragdolls)
			{
				ragdoll.Update( DeltaTime, m_PlayArea );
				if (ragdoll.NeedsRemoving)
				{
					ragdoll.CleanupPhysics();
				}
			}
			m_Ragdolls.RemoveAll( ragdoll => ragdoll.NeedsRemoving );
		}

		private void CountKill()
		{
			m_NumKills++;
			m_ComboKills++;
			m_ComboTimer = kComboTime;
			// Kills close together make a combo: 2 to 5 or more kills, each with its cheer.
			if (m_ComboKills >= 2)
			{
				m_BonusScore = m_ComboKills * kComboScorePerKill;
				PlaySound( SoundType.BonusKill2 + (Math.Min( m_ComboKills, 5 ) - 2) );
			}
		}

		private void EndCombo()
		{
			m_Score += m_BonusScore;
			m_BonusScore = 0;
			m_ComboKills = 0;
			m_ComboTimer = 0;
		}

		private void UpdatePortals( float DeltaTime, bool Hold )
		{
			foreach (GameLevelPortal portal in m_Portals)
			{
				portal.Update( DeltaTime );
				if (Hold || portal.IsDestroyed || m_LevelCompleted || m_LevelFailed)
				{
					continue;
				}

				m_SpawnTimers[portal] -= DeltaTime;
				if (m_SpawnTimers[portal] <= 0)
				{
					m_SpawnTimers[portal] = GetTimeBetweenSpawns( portal );
					Dictionary<int, int> counts;
					if (PortalEnemyTypes.TryGetValue( portal.TypeID, out counts ))
					{
						int enemyID = portal.SpawnEnemy( this );
						if (enemyID != 0)
						{
							if (counts[enemyID] > 0)
							{
								counts[enemyID]--;
							}
							if (OnEnemySpawned != null)
							{
								OnEnemySpawned( m_Enemies[m_Enemies.Count - 1] );
							}
						}
					}
				}
			}

			// A portal's position goes with its body, so the closing animation is placed first.
			foreach (GameLevelPortal portal in m_Portals)
			{
				if (portal.IsDestroyed)
				{
					m_NumPortalsDestroyed++;
					m_DestroyedObjects.Add( new DestroyedObject( DestroyedObject.DestroyedObjectType.Portal, Sprites, portal.Position, 0 ) );
					portal.CleanupPhysics();
					m_SpawnTimers.Remove( portal );
				}
			}
			m_Portals.RemoveAll( portal => portal.IsDestroyed );
		}

		/// <summary>
		/// The wait between spawns moves from the first to the second time between spawns as the
		/// level progresses, give or take the variation. Grey portals have their own timing.
		/// </summary>
		private float GetTimeBetweenSpawns( GameLevelPortal Portal )
		{
			LevelData data = m_LevelData;
			bool grey = m_PortalTypes[Portal.TypeID].IsGrey;
			float time = MathHelper.Lerp( grey ? data.TimeBetweenSpawns1Grey : data.TimeBetweenSpawns1,
				grey ? data.TimeBetweenSpawns2Grey : data.TimeBetweenSpawns2, GetProgress() );
			time += (grey ? data.SpawnTimeVariationGrey : data.SpawnTimeVariation) * (2 * (float)m_Random.NextDouble() - 1);
			return Math.Max( time, kMinTimeBetweenSpawns );
		}

		private void UpdateLanvaVik( float DeltaTime )
		{
			foreach (LanvaVikBottle bottle in m_Bottles)
			{
				bottle.Update( DeltaTime );
				if (!m_PlayArea.Contains( bottle.PhysicsBody.Position ))
				{
					bottle.Destroy();
				}
				if (bottle.IsDestroyed)
				{
					bottle.CleanupPhysics();
				}
			}
			m_Bottles.RemoveAll( bottle => bottle.IsDestroyed );

			foreach (PoweringUpLanvaVik powerup in m_LanvaVikPowerups)
			{
				powerup.Update( DeltaTime );
				if (powerup.CurrentState == PoweringUpLanvaVik.State.ReadyToUse)
				{
					if (powerup.Type == PoweringUpLanvaVik.LanvaVikPowerupType.PowerupKineticBlaster)
					{
						if (m_UpgradedKineticBlasterEffect == null)
						{
							m_UpgradedKineticBlasterEffect = new DistortionEffect( DistortionEffect.DistortionEffectType.UpgradedKineticBlaster, Sprites, kKineticBlasterFirePosition, 0, null, null );
							m_DistortionEffects.Add( m_UpgradedKineticBlasterEffect );
						}
						m_UpgradedKineticBlasterTime = kUpgradedKineticBlasterTime;
						m_KineticBlasterCharge = 1f;
					}
					else
					{
						m_FreshnessCircles[0].IncreaseByPercentage( kFreshnessPowerupPercentage );
					}
				}
			}
			m_LanvaVikPowerups.RemoveAll( powerup => powerup.CurrentState == PoweringUpLanvaVik.State.ReadyToUse );

			if (m_NumLanvaVikBottles < kMaxLanvaVikBottles)
			{
				m_BottleFill += m_LevelData.BottleFillRate * DeltaTime;
				if (m_BottleFill >= 1)
				{
					m_BottleFill -= 1;
					m_NumLanvaVikBottles++;
				}
			}

			m_KineticBlasterCharge = Math.Min( 1f, m_KineticBlasterCharge + DeltaTime / kKineticBlasterRechargeTime );
			if (m_UpgradedKineticBlasterTime > 0)
			{
				m_UpgradedKineticBlasterTime -= DeltaTime;
				if (m_UpgradedKineticBlasterTime <= 0)
				{
					m_UpgradedKineticBlasterEffect.SetRemoveOnDone();
					m_UpgradedKineticBlasterEffect = null;
				}
			}
		}

		private void UpdateEffects( float DeltaTime )
		{
			// Fresh bubbles made by bottles shrink away; the permanent zone stays.
			for (int i = m_FreshnessCircles.Count - 1; i >= 0; i--)
			{
				FreshnessCircle circle = m_FreshnessCircles[i];
				circle.Update( DeltaTime );
				if (!circle.IsPermanent)
				{
					circle.Shrink( m_SecondaryFreshnessRadius / kSecondaryFreshnessLife * DeltaTime, DeltaTime );
					if (!circle.IsPointInCircle( m_FreshnessCirclePositions[i] ))
					{
						m_FreshnessCircles.RemoveAt( i );
						m_FreshnessCirclePositions.RemoveAt( i );
					}
				}
			}

			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].Update( DeltaTime );
			}
			m_Emitters.RemoveAll( emitter => emitter.IsDead );

			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				LiveParticle particle = m_Particles[i];
				particle.Age += DeltaTime;
				if (particle.Age >= particle.MaxAge)
				{
					m_Particles[i] = m_Particles[m_Particles.Count - 1];
					m_Particles.RemoveAt( m_Particles.Count - 1 );
					continue;
				}
				particle.Velocity += particle.Acceleration * DeltaTime;
				particle.Position += particle.Velocity * DeltaTime;
				m_Particles[i] = particle;
			}

			foreach (DestroyedObject destroyedObject in m_DestroyedObjects)
			{
				destroyedObject.Update( DeltaTime );
			}
			m_DestroyedObjects.RemoveAll( destroyedObject => destroyedObject.IsDestroyed );

			foreach (DistortionEffect effect in m_DistortionEffects)
			{
				effect.Update( DeltaTime );
			}
			m_DistortionEffects.RemoveAll( effect => effect.IsDestroyed );
		}

		/// <summary>
		/// The level is completed when every goal it sets is met, and failed when an enemy reaches
		/// the scientists, more attacks are used than it allows, or too few enemies are left to kill.
		/// </summary>
		private void UpdateOutcome( float DeltaTime, bool Hold )
		{
			if (m_ComboTimer > 0)
			{
				m_ComboTimer -= DeltaTime;
				if (m_ComboTimer <= 0)
				{
					EndCombo();
				}
			}

			if (m_LevelCompleted || m_LevelFailed)
			{
				m_EndTimer += DeltaTime;
				m_HasEnded = m_EndTimer >= kTimeBeforeEnd;
				return;
			}

			if (!Hold)
			{
				m_SecondsSurvived += DeltaTime;
			}

			if (GetProgress() >= 1)
			{
				m_LevelCompleted = true;
				EndCombo();
				PlaySound( SoundType.LevelComplete );
			}
			else if (m_EnemyReachedLab || (Win_WithXAttacks > 0 && m_NumAttacks > Win_WithXAttacks) || IsKillGoalOutOfReach())
			{
				m_LevelFailed = true;
				EndCombo();
			}
		}

		/// <summary>
		/// True when the kills still to be had, from the live enemies and those the open portals
		/// can still send, fall short of the kill goal, as when a portal is closed early.
		/// </summary>
		private bool IsKillGoalOutOfReach()
		{
			int goal = Win_KillXEnemies;
			if (goal <= 0 && Win_SurviveXSeconds <= 0 && Win_DestroyXPortals <= 0 && Win_BreakXBones <= 0)
			{
				goal = NumEnemiesInLevel;
			}
			if (goal <= 0)
			{
				return false;
			}

			int possible = m_NumKills + m_Enemies.Count;
			List<int> typesCounted = new List<int>();
			foreach (GameLevelPortal portal in m_Portals)
			{
				Dictionary<int, int> counts;
				if (typesCounted.Contains( portal.TypeID ) || !PortalEnemyTypes.TryGetValue( portal.TypeID, out counts ))
				{
					continue;
				}
				typesCounted.Add( portal.TypeID );
				foreach (int count in counts.Values)
				{
					if (count < 0)
					{
						return false;
					}
					possible += count;
				}
			}
			return possible < goal;
		}
		#endregion

		#region Counters
		public void AddAttack()
		{
			m_NumAttacks++;
		}

		public void AddBrokenBone()
		{
			m_NumBonesBroken++;
		}

		public void AddScore( int Amount )
		{
			m_Score += Amount;
		}

		public int GetScore()
		{
			return m_Score;
		}

		/// <summary>
		/// The bonus of the combo in progress; it goes into the score when the combo ends.
		/// </summary>
		public int GetBonusScore()
		{
			return m_BonusScore;
		}

		/// <summary>
		/// How far the level is toward its goals, from 0 to 1: the least advanced of the goals it
		/// sets, or the share of its enemies killed if it sets none.
		/// </summary>
		public float GetProgress()
		{
			float progress = float.MaxValue;
			if (Win_KillXEnemies > 0)
			{
				progress = Math.Min( progress, (float)m_NumKills / Win_KillXEnemies );
			}
			if (Win_SurviveXSeconds > 0)
			{
				progress = Math.Min( progress, m_SecondsSurvived / Win_SurviveXSeconds );
			}
			if (Win_DestroyXPortals > 0)
			{
				progress = Math.Min( progress, (float)m_NumPortalsDestroyed / Win_DestroyXPortals );
			}
			if (Win_BreakXBones > 0)
			{
				progress = Math.Min( progress, (float)m_NumBonesBroken / Win_BreakXBones );
			}
			if (progress == float.MaxValue)
			{
				progress = NumEnemiesInLevel > 0 ? (float)m_NumKills / NumEnemiesInLevel : 0;
			}
			return MathHelper.Clamp( progress, 0, 1 );
		}
		#endregion

		#region Inventory and placement
		/// <summary>
		/// Objects can be placed, and connectors started, only inside the fresh zone or a bubble
		/// linked to it through other bubbles.
		/// </summary>
		public bool CanPlaceObject( Vector2 WorldPos )
		{
			List<FreshnessCircle> connected = m_FreshnessCircles.FindAll( circle => circle.IsPermanent );
			for (int i = 0; i < connected.Count; i++)
			{
				if (connected[i].IsPointInCircle( WorldPos ))
				{
					return true;
				}
				foreach (FreshnessCircle circle in m_FreshnessCircles)
				{
					if (!connected.Contains( circle ) && circle.IsConnectedTo( connected[i] ))
					{
						connected.Add( circle );
					}
				}
			}
			return false;
		}

		public bool IsInFreshnessZone( Vector2 WorldPos )
		{
			foreach (FreshnessCircle circle in m_FreshnessCircles)
			{
				if (circle.IsPointInCircle( WorldPos ))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses up the slot, unless it never empties. Later items move up into view.
		/// </summary>
		public void RemoveAvailableObject( int Index )
		{
			InventoryItem item = m_AvailableObjects[Index];
			if (item != null && !item.IsInfinite)
			{
				m_AvailableObjects.RemoveAt( Index );
				PadAvailableObjects();
			}
		}

		private void PadAvailableObjects()
		{
			while (m_AvailableObjects.Count < kMaxObjectsAvailable)
			{
				m_AvailableObjects.Add( null );
			}
		}

		/// <summary>
		/// Rotation is the one the player sees, so the body turns the other way (Y points up in
		/// the world). An object placed over a connector's free end hangs from it.
		/// </summary>
		public GameLevelObject CreateObject( int TypeID, Vector2 Position, float Rotation )
		{
			Object definition = ObjectTypes[TypeID];
			if (definition.TemplateGeometries == null)
			{
				definition.SetupGeomTemplates( m_Content );
			}
			GameLevelConnector connector = ObjectWillBeUnderConnector( TypeID, Position, Rotation );

			Body body = definition.Instantiate( PhysicsSimulator );
			body.Position = Position;
			body.Rotation = -Rotation;

			GameLevelObject obj = new GameLevelObject( this );
			obj.ObjectDefinition = definition;
			obj.PhysicsBody = body;
			obj.SpriteTexture = Sprites.Texture;
			obj.SpriteRect = Sprites.SourceRectangle( definition.GetRenderName() );
			obj.MaxIdleTime = definition.MaxIdleTime;
			obj.IsExplosive = definition.IsExplosive;
			obj.DestroyedType = definition.DestroyObject;
			obj.PushCursorName = definition.GetPushCursorName();
			obj.PushCursorNameLeft = definition.GetPushCursorNameLeft();
			obj.AddedToSimulation = true;
			if (definition.SuspendZone != Object.SuspendZoneType.None)
			{
				obj.OwnedSuspendZone = new SuspendZone( definition.SuspendZone, Sprites );
				obj.OwnedSuspendZone.UpdatePosition( body, obj.OwnedSuspendZoneOffset );
				m_SuspendZones.Add( obj.OwnedSuspendZone );
			}
			m_Objects.Add( obj );

			if (connector != null)
			{
				connector.ConnectBody2( obj );
			}
			return obj;
		}

		/// <summary>
		/// The connector whose free end would lie inside the object, or null.
		/// </summary>
		public GameLevelConnector ObjectWillBeUnderConnector( int TypeID, Vector2 Position, float Rotation )
		{
			Object definition = ObjectTypes[TypeID];
			Matrix toObject = Matrix.CreateRotationZ( Rotation );
			foreach (GameLevelConnector connector in m_Connectors)
			{
				if (!connector.Snapped && connector.Path.ConnectedBody2 == null)
				{
					Vector2 end = connector.Path.Bodies[connector.Path.Bodies.Count - 1].Position;
					if (definition.HitTest( Vector2.Transform( end - Position, toObject ) ))
					{
						return connector;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// True when the point lies in a suspend zone with room. With Commit the object is made
		/// there and hung in the zone, and a slot of its type is used up, as the caller does
		/// neither on this path.
		/// </summary>
		public bool ObjectWillBeInSuspendZone( int TypeID, Vector2 Position, float Rotation, bool Commit )
		{
			foreach (SuspendZone zone in m_SuspendZones)
			{
				if (zone.CanAddObject() && GameLevelBlock.IsPointInPolygon( zone.Geometry.WorldVertices, Position ))
				{
					if (Commit)
					{
						GameLevelObject obj = CreateObject( TypeID, Position, Rotation );
						obj.SuspendZone = zone;
						obj.PhysicsBody.IgnoreGravity = true;
						zone.AddObject( obj );

						int index = m_AvailableObjects.FindIndex( item => item != null && item.TypeID == TypeID );
						if (index >= 0)
						{
							RemoveAvailableObject( index );
						}
					}
					return true;
				}
			}
			return false;
		}

		internal void RemoveSuspendedZone( SuspendZone Zone )
		{
			m_SuspendZones.Remove( Zone );
		}

		public GameLevelObject CursorOverObject( Vector2 WorldPos )
		{
			return CursorOverObject( WorldPos, null );
		}

		/// <summary>
		/// The point is left where it is.
		/// </summary>
		public GameLevelObject CursorOverObject( ref Vector2 WorldPos )
		{
			return CursorOverObject( WorldPos, null );
		}

		/// <summary>
		/// The first object under the point, other than the one with IgnoreBody.
		/// </summary>
		public GameLevelObject CursorOverObject( Vector2 WorldPos, Body IgnoreBody )
		{
			foreach (GameLevelObject obj in m_Objects)
			{
				if (!obj.IsDestroyed && obj.PhysicsBody != IgnoreBody
					&& obj.ObjectDefinition.HitTest( obj.PhysicsBody.GetLocalPosition( WorldPos ) ))
				{
					return obj;
				}
			}
			return null;
		}

		public GameLevelBlock CursorOverBlock( Vector2 WorldPos )
		{
			foreach (GameLevelBlock block in m_Blocks)
			{
				if (!block.Destroyed && block.HitTest( WorldPos ))
				{
					return block;
				}
			}
			return null;
		}

		/// <summary>
		/// The first unbroken connector whose chain passes near the point.
		/// </summary>
		public GameLevelConnector CursorOverConnector( Vector2 WorldPos )
		{
			foreach (GameLevelConnector connector in m_Connectors)
			{
				if (connector.Snapped)
				{
					continue;
				}
				var bodies = connector.Path.Bodies;
				for (int i = 0; i < bodies.Count - 1; i++)
				{
					Vector2 start = bodies[i].Position;
					Vector2 segment = bodies[i + 1].Position - start;
					float along = segment.LengthSquared() > 0 ? MathHelper.Clamp( Vector2.Dot( WorldPos - start, segment ) / segment.LengthSquared(), 0, 1 ) : 0;
					if (Vector2.Distance( WorldPos, start + along * segment ) < kConnectorPickDistance)
					{
						return connector;
					}
				}
			}
			return null;
		}
		#endregion

		#region Connectors
		/// <summary>
		/// Each end attaches to the object or block under it; the second end never to the first
		/// end's body.
		/// </summary>
		public GameLevelConnector CreateConnector( int TypeID, Vector2 Start, Vector2 End, float Power )
		{
			Connector definition = ConnectorTypes[TypeID];
			Body body1 = BodyUnder( Start, null );
			Body body2 = BodyUnder( End, body1 );
			Path path = definition.Instantiate( PhysicsSimulator, Start, End, body1, body2 );

			GameLevelConnector connector = new GameLevelConnector( this, definition );
			connector.Power = Power;
			connector.IsElastic = definition.IsElastic;
			connector.IsExplosive = definition.IsExplosive;
			connector.SpriteTexture = Sprites.Texture;
			connector.EndSpriteRect = Sprites.SourceRectangle( definition.GetEndSpriteName() );
			connector.StretchSpriteRect = Sprites.SourceRectangle( definition.GetStretchSpriteName() );
			string centreSpriteName = definition.GetCentreSpriteName();
			connector.HasCentreSprite = centreSpriteName != null;
			if (centreSpriteName != null)
			{
				connector.CentreSpriteRect = Sprites.SourceRectangle( centreSpriteName );
			}
			// The path registers the connector with its ends and takes the current length as the
			// snap length, so the real snap length is set after it.
			connector.Path = path;
			connector.SnapLength = connector.Length * definition.GetMaxLengthScale() + definition.SnapLength;

			m_Connectors.Add( connector );
			return connector;
		}

		private Body BodyUnder( Vector2 WorldPos, Body IgnoreBody )
		{
			GameLevelObject obj = CursorOverObject( WorldPos, IgnoreBody );
			if (obj != null)
			{
				return obj.PhysicsBody;
			}
			GameLevelBlock block = CursorOverBlock( WorldPos );
			if (block != null && block.PhysicsBody != IgnoreBody)
			{
				return block.PhysicsBody;
			}
			return null;
		}

		public void CreateConnectEffect( Vector2 Position )
		{
			m_DestroyedObjects.Add( new DestroyedObject( DestroyedObject.DestroyedObjectType.ConnectionMade, Sprites, Position, 0 ) );
		}

		/// <summary>
		/// May be called from a collision callback, so it only adds a burst of particles.
		/// </summary>
		internal void CreateConnectorSnapEffect( GameLevelConnector Connector )
		{
			var bodies = Connector.Path.Bodies;
			ParticleEmitter emitter = CreateEmitter();
			emitter.Position = 0.5f * (bodies[0].Position + bodies[bodies.Count - 1].Position);
			emitter.RemainingLife = 0.02f;
			emitter.NumParticlesToEmit = 10;
			emitter.MinParticleSpeed = 20;
			emitter.MaxParticleSpeed = 40;
			emitter.MaxParticleAge = 0.5f;
			emitter.MinParticleScale = 0.002f;
			emitter.MaxParticleScale = 0.003f;
			emitter.Acceleration = kGravity;
			emitter.SpriteRect = Sprites.SourceRectangle( "Particle_8point_W" );
		}

		/// <summary>
		/// The explosion goes off at the start of the next update.
		/// </summary>
		internal void CreateExplosion( Vector2 Position, float Radius, float MinPower, float Force )
		{
			m_PendingExplosions.Add( new Explosion( Position, Radius, MinPower, Force ) );
			m_PendingExplosionPositions.Add( Position );
		}

		private void AddExplosionEffect( Vector2 Position, DistortionEffect.DistortionEffectType Type )
		{
			m_ExplosionHappenedThisFrame = true;
			m_ExplosionPositionsThisFrame.Add( Position );
			m_DistortionEffects.Add( new DistortionEffect( Type, Sprites, Position, 0, null, null ) );
		}

		/// <summary>
		/// True when the connector holds on to a static block, directly or through the objects
		/// and connectors it hangs from.
		/// </summary>
		public bool IsConnectedToStaticObject( GameLevelConnector Connector )
		{
			Vector2 anchor = Vector2.Zero;
			return FindStaticAnchor( Connector, new List<GameLevelConnector>(), ref anchor ) < float.MaxValue;
		}

		/// <summary>
		/// How far the dragged end may go from CentrePoint: the length of connectors between it
		/// and the nearest static anchor, which becomes CentrePoint. Without one, the connector's
		/// own start is the centre and the end may go several lengths from it.
		/// </summary>
		public float GetMinimumDistanceToStaticConnectedObject( GameLevelConnector Connector, ref Vector2 CentrePoint )
		{
			float distance = FindStaticAnchor( Connector, new List<GameLevelConnector>(), ref CentrePoint );
			if (distance == float.MaxValue)
			{
				CentrePoint = Connector.Path.Bodies[0].Position;
				distance = Connector.Length * kConnectorMaxDragScale;
			}
			return distance;
		}

		/// <summary>
		/// The shortest summed connector length to an end held by a static body, or float.MaxValue.
		/// </summary>
		private float FindStaticAnchor( GameLevelConnector Connector, List<GameLevelConnector> Visited, ref Vector2 Anchor )
		{
			Visited.Add( Connector );
			float best = float.MaxValue;
			Body body = Connector.Path.ConnectedBody1;
			Vector2 bodyAnchor = Connector.Path.ConnectedBody1Anchor;
			for (int end = 0; end < 2; end++, body = Connector.Path.ConnectedBody2, bodyAnchor = Connector.Path.ConnectedBody2Anchor)
			{
				if (body == null)
				{
					continue;
				}
				if (body.IsStatic)
				{
					if (Connector.Length < best)
					{
						best = Connector.Length;
						Anchor = body.GetWorldPosition( bodyAnchor );
					}
					continue;
				}
				List<Geom> geoms = body.Tag as List<Geom>;
				GameLevelObject obj = geoms != null ? geoms[0].Tag as GameLevelObject : null;
				if (obj == null)
				{
					continue;
				}
				foreach (GameLevelConnector other in obj.Connectors)
				{
					if (!Visited.Contains( other ))
					{
						Vector2 otherAnchor = Anchor;
						float distance = FindStaticAnchor( other, Visited, ref otherAnchor ) + Connector.Length;
						if (distance < best)
						{
							best = distance;
							Anchor = otherAnchor;
						}
					}
				}
			}
			return best;
		}
		#endregion

		#region Freshness zones
		/// <summary>
		/// A bottle that breaks on a block leaves a fresh bubble, which shrinks away. May be called
		/// from a collision callback.
		/// </summary>
		internal void CreateSecondaryFreshnessZone( Vector2 Position )
		{
			m_FreshnessCircles.Add( new FreshnessCircle( Position, m_SecondaryFreshnessRadius, false ) );
			m_FreshnessCirclePositions.Add( Position );
		}

		public void DrawFreshnessCircles( Texture2D CircleTexture, SpriteBatch SpriteBatch, float DrawScale )
		{
			foreach (FreshnessCircle circle in m_FreshnessCircles)
			{
				circle.Draw( CircleTexture, SpriteBatch, DrawScale );
			}
		}
		#endregion

		#region LanvaVik and kinetic blaster
		public bool HasLanvaVikCharged()
		{
			return m_NumLanvaVikBottles > 0;
		}

		/// <summary>
		/// Takes a bottle for a throw; the bottle is thrown later by ThrowLanvaVikToPoint.
		/// </summary>
		public bool UseUpLanvaVikForThrowing( Vector2 Target )
		{
			if (m_NumLanvaVikBottles > 0)
			{
				m_NumLanvaVikBottles--;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Dr Denali throws a bottle that lands on the target.
		/// </summary>
		public void ThrowLanvaVikToPoint( Vector2 Target )
		{
			Vector2 offset = Target - kThrowPosition;
			float flightTime = Math.Max( offset.Length() / kBottleThrowSpeed, kMinBottleFlightTime );
			Vector2 velocity = offset / flightTime - 0.5f * kGravity * flightTime;

			LanvaVikBottle bottle = new LanvaVikBottle( this, kThrowPosition, velocity );
			bottle.SpriteTexture = Sprites.Texture;
			bottle.SpriteRect = Sprites.SourceRectangle( LanvaVikBottleSpriteName );
			m_Bottles.Add( bottle );
			PlaySound( SoundType.Spear_throw_01, kThrowPosition );
		}

		/// <summary>
		/// A bottle flies to the scientist, upgrading his blaster for a while, or to Dr Denali,
		/// growing the fresh zone.
		/// </summary>
		public void CreateLanvaVikPowerup( PoweringUpLanvaVik.LanvaVikPowerupType Type )
		{
			if (m_NumLanvaVikBottles > 0)
			{
				m_NumLanvaVikBottles--;
				Vector2 target = Type == PoweringUpLanvaVik.LanvaVikPowerupType.PowerupKineticBlaster ? kKineticBlasterFirePosition : kThrowPosition;
				m_LanvaVikPowerups.Add( new PoweringUpLanvaVik( Type, target ) );
			}
		}

		/// <summary>
		/// 1 when the blaster is ready; firing empties it.
		/// </summary>
		public float GetKineticBlasterChargeAmount()
		{
			return m_KineticBlasterCharge;
		}

		public bool FireKineticBlaster( Vector2 Target )
		{
			return FireKineticBlaster( Target, null, null, false );
		}

		/// <summary>
		/// Fires at the object or, failing that, the connector under the target: a bomb or spring
		/// goes off, another object is pushed away from the scientist, a connector snaps. With
		/// OnlyObject or OnlyConnector set, only that one counts. Returns false, keeping the charge,
		/// when nothing is hit or the blaster is not charged and IgnoreCharge is false.
		/// </summary>
		public bool FireKineticBlaster( Vector2 Target, GameLevelObject OnlyObject, GameLevelConnector OnlyConnector, bool IgnoreCharge )
		{
			if (!IgnoreCharge && m_KineticBlasterCharge < 1)
			{
				return false;
			}

			GameLevelObject obj = null;
			GameLevelConnector connector = null;
			if (OnlyConnector == null)
			{
				obj = CursorOverObject( Target );
				if (OnlyObject != null && obj != OnlyObject)
				{
					obj = null;
				}
			}
			if (obj == null && OnlyObject == null)
			{
				connector = CursorOverConnector( Target );
				if (OnlyConnector != null && connector != OnlyConnector)
				{
					connector = null;
				}
			}
			if (obj == null && connector == null)
			{
				return false;
			}

			bool upgraded = m_UpgradedKineticBlasterTime > 0;
			if (connector != null)
			{
				connector.Snap();
			}
			else if (obj.DestroyedType != Object.DestroyedType.Normal)
			{
				obj.Destroy();
			}
			else
			{
				Vector2 direction = obj.PhysicsBody.Position - kKineticBlasterFirePosition;
				if (direction.LengthSquared() > 0.0001f)
				{
					direction.Normalize();
				}
				obj.PhysicsBody.Enabled = true;
				obj.PhysicsBody.IdleTime = 0;
				obj.PhysicsBody.ApplyImpulse( direction * (upgraded ? kUpgradedKineticBlasterSpeedChange : kKineticBlasterSpeedChange) * obj.PhysicsBody.Mass );
			}

			// The beam sprite is stretched along the shot; its width covers width / 6.4 world
			// units at scale 1.
			Vector2 beam = Target - kKineticBlasterFirePosition;
			Rectangle beamSprite = Sprites.SourceRectangle( "BlasterDistortion" );
			m_DistortionEffects.Add( new DistortionEffect( DistortionEffect.DistortionEffectType.KineticBlasterBeam, Sprites,
				kKineticBlasterFirePosition + 0.5f * beam, (float)Math.Atan2( -beam.Y, beam.X ), beam.Length() * kBaseDrawScale / beamSprite.Width, null ) );
			m_DistortionEffects.Add( new DistortionEffect( upgraded ? DistortionEffect.DistortionEffectType.UpgradedKineticBlasterFired : DistortionEffect.DistortionEffectType.KineticBlasterFired,
				Sprites, Target, 0, null, null ) );
			PlaySound( upgraded ? SoundType.Laser2 : SoundType.Laser1, kKineticBlasterFirePosition );

			m_KineticBlasterCharge = 0;
			return true;
		}
		#endregion

		#region Particles
		public ParticleEmitter CreateEmitter()
		{
			ParticleEmitter emitter = new ParticleEmitter();
			emitter.Reset();
			emitter.Level = this;
			m_Emitters.Add( emitter );
			return emitter;
		}

		/// <summary>
		/// Adds one particle that moves on its own and runs through its three colours over its
		/// life.
		/// </summary>
		internal void SpawnParticle( float MaxAge, Vector2 Velocity, Vector2 Acceleration, Vector2 Unused, Vector2 Position,
			Rectangle SpriteRect, float Scale, float Rotation, Vector4 Colour1, Vector4 Colour2, Vector4 Colour3 )
		{
			LiveParticle particle = new LiveParticle();
			particle.Position = Position;
			particle.Velocity = Velocity;
			particle.Acceleration = Acceleration;
			particle.SpriteRect = SpriteRect;
			particle.MaxAge = MaxAge;
			particle.Scale = Scale;
			particle.Rotation = Rotation;
			particle.Colour1 = Colour1;
			particle.Colour2 = Colour2;
			particle.Colour3 = Colour3;
			m_Particles.Add( particle );
		}
		#endregion

		#region Drawing
		/// <summary>
		/// The sprite batch transform from world pixels (Y down) to the screen, matching View.
		/// </summary>
		private static Matrix GetSpriteTransform( GraphicsDevice Device, Matrix View, float DrawScale )
		{
			Vector3 offset = (View * Matrix.CreateScale( 1, -1, 1 )).Translation * DrawScale;
			return Matrix.CreateTranslation( offset.X + 0.5f * Device.Viewport.Width, offset.Y + 0.5f * Device.Viewport.Height, 0 );
		}

		/// <summary>
		/// Draws the world over the background: blocks, portals and zones, the scientists,
		/// objects, connectors and bottles, enemies and ragdolls, particles, and last the tutorial
		/// highlights.
		/// </summary>
		public void Draw( GraphicsDevice Device, SpriteBatch SpriteBatch, Matrix View, Matrix Projection, float DrawScale )
		{
			Matrix transform = GetSpriteTransform( Device, View, DrawScale );

			Device.BlendState = BlendState.Opaque;
			Device.DepthStencilState = DepthStencilState.None;
			Device.RasterizerState = RasterizerState.CullNone;
			m_BlockEffect.View = View;
			m_BlockEffect.Projection = Projection;
			foreach (GameLevelBlock block in m_Blocks)
			{
				block.Draw( Device, m_BlockEffect, m_BlockDeclaration, m_BlockOutlineDeclaration );
			}

			SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform );
			foreach (GameLevelPortal portal in m_Portals)
			{
				portal.Draw( SpriteBatch, DrawScale );
			}
			foreach (SuspendZone zone in m_SuspendZones)
			{
				zone.Draw( SpriteBatch, DrawScale );
			}
			SpriteBatch.End();

			if (DrawScientists != null)
			{
				DrawScientists( SpriteBatch, View, Projection, DrawScale );
			}

			SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform );
			foreach (GameLevelObject obj in m_Objects)
			{
				obj.Draw( SpriteBatch, DrawScale );
			}
			foreach (GameLevelConnector connector in m_Connectors)
			{
				connector.Draw( SpriteBatch, DrawScale );
			}
			foreach (LanvaVikBottle bottle in m_Bottles)
			{
				bottle.Draw( SpriteBatch, DrawScale );
			}
			foreach (DestroyedObject destroyedObject in m_DestroyedObjects)
			{
				destroyedObject.Draw( SpriteBatch, DrawScale );
			}
			SpriteBatch.End();

			SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, transform );
			foreach (GameLevelObject obj in m_Objects)
			{
				if (obj.IsPoweredUp)
				{
					obj.DrawPoweredUp( SpriteBatch, DrawScale );
				}
			}
			SpriteBatch.End();

			if (m_ModelEffect != null)
			{
				Device.BlendState = BlendState.Opaque;
				Device.RasterizerState = RasterizerState.CullCounterClockwise;
				Device.DepthStencilState = DepthStencilState.Default;
				m_ModelView.SetValue( View );
				m_ModelProjection.SetValue( Projection );
				m_ModelEffect.CurrentTechnique.Passes[0].Apply();

				SkinnedModel.SkinnedModel.CurrentRenderState state = new SkinnedModel.SkinnedModel.CurrentRenderState();
				state.StreamOffset = -1;
				state.VertexStride = -1;
				foreach (GameLevelEnemy enemy in m_Enemies)
				{
					enemy.Draw( m_ModelEffect, m_ModelBones, m_ModelGlow, Device, ref state );
				}
				foreach (RagDoll ragdoll in m_Ragdolls)
				{
					ragdoll.Draw( m_ModelEffect, m_ModelBones, m_ModelGlow, Device, ref state );
				}
				Device.RasterizerState = RasterizerState.CullNone;
			}

			SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform );
			foreach (LiveParticle particle in m_Particles)
			{
				// The colour runs from the first to the second over the first half of the life,
				// then on to the third.
				float life = 2 * particle.Age / particle.MaxAge;
				Vector4 colour = life < 1 ? Vector4.Lerp( particle.Colour1, particle.Colour2, life ) : Vector4.Lerp( particle.Colour2, particle.Colour3, life - 1 );
				Rectangle rect = particle.SpriteRect;
				SpriteBatch.Draw( Sprites.Texture, new Vector2( particle.Position.X, -particle.Position.Y ) * DrawScale, rect, new Color( colour ),
					-particle.Rotation, new Vector2( 0.5f * rect.Width, 0.5f * rect.Height ), particle.Scale * kParticleSpriteScale * DrawScale / kBaseDrawScale, SpriteEffects.None, 0 );
			}
			if (DrawTutorialHighlights != null)
			{
				DrawTutorialHighlights( SpriteBatch, View, DrawScale );
			}
			SpriteBatch.End();
		}

		/// <summary>
		/// Draws the distortion effects between the batch's Begin and End.
		/// </summary>
		public void DrawDistortion( GraphicsDevice Device, CustomSpriteBatch DistortionBatch, SpriteBatch SpriteBatch, Matrix View, Matrix Projection, float DrawScale )
		{
			m_DistortionTransform = GetSpriteTransform( Device, View, DrawScale );
			foreach (DistortionEffect effect in m_DistortionEffects)
			{
				effect.Draw( DistortionBatch, DrawScale, this );
			}
		}

		/// <summary>
		/// Position is in world pixels; the batch draws in screen pixels.
		/// </summary>
		internal void DrawDistortionEffect( CustomSpriteBatch SpriteBatch, Vector2 Position, Rectangle Source, Color Colour, float Rotation, Vector2 Origin, Vector2 Scale )
		{
			SpriteBatch.Draw( Vector2.Transform( Position, m_DistortionTransform ), Source, Colour, Rotation, Origin, Scale );
		}
		#endregion

		#region Sound
		public void PlaySound( SoundType SFX )
		{
			RaiseSound( SFX, false, Vector2.Zero, 1f );
		}

		public void PlaySound( SoundType SFX, Vector2 Position )
		{
			RaiseSound( SFX, true, Position, 1f );
		}

		public void PlaySound( SoundType SFX, Vector2 Position, float Volume )
		{
			RaiseSound( SFX, true, Position, Volume );
		}

		private void RaiseSound( SoundType SFX, bool UsePosition, Vector2 Position, float Volume )
		{
			if (OnSoundPlayed != null)
			{
				OnSoundPlayed( SFX, UsePosition, Position, Volume, 0 );
			}
		}
		#endregion
	}
}
