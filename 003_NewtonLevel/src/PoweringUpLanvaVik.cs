/*
 * Animates one powerup through three timed phases before it becomes usable. Each Update advances a
 * normalized timer from 0 toward 1 at a rate set by the current phase's duration constant, then
 * resets it and moves to the next state. Update has no case for ReadyToUse, so once reached it
 * stays there.
 */
using System;
using Microsoft.Xna.Framework;

namespace NewtonLevel
{
    public class PoweringUpLanvaVik
    {
        public enum LanvaVikPowerupType
        {
            IncreaseFreshnessRadius,
            PowerupKineticBlaster,
        }

        public enum State
        {
            MovingFromHud,
            ShowingOnScreen,
            GoingToTarget,
            ReadyToUse
        }

        /// <summary>
        /// Phase durations in seconds; together they need 2.0 seconds of accumulated DeltaTime.
        /// </summary>
        public const float kPowerUpTime1 = 0.5f;
        public const float kShowTime = 1.0f;
        public const float kPowerUpTime2 = 0.5f;

        private LanvaVikPowerupType m_Type;
        private float m_Timer;
        private State m_State;
        private Vector2 m_TargetPos;

        public LanvaVikPowerupType Type { get { return m_Type; } }
        public float Timer { get { return m_Timer; } }
        public State CurrentState { get { return m_State; } }
        public Vector2 TargetPosition { get { return m_TargetPos; } }

        /// <summary>
        /// The state starts at MovingFromHud and the timer at zero, since fields default to the
        /// enum's first member and 0.
        /// </summary>
        public PoweringUpLanvaVik(LanvaVikPowerupType Type, Vector2 TargetPos)
        {
            m_Type = Type;
            m_TargetPos = TargetPos;
        }

        public void Update(float DeltaTime)
        {
            switch (m_State)
            {
                case State.MovingFromHud:
                    // Dividing by the duration normalizes progress: DeltaTime 0.1 adds 0.2 here,
                    // so five such frames finish this phase.
                    m_Timer += DeltaTime * (1.0f / kPowerUpTime1);
                    if (m_Timer >= 1.0f)
                    {
                        // Any overshoot past 1 is dropped, not carried into the next phase.
                        m_Timer = 0.0f;
                        m_State = State.ShowingOnScreen;
                    }
                    break;
                case State.ShowingOnScreen:
                    m_Timer += DeltaTime * (1.0f / kShowTime);
                    if (m_Timer >= 1.0f)
                    {
                        m_Timer = 0.0f;
                        m_State = State.GoingToTarget;
                    }
                    break;
                case State.GoingToTarget:
                    m_Timer += DeltaTime * (1.0f / kPowerUpTime2);
                    if (m_Timer >= 1.0f)
                    {
                        m_Timer = 0.0f;
                        m_State = State.ReadyToUse;
                    }
                    break;
            }
        }
    }
}
