// Stand-in for Farseer Physics 2.x's joints and springs (FarseerGames.FarseerPhysics.Dynamics.Joints,
// .Dynamics.Springs), written from the game's calls. Joints are velocity constraints solved by
// sequential impulses: BiasFactor is the share of the position error corrected per step, Softness
// adds a compliance proportional to the inverse mass the constraint moves (0 rigid, 1 half as
// stiff); for distance joints that is the mass of the jointed structures on either side.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Base of every joint. A joint whose error passes Breakpoint disables itself and raises Broke
    /// once.
    /// </summary>
    public abstract class Joint : IDisposable
    {
        internal PhysicsSimulator m_Simulator;
        internal bool m_IsDisposed;
        internal bool m_WasActive;
        private bool m_IsBroken;

        /// <summary>
        /// Inverse mass of the structures the joint moves over that of its own two bodies (1 for
        /// a lone pair), set by the simulator each step; scales the softness.
        /// </summary>
        internal float m_LoadScale = 1.0f;

        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public float Breakpoint { get; set; } = float.MaxValue;
        public float Softness { get; set; }
        public float BiasFactor { get; set; } = 0.2f;

        /// <summary>
        /// Kept only; every joint is solved with the simulator's iteration count.
        /// </summary>
        public int Iterations { get; set; } = PhysicsSimulator.Iterations;

        public event EventHandler Broke;

        internal abstract Body BodyA { get; }
        internal abstract Body BodyB { get; }

        /// <summary>
        /// Solved only while enabled, unbroken, undisposed, with live bodies of which one at least
        /// can move.
        /// </summary>
        internal bool IsActiveIn(PhysicsSimulator Simulator)
        {
            if (!Enabled || m_IsDisposed || m_IsBroken) return false;
            if (!BodyA.IsLiveIn(Simulator)) return false;
            if (BodyB == null) return !BodyA.IsStatic;
            return BodyB.IsLiveIn(Simulator) && !(BodyA.IsStatic && BodyB.IsStatic);
        }

        internal abstract void PreStep(float InverseDt);
        internal abstract void Solve();

        /// <summary>
        /// How far the bodies are from what the joint asks (distance or angle).
        /// </summary>
        internal abstract float Error { get; }

        internal void CheckBreak()
        {
            if (Math.Abs(Error) <= Breakpoint) return;
            m_IsBroken = true;
            Enabled = false;
            if (Broke != null) Broke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the joint out of its simulator and marks it for JointList.RemoveDisposed.
        /// </summary>
        public void Dispose()
        {
            m_IsDisposed = true;
            if (m_Simulator != null) m_Simulator.Remove(this);
        }

        /// <summary>
        /// Lambda of a one-dimensional soft constraint with effective inverse mass K.
        /// </summary>
        internal float SoftImpulse(float K, float Bias, float RelativeVelocity, float Accumulated)
        {
            float Gamma = Softness * m_LoadScale * K;
            return (Bias - RelativeVelocity - Gamma * Accumulated) / (K + Gamma);
        }
    }

    /// <summary>
    /// A list of joints that can drop the ones already disposed.
    /// </summary>
    public class JointList : List<Joint>
    {
        public void RemoveDisposed()
        {
            RemoveAll(CurJoint => CurJoint.m_IsDisposed);
        }
    }

    /// <summary>
    /// Holds two body-space anchors at TargetDistance. At a distance of 0 it pins the anchors
    /// together (a revolute pin); otherwise it keeps the distance along the line between them.
    /// </summary>
    public class PinJoint : Joint
    {
        const float kPointDistance = 0.001f;

        private Vector2 m_R1, m_R2, m_Axis;
        private float m_Error, m_Bias, m_K;
        private Vector2 m_PointBias, m_PointImpulse;
        private float m_AxisImpulse;
        private float m_K11, m_K12, m_K22;

        internal PinJoint(Body Body1, Vector2 Anchor1, Body Body2, Vector2 Anchor2)
        {
            this.Body1 = Body1;
            this.Body2 = Body2;
            this.Anchor1 = Anchor1;
            this.Anchor2 = Anchor2;
            TargetDistance = Vector2.Distance(Body1.GetWorldPosition(Anchor1), Body2.GetWorldPosition(Anchor2));
        }

        public Body Body1 { get; private set; }
        public Body Body2 { get; private set; }
        public Vector2 Anchor1 { get; private set; }
        public Vector2 Anchor2 { get; private set; }
        public float TargetDistance { get; set; }

        internal override Body BodyA { get { return Body1; } }
        internal override Body BodyB { get { return Body2; } }
        internal override float Error { get { return m_Error; } }

        private bool IsPoint { get { return TargetDistance < kPointDistance; } }

        internal override void PreStep(float InverseDt)
        {
            m_R1 = PhysicsMath.Rotate(Anchor1, Body1.m_Rotation);
            m_R2 = PhysicsMath.Rotate(Anchor2, Body2.m_Rotation);
            Vector2 Delta = (Body2.m_Position + m_R2) - (Body1.m_Position + m_R1);
            float Length = Delta.Length();
            float Im = Body1.InverseMass + Body2.InverseMass;
            float Ii1 = Body1.InverseMomentOfInertia, Ii2 = Body2.InverseMomentOfInertia;
            if (!m_WasActive)
            {
                // Last step's impulse only warm-starts a joint that was solved last step.
                m_PointImpulse = Vector2.Zero;
                m_AxisImpulse = 0.0f;
            }

            if (IsPoint)
            {
                m_Error = Length;
                m_K11 = Im + Ii1 * m_R1.Y * m_R1.Y + Ii2 * m_R2.Y * m_R2.Y;
                m_K12 = -Ii1 * m_R1.X * m_R1.Y - Ii2 * m_R2.X * m_R2.Y;
                m_K22 = Im + Ii1 * m_R1.X * m_R1.X + Ii2 * m_R2.X * m_R2.X;
                m_PointBias = -BiasFactor * InverseDt * Delta;
                m_AxisImpulse = 0.0f;
                Apply(m_PointImpulse);
            }
            else
            {
                m_Error = Length - TargetDistance;
                m_Axis = Length > 1e-6f ? Delta / Length : Vector2.UnitY;
                float Rn1 = PhysicsMath.Cross(m_R1, m_Axis), Rn2 = PhysicsMath.Cross(m_R2, m_Axis);
                m_K = Im + Ii1 * Rn1 * Rn1 + Ii2 * Rn2 * Rn2;
                m_Bias = -BiasFactor * InverseDt * m_Error;
                m_PointImpulse = Vector2.Zero;
                Apply(m_AxisImpulse * m_Axis);
            }
        }

        internal override void Solve()
        {
            Vector2 RelativeVelocity = Body2.VelocityAtArm(m_R2) - Body1.VelocityAtArm(m_R1);
            if (IsPoint)
            {
                // Solves the 2x2 system (K + gamma) P = bias - v - gamma * accumulated.
                float Gamma = Softness * m_LoadScale * 0.5f * (m_K11 + m_K22);
                Vector2 Rhs = m_PointBias - RelativeVelocity - Gamma * m_PointImpulse;
                float A = m_K11 + Gamma, B = m_K12, D = m_K22 + Gamma;
                float Det = A * D - B * B;
                if (Det == 0.0f) return;
                Vector2 Impulse = new Vector2(D * Rhs.X - B * Rhs.Y, A * Rhs.Y - B * Rhs.X) / Det;
                m_PointImpulse += Impulse;
                Apply(Impulse);
            }
            else
            {
                if (m_K == 0.0f) return;
                float Lambda = SoftImpulse(m_K, m_Bias, Vector2.Dot(RelativeVelocity, m_Axis), m_AxisImpulse);
                m_AxisImpulse += Lambda;
                Apply(Lambda * m_Axis);
            }
        }

        private void Apply(Vector2 Impulse)
        {
            Body1.ApplyImpulseAt(-Impulse, m_R1);
            Body2.ApplyImpulseAt(Impulse, m_R2);
        }
    }

    /// <summary>
    /// Keeps the distance between two body-space anchors within [Min, Max].
    /// </summary>
    public class SliderJoint : Joint
    {
        private Vector2 m_R1, m_R2, m_Axis;
        private float m_Error, m_Bias, m_K, m_Impulse;

        internal SliderJoint(Body Body1, Vector2 Anchor1, Body Body2, Vector2 Anchor2, float Min, float Max)
        {
            this.Body1 = Body1;
            this.Body2 = Body2;
            this.Anchor1 = Anchor1;
            this.Anchor2 = Anchor2;
            this.Min = Min;
            this.Max = Max;
        }

        internal Body Body1 { get; private set; }
        internal Body Body2 { get; private set; }
        internal Vector2 Anchor1 { get; private set; }
        internal Vector2 Anchor2 { get; private set; }
        public float Min { get; set; }
        internal float Max { get; set; }

        internal override Body BodyA { get { return Body1; } }
        internal override Body BodyB { get { return Body2; } }
        internal override float Error { get { return m_Error; } }

        internal override void PreStep(float InverseDt)
        {
            m_R1 = PhysicsMath.Rotate(Anchor1, Body1.m_Rotation);
            m_R2 = PhysicsMath.Rotate(Anchor2, Body2.m_Rotation);
            Vector2 Delta = (Body2.m_Position + m_R2) - (Body1.m_Position + m_R1);
            float Length = Delta.Length();
            m_Axis = Length > 1e-6f ? Delta / Length : Vector2.UnitY;
            m_Error = Length < Min ? Length - Min : (Length > Max ? Length - Max : 0.0f);
            float Rn1 = PhysicsMath.Cross(m_R1, m_Axis), Rn2 = PhysicsMath.Cross(m_R2, m_Axis);
            m_K = Body1.InverseMass + Body2.InverseMass + Body1.InverseMomentOfInertia * Rn1 * Rn1 + Body2.InverseMomentOfInertia * Rn2 * Rn2;
            m_Bias = -BiasFactor * InverseDt * m_Error;
            m_Impulse = 0.0f;
        }

        internal override void Solve()
        {
            if (m_Error == 0.0f || m_K == 0.0f) return;
            float Velocity = Vector2.Dot(Body2.VelocityAtArm(m_R2) - Body1.VelocityAtArm(m_R1), m_Axis);
            float Old = m_Impulse;
            m_Impulse += SoftImpulse(m_K, m_Bias, Velocity, m_Impulse);
            // Below Min it may only push the anchors apart, above Max only pull them together.
            m_Impulse = m_Error < 0.0f ? Math.Max(m_Impulse, 0.0f) : Math.Min(m_Impulse, 0.0f);
            Vector2 Impulse = (m_Impulse - Old) * m_Axis;
            Body1.ApplyImpulseAt(-Impulse, m_R1);
            Body2.ApplyImpulseAt(Impulse, m_R2);
        }
    }

    /// <summary>
    /// Keeps Body2's rotation minus Body1's within [LowerLimit, UpperLimit].
    /// </summary>
    public class AngleLimitJoint : Joint
    {
        private float m_Error, m_Bias, m_K, m_Impulse;

        internal AngleLimitJoint(Body Body1, Body Body2, float LowerLimit, float UpperLimit)
        {
            this.Body1 = Body1;
            this.Body2 = Body2;
            this.LowerLimit = LowerLimit;
            this.UpperLimit = UpperLimit;
        }

        internal Body Body1 { get; private set; }
        internal Body Body2 { get; private set; }
        internal float LowerLimit { get; private set; }
        internal float UpperLimit { get; private set; }

        internal override Body BodyA { get { return Body1; } }
        internal override Body BodyB { get { return Body2; } }
        internal override float Error { get { return m_Error; } }

        internal override void PreStep(float InverseDt)
        {
            float Relative = Body2.m_Rotation - Body1.m_Rotation;
            m_Error = Relative < LowerLimit ? Relative - LowerLimit : (Relative > UpperLimit ? Relative - UpperLimit : 0.0f);
            m_K = Body1.InverseMomentOfInertia + Body2.InverseMomentOfInertia;
            m_Bias = -BiasFactor * InverseDt * m_Error;
            m_Impulse = 0.0f;
        }

        internal override void Solve()
        {
            if (m_Error == 0.0f || m_K == 0.0f) return;
            float Old = m_Impulse;
            m_Impulse += SoftImpulse(m_K, m_Bias, Body2.m_AngularVelocity - Body1.m_AngularVelocity, m_Impulse);
            m_Impulse = m_Error < 0.0f ? Math.Max(m_Impulse, 0.0f) : Math.Min(m_Impulse, 0.0f);
            float Impulse = m_Impulse - Old;
            Body1.m_AngularVelocity -= Body1.InverseMomentOfInertia * Impulse;
            Body2.m_AngularVelocity += Body2.InverseMomentOfInertia * Impulse;
        }
    }

    /// <summary>
    /// Holds one body at the angle it had when the joint was made.
    /// </summary>
    public class FixedAngleJoint : Joint
    {
        private float m_Error, m_Bias, m_Impulse;

        internal FixedAngleJoint(Body Body)
        {
            this.Body = Body;
            TargetAngle = Body.Rotation;
        }

        internal Body Body { get; private set; }
        internal float TargetAngle { get; private set; }

        internal override Body BodyA { get { return Body; } }
        internal override Body BodyB { get { return null; } }
        internal override float Error { get { return m_Error; } }

        internal override void PreStep(float InverseDt)
        {
            m_Error = Body.m_Rotation - TargetAngle;
            m_Bias = -BiasFactor * InverseDt * m_Error;
            m_Impulse = 0.0f;
        }

        internal override void Solve()
        {
            float K = Body.InverseMomentOfInertia;
            if (K == 0.0f) return;
            float Lambda = SoftImpulse(K, m_Bias, Body.m_AngularVelocity, m_Impulse);
            m_Impulse += Lambda;
            Body.m_AngularVelocity += K * Lambda;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Springs
{
    /// <summary>
    /// A Hooke spring between two body-space attach points, with damping along its axis.
    /// </summary>
    public class LinearSpring
    {
        internal PhysicsSimulator m_Simulator;

        internal LinearSpring(Body Body1, Vector2 AttachPoint1, Body Body2, Vector2 AttachPoint2, float SpringConstant, float DampingConstant)
        {
            this.Body1 = Body1;
            this.Body2 = Body2;
            this.AttachPoint1 = AttachPoint1;
            this.AttachPoint2 = AttachPoint2;
            this.SpringConstant = SpringConstant;
            this.DampingConstant = DampingConstant;
            RestLength = Vector2.Distance(Body1.GetWorldPosition(AttachPoint1), Body2.GetWorldPosition(AttachPoint2));
        }

        public Body Body1 { get; private set; }
        public Body Body2 { get; private set; }
        public Vector2 AttachPoint1 { get; private set; }
        public Vector2 AttachPoint2 { get; private set; }
        public float SpringConstant { get; set; }
        public float DampingConstant { get; set; }
        public float RestLength { get; set; }

        /// <summary>
        /// Adds the spring's force to both bodies for the coming step.
        /// </summary>
        internal void ApplyForce(PhysicsSimulator Simulator)
        {
            if (!Body1.IsLiveIn(Simulator) || !Body2.IsLiveIn(Simulator)) return;
            Vector2 R1 = PhysicsMath.Rotate(AttachPoint1, Body1.m_Rotation);
            Vector2 R2 = PhysicsMath.Rotate(AttachPoint2, Body2.m_Rotation);
            Vector2 Delta = (Body2.m_Position + R2) - (Body1.m_Position + R1);
            float Length = Delta.Length();
            if (Length < 1e-6f) return;
            Vector2 Axis = Delta / Length;
            float Velocity = Vector2.Dot(Body2.VelocityAtArm(R2) - Body1.VelocityAtArm(R1), Axis);
            Vector2 Force = (SpringConstant * (Length - RestLength) + DampingConstant * Velocity) * Axis;
            Body1.ApplyForceAtWorldPoint(Force, Body1.m_Position + R1);
            Body2.ApplyForceAtWorldPoint(-Force, Body2.m_Position + R2);
        }
    }
}
