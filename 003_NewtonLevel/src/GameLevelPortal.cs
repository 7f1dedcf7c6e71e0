using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using Object_Definitions;

namespace NewtonLevel
{
	//	Enemy spawning portals
	public class GameLevelPortal
	{
		/// <summary>
		/// Reads and writes go straight to the physics body, so this throws once CleanupPhysics has
		/// nulled it.
		/// </summary>
		public Vector2							Position		{ get { return m_Body.Position; } set { m_Body.Position = value; } }
		public int								TypeID			{ get; set; }
		public bool								IsDestroyed		{ get { return m_Destroyed; } }

		/// <summary>
		/// DrawScale / kBaseDrawScale gives the sprite scale, so a DrawScale of 6.4 draws frames at
		/// their source size and 12.8 at double.
		/// </summary>
		private const float						kBaseDrawScale	= 6.4f;
		private const float						kPortalHeight	= 30f;
		private const float						kPortalWidth	= 20f;
		/// <summary>
		/// Not read anywhere here; the loop runs at one second because Update wraps the timer at 1.
		/// </summary>
		private const float						kAnimationSpeed	= 0.5f;

		private float							m_AnimationTimer;
		private Texture2D						m_Texture;
		private SpriteSheet						m_SpriteSheet;
		private Rectangle[]						m_AnimFrames;
		private Body							m_Body;
		private Geom							m_Geometry;
		private bool							m_Destroyed;
		private Level							m_Level;


		//	Constructor

		public GameLevelPortal(SpriteSheet Sprites, PhysicsSimulator Simulator, Level Level)
		{
			m_Level							= Level;

			//	Gather the animation frames
			int FrameCount					= 29;
			// Frames are named portal_0001 to portal_0029, the number padded to four digits with
			// the invariant culture so it never varies by locale.
			m_AnimFrames					= new Rectangle[FrameCount];

			StringBuilder Builder			= new StringBuilder();

			for (int i = 0; i < FrameCount; i++)
			{
				// Resets the builder so each name starts empty and one buffer serves all the
				// frames.
				Builder.Length				= 0;
				Builder.AppendFormat("portal_{0}", (i + 1).ToString("D4", CultureInfo.InvariantCulture));
				m_AnimFrames[i]				= Sprites.SourceRectangle(Builder.ToString());
			}

			//	Data
			m_Texture						= Sprites.Texture;
			m_SpriteSheet					= Sprites;

			//	Setup physics
			m_Body							= BodyFactory.Instance.CreateBody(Simulator, 1.0f, 1.0f);
			// Static, so the portal never moves from where Position puts it.
			m_Body.IsStatic					= true;
			
			// Ellipse with radii 10 and 15 (20 by 30 units) and 10 edge vertices, matching the
			// portal's width and height.
			m_Geometry						= GeomFactory.Instance.CreateEllipseGeom(Simulator, m_Body, kPortalWidth / 2, kPortalHeight / 2, 10);
			m_Geometry.CollisionCategories	= CollisionCategory.Cat5;
			m_Geometry.CollidesWith			= CollisionCategory.Cat6;
			// Tag points back to this portal so collision handlers can find it from the geometry.
			m_Geometry.Tag					= this;
		}
		
		//	Clean up any pieces needing the physics sim quickly
		internal void CleanupPhysics()
		{
			// Geometry goes before its body; afterwards Position, SpawnEnemy, Close and Draw throw
			// on the null body.
			m_Geometry.Dispose();
			m_Geometry						= null;

			m_Body.Dispose();
			m_Body							= null;
		}

		//	Called by the game when they want to spawn a new enemy
		//	Returns the ID of the enemy spawned
		internal int SpawnEnemy(Level Level)
		{
			//	Find the entries for this portal, ready to randomly select
			Dictionary<int, int> allowances	= Level.PortalEnemyTypes[TypeID];

			//	Add the enemies to a list
			List<int> enemyTypes			= new List<int>();
			
			// Each allowance adds its key that many times, weighting the pick; -1 adds it once,
			// and 0 or other negatives add nothing.
			foreach (KeyValuePair<int, int> entry in allowances)
			{
				//	-1 is infinite count
				if (entry.Value == -1)
					enemyTypes.Add(entry.Key);

				//	Add this number of entries
				else for (int i = 0; i < entry.Value; i++)
					enemyTypes.Add(entry.Key);
			}

			//	Give up if there's no available spawns
			if (enemyTypes.Count == 0)
				return 0;



			//	Select one and spawn his ass
			Random		rand				= new Random();
			// NextDouble is below 1, so the index lies in 0 to Count - 1; the Min only guards that
			// bound.
			int			spawnIndex			= (int)(rand.NextDouble() * enemyTypes.Count);
			spawnIndex						= Math.Min(spawnIndex, enemyTypes.Count - 1);
			int			enemyID				= enemyTypes[spawnIndex];
		

			//	Create the enemy
			GameLevelEnemy	newEnemy		= new GameLevelEnemy(Level, m_SpriteSheet);
	
			newEnemy.EnemyDefinition		= Level.EnemyTypes[enemyID];
			newEnemy.PhysicsBody			= Level.EnemyTypes[enemyID].Instantiate(Level.PhysicsSimulator);
			// Spawns one unit above the portal centre.
			newEnemy.PhysicsBody.Position	= Position + new Vector2(0f, 1.0f);	
			newEnemy.Behaviour				= Level.EnemyTypes[enemyID].GetBehaviour();

			//	Create a new skinned model
			newEnemy.Model					= new SkinnedModel.SkinnedModel(Level.Models[Level.EnemyTypes[enemyID].GetModelName()]);
			newEnemy.RagdollSetupName		= Level.EnemyTypes[enemyID].GetModelName();
			newEnemy.Model.PlayAnim("Default");

			//	Add the enemy to the level
			Level.Enemies.Add(newEnemy);

			//	Play the sound
			Level.PlaySound(Sounds.SoundType.EnemySpawn, m_Body.Position);

			// Returns 0 when nothing can spawn, so an enemy type with ID 0 can't be told apart
			// from no spawn.
			return enemyID;
		}

		//	Called once per frame to update the portal's animation state
		internal void Update(float DeltaTime)
		{
			//	Update the timer
			m_AnimationTimer				+= DeltaTime;

			// Keeps the timer below 1 so the frame index in Draw stays within 0 to 28.
			if (m_AnimationTimer >= 1f)
				m_AnimationTimer			= 0f;
		}
		

		//	Called once per frame to draw the portal
		public void Draw(SpriteBatch SpriteBatch, float DrawScale)
		{
			//	Find the world position
			Vector2			worldPosition	= Position * DrawScale;
			// Screen Y grows downward while physics Y grows upward.
			worldPosition.Y					= worldPosition.Y * -1;

			//	Find the animation frame
			Rectangle		animFrame		= m_AnimFrames[(int)(m_AnimationTimer * m_AnimFrames.Length)];


			//	Draw it!		
			SpriteBatch.Draw(
				m_Texture,
				worldPosition,
				animFrame,
				Color.White, 0.0f,
				new Vector2(animFrame.Width * 0.5f, animFrame.Height * 0.5f),
				DrawScale / kBaseDrawScale,
				SpriteEffects.None, 0
			);
		}

		//	Called when this portal has been removed from the current play area
		internal void Close()
		{
			// The guard makes the close sound play only once however often Close is called.
			if (!m_Destroyed)
			{
				m_Destroyed					= true;

				//	Play a closing sound
				m_Level.PlaySound(Sounds.SoundType.LanvaVikHitPortal, m_Body.Position);
			}
		}
	}
}
