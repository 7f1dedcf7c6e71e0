using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Object_Definitions.Level_Blocks;

namespace NewtonLevel
{
	/// <summary>
	/// A block of the level's scenery: a static body built from the level data's outline by its
	/// block type. Dust blocks come loose when hit, explosive blocks are destroyed and blow up.
	/// </summary>
	public class GameLevelBlock
	{
		private const float kMinVelocityForKilling = GameLevelEnemy.kMinVelocityForKilling;

		private LevelBlock m_BlockDefinition;

		private Body m_PhysicsBody;
		public Body PhysicsBody { get { return m_PhysicsBody; } }

		private List<GameLevelConnector> m_Connectors = new List<GameLevelConnector>();
		public List<GameLevelConnector> Connectors { get { return m_Connectors; } }

		private List<Vector2> m_ExplosionPoints;
		/// <summary>
		/// World points the block explodes at when destroyed; empty means its centre.
		/// </summary>
		public List<Vector2> ExplosionPoints { get { return m_ExplosionPoints; } }

		public bool IsDestructable { get { return m_BlockDefinition.Explosion == LevelBlock.ExplosionType.Dust; } }
		public bool IsExplosive { get { return m_BlockDefinition.Explosion == LevelBlock.ExplosionType.Explode; } }

		private bool m_Destroyed;
		public bool Destroyed { get { return m_Destroyed; } }

		// The outline and the fill triangles are kept in body space, so a dislodged block draws
		// where its body has moved.
		private Vector2[] m_Outline;
		private BlockVertex[] m_FillVertices;
		private BlockOutlineVertex[] m_OutlineVertices;

		public GameLevelBlock( Level Level, LevelBlock BlockDefinition, Vertices Outline, List<Vector2> ExplosionPoints )
		{
			m_BlockDefinition = BlockDefinition;
			m_ExplosionPoints = ExplosionPoints ?? new List<Vector2>();

			m_PhysicsBody = BlockDefinition.Instantiate( Level.PhysicsSimulator, Outline );

			List<BlockVertex> fill = new List<BlockVertex>();
			foreach (Geom geom in (List<Geom>)m_PhysicsBody.Tag)
			{
				// Enemy ground sensors collide with Cat3 only, so every block geom sits in it.
				geom.Tag = this;
				geom.CollisionCategories = CollisionCategory.Cat3;

				// Each decomposed piece is convex, so a fan from its first vertex fills it.
				Vertices piece = geom.LocalVertices;
				for (int i = 1; i < piece.Count - 1; i++)
				{
					fill.Add( new BlockVertex( piece[0] ) );
					fill.Add( new BlockVertex( piece[i] ) );
					fill.Add( new BlockVertex( piece[i + 1] ) );
				}
			}
			m_FillVertices = fill.ToArray();

			Vector3 colour = BlockDefinition.GetColour().ToVector3() * 0.5f;
			m_Outline = new Vector2[Outline.Count];
			m_OutlineVertices = new BlockOutlineVertex[Outline.Count + 1];
			for (int i = 0; i < Outline.Count; i++)
			{
				m_Outline[i] = m_PhysicsBody.GetLocalPosition( Outline[i] );
				m_OutlineVertices[i] = new BlockOutlineVertex( new Vector3( m_Outline[i], 0 ), colour );
			}
			m_OutlineVertices[Outline.Count] = m_OutlineVertices[0];
		}

		/// <summary>
		/// Frees the block from the scenery. Connector ends pinned to it move with it from then on.
		/// Safe to call from a collision callback.
		/// </summary>
		public void Dislodge()
		{
			if (m_PhysicsBody.IsStatic)
			{
				m_PhysicsBody.IsStatic = false;
				foreach (GameLevelConnector connector in m_Connectors)
				{
					connector.ConnectedBlockDislodged( this );
				}
			}
		}

		/// <summary>
		/// Only sets the flag; the level explodes and removes destroyed blocks on its next update.
		/// </summary>
		public void Destroy()
		{
			m_Destroyed = true;
		}

		/// <summary>
		/// A loose block falling onto an enemy kills it, as a thrown object would.
		/// </summary>
		internal bool HandleCollisionWithEnemy( GameLevelEnemy Enemy, Geom CollidingGeometry )
		{
			Vector2 enemyDirection = Enemy.PhysicsBody.Position - m_PhysicsBody.Position;
			if (enemyDirection.LengthSquared() < 0.0001f)
			{
				return true;
			}
			enemyDirection.Normalize();

			if (Vector2.Dot( enemyDirection, m_PhysicsBody.LinearVelocity ) > kMinVelocityForKilling)
			{
				GameLevelEnemy.DeathMethod deathMethod = GameLevelEnemy.DeathMethod.Normal;
				if (enemyDirection.Y < 0 && m_PhysicsBody.LinearVelocity.Y < 0)
				{
					deathMethod = GameLevelEnemy.DeathMethod.Squash;
				}
				Enemy.Kill( deathMethod );
			}
			return true;
		}

		/// <summary>
		/// True when the world point lies inside the block's outline.
		/// </summary>
		internal bool HitTest( Vector2 WorldPosition )
		{
			return IsPointInPolygon( m_Outline, m_PhysicsBody.GetLocalPosition( WorldPosition ) );
		}

		/// <summary>
		/// Even-odd test, so any simple polygon of either winding works.
		/// </summary>
		internal static bool IsPointInPolygon( IList<Vector2> Polygon, Vector2 Point )
		{
			bool inside = false;
			for (int i = 0, j = Polygon.Count - 1; i < Polygon.Count; j = i++)
			{
				Vector2 a = Polygon[i];
				Vector2 b = Polygon[j];
				if ((a.Y > Point.Y) != (b.Y > Point.Y)
					&& Point.X < a.X + (Point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
				{
					inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// Draws the filled block in its type's colour and a darker outline, in world units.
		/// </summary>
		internal void Draw( GraphicsDevice Device, BasicEffect Effect, VertexDeclaration FillDeclaration, VertexDeclaration OutlineDeclaration )
		{
			Effect.World = Matrix.CreateRotationZ( m_PhysicsBody.Rotation ) * Matrix.CreateTranslation( m_PhysicsBody.Position.X, m_PhysicsBody.Position.Y, 0 );

			if (m_FillVertices.Length > 0)
			{
				Effect.VertexColorEnabled = false;
				Effect.DiffuseColor = m_BlockDefinition.GetColour().ToVector3();
				Effect.CurrentTechnique.Passes[0].Apply();
				Device.DrawUserPrimitives( PrimitiveType.TriangleList, m_FillVertices, 0, m_FillVertices.Length / 3, FillDeclaration );
			}

			Effect.VertexColorEnabled = true;
			Effect.DiffuseColor = Vector3.One;
			Effect.CurrentTechnique.Passes[0].Apply();
			Device.DrawUserPrimitives( PrimitiveType.LineStrip, m_OutlineVertices, 0, m_OutlineVertices.Length - 1, OutlineDeclaration );
		}

		/// <summary>
		/// Snaps the connectors pinned to the block, then takes its geoms and body out of the world.
		/// </summary>
		internal void CleanupPhysics()
		{
			foreach (GameLevelConnector connector in m_Connectors.ToArray())
			{
				connector.Snap();
			}

			foreach (Geom geom in (List<Geom>)m_PhysicsBody.Tag)
			{
				geom.Dispose();
			}
			m_PhysicsBody.Dispose();
		}
	}
}
