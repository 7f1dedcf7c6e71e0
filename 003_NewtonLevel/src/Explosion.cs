/*
 * Models a one-off blast centred at a point. AddToSimulator checks every object and enemy in the
 * level against the radius and pushes each one in range straight away from the centre, scaling the
 * push by a linear falloff with a floor of MinPower. Objects that are hit are also woken up.
 * Enemies that are hit are killed with the Throw death.
 */
namespace NewtonLevel
{
    using System;
    using System.Linq;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using FarseerGames.FarseerPhysics;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Factories;

    using SkinnedModel;

    using Object_Definitions.Objects;
    using Object_Definitions.Player;

    using SpriteSheetRuntime;

    internal class Explosion
    {
        private float m_MinPower;
        private float m_Force;
        private Geom m_Geometry;
        private Vector2 m_Position;
        private float m_Radius;
        private PhysicsSimulator m_Simulator;

        public Explosion(Vector2 Position, float Radius, float MinPower, float Force)
        {
            m_Position = Position;
            m_Radius = Radius;
            m_Force = Force;
            m_MinPower = MinPower;
        }

        public void AddToSimulator(PhysicsSimulator Simulator, Level Level)
        {
            foreach (GameLevelObject Object in Level.Objects)
            {
                Vector2 Offset = Object.PhysicsBody.Position - m_Position;
                float Distance = Offset.Length();

                if (Distance <= m_Radius)
                {
                    // Falloff is linear from 1 at the centre to 0 at the edge. For example, with
                    // Radius 10 and Distance 4, Power is 0.6.
                    float Power = 1 - (Distance / m_Radius);

                    // The floor holds even at the very edge. With MinPower 0.2, a body at Distance
                    // 10 still gets Power 0.2 rather than 0.
                    Power = Math.Max(Power, m_MinPower);

                    // Offset is normalised, so the push falls with Power; mass is ignored. At a
                    // distance of 0 there is no direction and no push at all.
                    if (Distance > 0)
                    {
                        Offset /= Distance;
                    }
                    Object.PhysicsBody.ApplyImpulse(Offset * Power * m_Force);
                    // Enabling the body and resetting its idle time wakes it, so the impulse is
                    // not lost on a body the simulator has put to sleep.
                    Object.PhysicsBody.Enabled = true;
                    Object.PhysicsBody.IdleTime = 0.0f;
                }
            }

            foreach (GameLevelEnemy Enemy in Level.Enemies)
            {
                Vector2 Offset = Enemy.PhysicsBody.Position - m_Position;
                float Distance = Offset.Length();

                if (Distance <= m_Radius)
                {
                    float Power = 1 - (Distance / m_Radius);

                    Power = Math.Max(Power, m_MinPower);

                    if (Distance > 0)
                    {
                        Offset /= Distance;
                    }
                    Enemy.PhysicsBody.ApplyImpulse(Offset * Power * m_Force);
                    // Every enemy in range is killed, however small its Power.
                    Enemy.Kill(GameLevelEnemy.DeathMethod.Throw);
                }
            }
        }

        public void Cleanup()
        {
        }
    }
}
