/*
 * A circular zone whose effective radius is its radius minus an accumulated shrink amount, used
 * both for point and circle overlap tests. Update eases a separate drawn radius toward that
 * effective radius, and Draw scales the circle texture to it. IncreaseByPercentage and Shrink
 * change the effective radius; the drawn one catches up over later updates.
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
	class FreshnessCircle
	{
		private const float kMinRadius = 0.25f;
		private const float kDrawRadiusChangeSpeed = 4;
		private const float kMinDrawRadiusChange = 1;
		private const float kRestoreSpeed = 0.25f;
		private const float kMinRestoreSpeed = 1f;

		Vector2 m_Position;
		float m_Radius;
		float m_InitialRadius;
		float m_DrawRadius;
		float m_ShrinkAmount;
		private bool m_IsPermanent;
		public bool IsPermanent
		{
			get { return m_IsPermanent; }
		}

		public FreshnessCircle( Vector2 Position, float Radius, bool IsPermanent )
		{
			m_Position = Position;
			m_InitialRadius = m_Radius = Radius;
			// Starting at 0 makes a new circle grow out from its centre over its first updates.
			m_DrawRadius = 0;
			m_IsPermanent = IsPermanent;
			m_ShrinkAmount = 0;
		}

		public bool IsPointInCircle( Vector2 Position )
		{
			Vector2 direction = Position - m_Position;
			return (direction.Length() < m_Radius - m_ShrinkAmount);
		}

		public void Shrink( float Rate, float DeltaTime )
		{
			m_ShrinkAmount += Rate;
		}

		public void Update( float DeltaTime )
		{
			float drawRadiusChange;
			float lastDrawRadiusChange;

			float actualRadius = m_Radius - m_ShrinkAmount;
			drawRadiusChange = actualRadius - m_DrawRadius;
			// The easing rate never falls below 1 unit per second times the speed, so small gaps
			// still close quickly: radius 10 drawn at 9.5 gives 1 × 4 × (1/60) ≈ 0.067 per 60 Hz
			// frame.
			if (drawRadiusChange < 0 && drawRadiusChange > -kMinDrawRadiusChange)
			{
				drawRadiusChange = -kMinDrawRadiusChange;
			}
			if (drawRadiusChange > 0 && drawRadiusChange < kMinDrawRadiusChange)
			{
				drawRadiusChange = kMinDrawRadiusChange;
			}
			m_DrawRadius += drawRadiusChange * DeltaTime * kDrawRadiusChangeSpeed;
			lastDrawRadiusChange = drawRadiusChange;

			// If the step crossed the target, the drawn radius snaps to it rather than
			// oscillating.
			drawRadiusChange = actualRadius - m_DrawRadius;
			if (drawRadiusChange < 0 && lastDrawRadiusChange > 0)
			{
				m_DrawRadius = actualRadius;
			}
			if (drawRadiusChange > 0 && lastDrawRadiusChange < 0)
			{
				m_DrawRadius = actualRadius;
			}
		}

		public void Draw( Texture2D CircleTexture, SpriteBatch SpriteBatch, float DrawScale )
		{
			Vector2 circleSize = new Vector2( CircleTexture.Width, CircleTexture.Height );
			// Diameter over the texture width in world units: radius 5, a 64-pixel texture and
			// DrawScale 6.4 give 10 / 10 = 1.
			float scale = 2 * m_DrawRadius / (circleSize.X / DrawScale);


			Vector2 position = m_Position * DrawScale;
			// World Y points up and sprite Y down.
			position.Y = position.Y * -1;
			SpriteBatch.Draw( CircleTexture, position, null, Color.White, 0, 0.5f * circleSize, scale, SpriteEffects.None, 0 );
		}

		internal void IncreaseByPercentage( float PercentageIncrease )
		{
			// Growth is a share of the starting radius, so 25 on a radius of 8 adds 2 each time.
			m_Radius += 0.01f * PercentageIncrease * m_InitialRadius;
		}

		internal bool IsConnectedTo( FreshnessCircle Zone )
		{
			Vector2 direction = Zone.m_Position - m_Position;
			// Two circles overlap when their centres are closer than the sum of their effective
			// radii, compared squared.
			float distanceSquared = (Zone.m_Radius - Zone.m_ShrinkAmount) + (m_Radius - m_ShrinkAmount);
			distanceSquared *= distanceSquared;
			return direction.LengthSquared() < distanceSquared;
		}

		internal void ResetShrinkRadius()
		{
			m_ShrinkAmount = 0;
		}
	}
}
