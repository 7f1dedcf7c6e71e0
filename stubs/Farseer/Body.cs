// Stand-in for Farseer Physics 2.x's rigid body and chain container
// (FarseerGames.FarseerPhysics.Dynamics.Body, Path), written from the game's calls.
// Y is up, angles are radians counter-clockwise, time is seconds.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body. Its origin is its centre of mass; geoms hang off it in body space.
    /// </summary>
    public class Body : IDisposable
    {
        internal PhysicsSimulator m_Simulator;
        internal Vector2 m_Position;
        internal float m_Rotation;
        internal Vector2 m_LinearVelocity;
        internal float m_AngularVelocity;
        internal Vector2 m_Force;
        internal float m_Torque;
        private float m_Mass = 1.0f;
        private float m_MomentOfInertia = 1.0f;
        private bool m_IsStatic;

        /// <summary>
        /// A body of mass 1 that only anchors template geoms.
        /// </summary>
        public Body()
        {
        }

        internal Body(float Mass, float MomentOfInertia)
        {
            m_Mass = Mass;
            m_MomentOfInertia = MomentOfInertia;
        }

        /// <summary>
        /// World position of the origin; setting it teleports the body and its geoms.
        /// </summary>
        public Vector2 Position { get { return m_Position; } set { m_Position = value; } }

        /// <summary>
        /// Angle in radians; never wrapped, so it is also the total rotation.
        /// </summary>
        public float Rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        public float TotalRotation { get { return m_Rotation; } }

        public Vector2 LinearVelocity { get { return m_LinearVelocity; } set { m_LinearVelocity = value; } }
        public float AngularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        /// <summary>
        /// The mass given at creation, kept while the body is static.
        /// </summary>
        public float Mass { get { return m_Mass; } }

        public object Tag { get; set; }

        /// <summary>
        /// A static body does not move by itself and counts as infinitely heavy; setting Position
        /// still moves it.
        /// </summary>
        public bool IsStatic
        {
            get { return m_IsStatic; }
            set
            {
                m_IsStatic = value;
                if (value) StopIfStatic();
            }
        }

        /// <summary>
        /// A disabled body is frozen: no integration, no collisions, its joints rest.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool IgnoreGravity { get; set; }

        /// <summary>
        /// Drag force per unit of velocity (F = -k v), applied implicitly so large values stay
        /// stable.
        /// </summary>
        public float LinearDragCoefficient { get; set; } = 0.001f;
        public float RotationalDragCoefficient { get; set; } = 0.001f;

        /// <summary>
        /// Sleep settings; bodies never sleep here, so they are only kept.
        /// </summary>
        public bool IsAutoIdle { get; set; }
        public float MinimumVelocity { get; set; }
        public float IdleTime { get; set; }

        public bool IsDisposed { get; private set; }

        public Vector2 XVectorInWorldCoordinates
        {
            get { return PhysicsMath.Rotate(Vector2.UnitX, m_Rotation); }
        }

        public Vector2 YVectorInWorldCoordinates
        {
            get { return PhysicsMath.Rotate(Vector2.UnitY, m_Rotation); }
        }

        /// <summary>
        /// A static body never moves by itself, so it has no velocity to hand on in contacts.
        /// </summary>
        internal void StopIfStatic()
        {
            if (!m_IsStatic) return;
            m_LinearVelocity = Vector2.Zero;
            m_AngularVelocity = 0.0f;
        }

        internal float InverseMass
        {
            get { return (m_IsStatic || m_Mass <= 0.0f) ? 0.0f : 1.0f / m_Mass; }
        }

        internal float InverseMomentOfInertia
        {
            get { return (m_IsStatic || m_MomentOfInertia <= 0.0f) ? 0.0f : 1.0f / m_MomentOfInertia; }
        }

        /// <summary>
        /// True while the body takes part in the given simulator's steps.
        /// </summary>
        internal bool IsLiveIn(PhysicsSimulator Simulator)
        {
            return m_Simulator == Simulator && Enabled && !IsDisposed;
        }

        /// <summary>
        /// Changes the velocity by Impulse / Mass at once; static bodies ignore it.
        /// </summary>
        public void ApplyImpulse(Vector2 Impulse)
        {
            m_LinearVelocity += Impulse * InverseMass;
        }

        /// <summary>
        /// Adds a force at the centre of mass for the next step only.
        /// </summary>
        public void ApplyForce(Vector2 Force)
        {
            m_Force += Force;
        }

        public void ApplyForceAtWorldPoint(Vector2 Force, Vector2 Point)
        {
            m_Force += Force;
            m_Torque += PhysicsMath.Cross(Point - m_Position, Force);
        }

        internal void ApplyImpulseAt(Vector2 Impulse, Vector2 Arm)
        {
            m_LinearVelocity += Impulse * InverseMass;
            m_AngularVelocity += InverseMomentOfInertia * PhysicsMath.Cross(Arm, Impulse);
        }

        public Vector2 GetWorldPosition(Vector2 LocalPosition)
        {
            return m_Position + PhysicsMath.Rotate(LocalPosition, m_Rotation);
        }

        public Vector2 GetLocalPosition(Vector2 WorldPosition)
        {
            return PhysicsMath.Rotate(WorldPosition - m_Position, -m_Rotation);
        }

        public void GetVelocityAtWorldPoint(ref Vector2 WorldPoint, out Vector2 Velocity)
        {
            Velocity = VelocityAtArm(WorldPoint - m_Position);
        }

        internal Vector2 VelocityAtArm(Vector2 Arm)
        {
            return m_LinearVelocity + PhysicsMath.Cross(m_AngularVelocity, Arm);
        }

        /// <summary>
        /// Takes the body out of its simulator; joints and geoms on it are skipped from then on.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            if (m_Simulator != null) m_Simulator.Remove(this);
        }
    }

    /// <summary>
    /// A chain of bodies joined by joints or springs, as ComplexFactory builds it, plus the bodies
    /// and body-space anchors its ends are pinned to.
    /// </summary>
    public class Path
    {
        public List<Body> Bodies { get; } = new List<Body>();
        public JointList Joints { get; } = new JointList();
        public List<LinearSpring> Springs { get; } = new List<LinearSpring>();

        public Body ConnectedBody1 { get; set; }
        public Body ConnectedBody2 { get; set; }
        public Vector2 ConnectedBody1Anchor { get; set; }
        public Vector2 ConnectedBody2Anchor { get; set; }

        /// <summary>
        /// Takes every body, joint and spring of the chain out of the simulator.
        /// </summary>
        public void RemoveFromPhysicsSimulator(PhysicsSimulator Simulator)
        {
            foreach (Body CurBody in Bodies) Simulator.Remove(CurBody);
            foreach (Joint CurJoint in Joints) Simulator.Remove(CurJoint);
            foreach (LinearSpring CurSpring in Springs) Simulator.Remove(CurSpring);
        }
    }
}
