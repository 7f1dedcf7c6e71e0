/*
 * Spawns bursts of randomised particles into a Level on a timer, and stops emitting once a set
 * lifetime runs out. The constructor sets no defaults, so Reset gives the scale range, spread and
 * colours their starting values. Level must be assigned before Update emits. Each Update counts
 * down to the next burst and spawns NumParticlesToEmit particles through Level.SpawnParticle. It
 * then counts down RemainingLife, which turns emission off and makes IsDead true.
 */
using SpriteSheetRuntime;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NewtonLevel
{
    public class ParticleEmitter
    {
        /// <summary>
        /// Size of each colour array; one random index picks a matching triple from all three.
        /// </summary>
        private const int c_NumColours = 3;

        private Level m_Level;

        private float m_MaxParticleAge = 0;
        private bool m_Emitting = true;
        private float m_RemainingLife = 0;
        private float m_TimeBetweenEmissions = 0;
        private float m_TimeToNextEmission = 0;
        private int m_NumParticlesToEmit = 0;
        private Vector2 m_Position = new Vector2();
        private Rectangle m_SpriteRect;
        private float m_MinParticleSpeed = 0;
        private float m_MaxParticleSpeed = 0;

        public Vector2 Acceleration = new Vector2();

        public float EmitSpread;
        public float ParticleRotationSpread;
        public float EmitRotation;

        public float MinParticleScale;
        public float MaxParticleScale;

        /// <summary>
        /// Reset makes these white, with alpha 1, 0.5 and 0 for the first, second and third array.
        /// </summary>
        public Vector4[] Colour1 = new Vector4[c_NumColours];
        public Vector4[] Colour2 = new Vector4[c_NumColours];
        public Vector4[] Colour3 = new Vector4[c_NumColours];

        public Level Level { get { return m_Level; } set { m_Level = value; } }

        public float MaxParticleAge { get { return m_MaxParticleAge; } set { m_MaxParticleAge = value; } }
        internal bool Emitting { get { return m_Emitting; } set { m_Emitting = value; } }
        public float RemainingLife { get { return m_RemainingLife; } set { m_RemainingLife = value; } }
        public float TimeBetweenEmissions { get { return m_TimeBetweenEmissions; } set { m_TimeBetweenEmissions = value; } }
        public int NumParticlesToEmit { get { return m_NumParticlesToEmit; } set { m_NumParticlesToEmit = value; } }
        public Vector2 Position { get { return m_Position; } set { m_Position = value; } }
        public Vector2 MaxXOffset { get; set; }
        public Vector2 MaxYOffset { get; set; }
        public Rectangle SpriteRect { get { return m_SpriteRect; } set { m_SpriteRect = value; } }

        /// <summary>
        /// Exact zero is reliable because Update clamps expired life to 0, but an emitter whose
        /// life was never set above zero also reads as dead.
        /// </summary>
        public bool IsDead { get { return m_RemainingLife == 0; } }

        public float MinParticleSpeed { get { return m_MinParticleSpeed; } set { m_MinParticleSpeed = value; } }
        public float MaxParticleSpeed { get { return m_MaxParticleSpeed; } set { m_MaxParticleSpeed = value; } }

        private Random m_Rand = new Random();

        public ParticleEmitter()
        {

        }

        public void Reset()
        {
            m_MaxParticleAge = 0; m_Emitting = true; m_RemainingLife = 0; m_TimeBetweenEmissions = 0; m_TimeToNextEmission = 0;
            m_NumParticlesToEmit = 0; m_Position = new Vector2(); m_MinParticleSpeed = 0; m_MaxParticleSpeed = 0; MinParticleScale = 1; MaxParticleScale = 1;
            // A spread of PI means particles can leave in any direction.
            MaxXOffset = new Vector2(); MaxYOffset = new Vector2(); Acceleration = new Vector2(); EmitRotation = 0; EmitSpread = (float)Math.PI;
            for (int i = 0; i < c_NumColours; ++i)
            {
                Colour1[i] = Colour2[i] = Colour3[i] = new Vector4(1, 1, 1, 1);
                Colour2[i].W = 0.5f;
                Colour3[i].W = 0;
            }
        }

        public void Update(float DeltaTime)
        {
            if (m_Emitting)
            {
                m_TimeToNextEmission -= DeltaTime;

                // The timer starts at 0, so the first emitting Update fires at once. A long
                // DeltaTime still yields only one burst, because the timer is then reset to the
                // full interval.
                if (m_TimeToNextEmission <= 0)
                {
                    for (int i = 0; i < m_NumParticlesToEmit; ++i)
                    {
                        //compute some random vars
                        float Angle = ((float)m_Rand.NextDouble() * 2 * EmitSpread) - EmitSpread;
                        // Angle is uniform in [-EmitSpread, EmitSpread) about EmitRotation, in
                        // radians. For example, spread PI/4 and rotation PI/2 give directions from
                        // PI/4 to 3PI/4.
                        Angle += EmitRotation;

                        float Speed = (float)m_Rand.NextDouble();
                        // A linear blend between the limits: with min 10, max 30 and a draw of
                        // 0.5, the speed is 20.
                        Speed = m_MinParticleSpeed + Speed * (m_MaxParticleSpeed - m_MinParticleSpeed);

                        Vector2 Velocity = Speed * new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle));

                        // The jitter is added after Velocity is built, so it turns the sprite but
                        // not its direction of travel.
                        Angle += (float)m_Rand.NextDouble() * 2 * ParticleRotationSpread - ParticleRotationSpread;

                        float Scale = (float)m_Rand.NextDouble();
                        Scale = MinParticleScale + Scale * (MaxParticleScale - MinParticleScale);

                        // Next(3) returns 0 to 2.
                        int Index = m_Rand.Next(c_NumColours);

                        Vector4 Colour1 = this.Colour1[Index];
                        Vector4 Colour2 = this.Colour2[Index];
                        Vector4 Colour3 = this.Colour3[Index];

                        // Each offset vector is scaled by a draw in [-1, 1), which spreads spawns
                        // over a parallelogram centred on m_Position.
                        Vector2 Position = m_Position + (2 * (float)m_Rand.NextDouble() - 1) * MaxXOffset + (2 * (float)m_Rand.NextDouble() - 1) * MaxYOffset;
                        
                        m_Level.SpawnParticle(m_MaxParticleAge, Velocity, Acceleration, new Vector2(0, 0), Position, m_SpriteRect, Scale, Angle, Colour1, Colour2, Colour3);
                    }

                    //reuse time
                    m_TimeToNextEmission = m_TimeBetweenEmissions;
                }
            }

            //check to see if lifetime left is up
            if(m_RemainingLife > 0)
            {
                // Only positive life counts down, so a zero lifetime never stops emission here.
                m_RemainingLife -= DeltaTime;
                if(m_RemainingLife <= 0)
                {
                    // Clamping an overshoot, such as 0.01 minus 0.016, to zero is what makes
                    // IsDead true.
                    m_RemainingLife = 0;
                    m_Emitting = false;
                }
            }
        }
    }
}
