// Stand-in for Farseer Physics 2.x's world (FarseerGames.FarseerPhysics.PhysicsSimulator), written
// from the game's calls. Each Update(dt) applies springs, forces, gravity and drag, finds touching
// geom pairs (box sweep, filters, broad-phase events, separating-axis contacts, collision events),
// solves contacts and joints by sequential impulses, moves the bodies and breaks overstrained
// joints. The lists may change during a step (collision events, Broke handlers): the step works on
// copies, skips what was removed meanwhile and takes in new bodies and geoms from the next step.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        const int kIterations = 10;
        /// <summary>
        /// Joints are solved this many times in each iteration: a chain of light links holding a
        /// body about a hundred times heavier (a rope and its load) needs some forty passes to
        /// settle, and bounces ever higher with ten.
        /// </summary>
        const int kJointPasses = 4;
        /// <summary>
        /// Share of contact penetration beyond kAllowedPenetration pushed out per step.
        /// </summary>
        const float kContactBiasFactor = 0.2f;
        const float kAllowedPenetration = 0.1f;
        /// <summary>
        /// Approach speed below which contacts do not bounce, so resting bodies stay put.
        /// </summary>
        const float kRestitutionThreshold = 4.0f;
        /// <summary>
        /// A new contact this close to one of the last step reuses its impulses.
        /// </summary>
        const float kWarmStartDistance = 1.0f;

        private readonly Dictionary<long, Arbiter> m_Arbiters = new Dictionary<long, Arbiter>();

        public PhysicsSimulator(Vector2 Gravity)
        {
            this.Gravity = Gravity;
        }

        public Vector2 Gravity { get; set; }

        public List<Body> BodyList { get; } = new List<Body>();
        public List<Geom> GeomList { get; } = new List<Geom>();
        public JointList JointList { get; } = new JointList();
        public List<LinearSpring> SpringList { get; } = new List<LinearSpring>();

        /// <summary>
        /// Solver iterations per step.
        /// </summary>
        public static int Iterations { get { return kIterations; } }

        public static NarrowPhaseCollider NarrowPhaseCollider { get { return NarrowPhaseCollider.SAT; } }

        // Adding twice is harmless; disposed items are not added.
        public void Add(Body Body)
        {
            if (Body.m_Simulator == this || Body.IsDisposed) return;
            Body.m_Simulator = this;
            BodyList.Add(Body);
        }

        public void Add(Geom Geom)
        {
            if (Geom.m_Simulator == this || Geom.IsDisposed) return;
            Geom.m_Simulator = this;
            GeomList.Add(Geom);
        }

        public void Add(Joint Joint)
        {
            if (Joint.m_Simulator == this || Joint.m_IsDisposed) return;
            Joint.m_Simulator = this;
            JointList.Add(Joint);
        }

        public void Add(LinearSpring Spring)
        {
            if (Spring.m_Simulator == this) return;
            Spring.m_Simulator = this;
            SpringList.Add(Spring);
        }

        public void Remove(Body Body)
        {
            if (Body.m_Simulator != this) return;
            Body.m_Simulator = null;
            BodyList.Remove(Body);
        }

        public void Remove(Geom Geom)
        {
            if (Geom.m_Simulator != this) return;
            Geom.m_Simulator = null;
            GeomList.Remove(Geom);
        }

        public void Remove(Joint Joint)
        {
            if (Joint.m_Simulator != this) return;
            Joint.m_Simulator = null;
            JointList.Remove(Joint);
        }

        public void Remove(LinearSpring Spring)
        {
            if (Spring.m_Simulator != this) return;
            Spring.m_Simulator = null;
            SpringList.Remove(Spring);
        }

        /// <summary>
        /// Advances the world by DeltaTime seconds; 0 (paused) only drops the pending forces.
        /// </summary>
        public void Update(float DeltaTime)
        {
            Body[] Bodies = BodyList.ToArray();
            if (DeltaTime <= 0.0f)
            {
                foreach (Body CurBody in Bodies) ClearForces(CurBody);
                return;
            }
            float InverseDt = 1.0f / DeltaTime;

            foreach (LinearSpring Spring in SpringList.ToArray()) Spring.ApplyForce(this);

            foreach (Body CurBody in Bodies)
            {
                if (CurBody.IsLiveIn(this) && !CurBody.IsStatic)
                {
                    float InverseMass = CurBody.InverseMass, InverseInertia = CurBody.InverseMomentOfInertia;
                    Vector2 Acceleration = CurBody.m_Force * InverseMass + (CurBody.IgnoreGravity ? Vector2.Zero : Gravity);
                    CurBody.m_LinearVelocity += Acceleration * DeltaTime;
                    CurBody.m_AngularVelocity += CurBody.m_Torque * InverseInertia * DeltaTime;
                    // Drag applied implicitly: stable for any coefficient.
                    CurBody.m_LinearVelocity /= 1.0f + CurBody.LinearDragCoefficient * InverseMass * DeltaTime;
                    CurBody.m_AngularVelocity /= 1.0f + CurBody.RotationalDragCoefficient * InverseInertia * DeltaTime;
                }
                CurBody.StopIfStatic();
                ClearForces(CurBody);
            }

            List<Arbiter> Arbiters = FindContacts();

            List<Joint> Joints = new List<Joint>();
            foreach (Joint CurJoint in JointList.ToArray())
            {
                bool Active = CurJoint.m_Simulator == this && CurJoint.IsActiveIn(this);
                if (Active)
                {
                    CurJoint.PreStep(InverseDt);
                    Joints.Add(CurJoint);
                }
                CurJoint.m_WasActive = Active;
            }
            MeasureLoads(Joints);
            foreach (Arbiter CurArbiter in Arbiters) CurArbiter.PreStep(InverseDt);

            for (int i = 0; i < kIterations; i++)
            {
                foreach (Arbiter CurArbiter in Arbiters) CurArbiter.Solve();
                for (int Pass = 0; Pass < kJointPasses; Pass++)
                {
                    foreach (Joint CurJoint in Joints) CurJoint.Solve();
                }
            }

            foreach (Body CurBody in Bodies)
            {
                if (CurBody.IsLiveIn(this) && !CurBody.IsStatic)
                {
                    CurBody.m_Position += CurBody.m_LinearVelocity * DeltaTime;
                    CurBody.m_Rotation += CurBody.m_AngularVelocity * DeltaTime;
                }
            }

            foreach (Joint CurJoint in Joints) CurJoint.CheckBreak();
        }

        /// <summary>
        /// A distance joint inside a jointed structure moves more than its own two bodies: a rope
        /// link holding a load from a block moves the load. Each soft distance joint finds the
        /// dynamic mass it reaches through the other joints on either side (a side that reaches a
        /// static body cannot move) and scales its softness by that pair of masses' inverse over
        /// its own bodies'. Angle joints keep their bodies' own inertia.
        /// </summary>
        private static void MeasureLoads(List<Joint> Joints)
        {
            Dictionary<Body, List<Joint>> Links = null;
            foreach (Joint CurJoint in Joints)
            {
                CurJoint.m_LoadScale = 1.0f;
                if (CurJoint.Softness == 0.0f || !(CurJoint is PinJoint || CurJoint is SliderJoint)) continue;
                float Own = CurJoint.BodyA.InverseMass + CurJoint.BodyB.InverseMass;
                if (Own == 0.0f) continue;
                if (Links == null)
                {
                    Links = new Dictionary<Body, List<Joint>>();
                    foreach (Joint Link in Joints)
                    {
                        AddLink(Links, Link.BodyA, Link);
                        AddLink(Links, Link.BodyB, Link);
                    }
                }
                CurJoint.m_LoadScale = (SideInverseMass(Links, CurJoint.BodyA, CurJoint) + SideInverseMass(Links, CurJoint.BodyB, CurJoint)) / Own;
            }
        }

        private static void AddLink(Dictionary<Body, List<Joint>> Links, Body Body, Joint Link)
        {
            List<Joint> BodyLinks;
            if (Body == null) return;
            if (!Links.TryGetValue(Body, out BodyLinks)) Links[Body] = BodyLinks = new List<Joint>();
            BodyLinks.Add(Link);
        }

        /// <summary>
        /// The inverse of the dynamic mass reached from Start through joints other than Skip, or 0
        /// once a static body is reached.
        /// </summary>
        private static float SideInverseMass(Dictionary<Body, List<Joint>> Links, Body Start, Joint Skip)
        {
            HashSet<Body> Seen = new HashSet<Body> { Start };
            Queue<Body> Open = new Queue<Body>(Seen);
            float Mass = 0.0f;
            while (Open.Count > 0)
            {
                Body CurBody = Open.Dequeue();
                if (CurBody.InverseMass == 0.0f) return 0.0f;
                Mass += 1.0f / CurBody.InverseMass;
                foreach (Joint CurJoint in Links[CurBody])
                {
                    Body Other = CurJoint.BodyA == CurBody ? CurJoint.BodyB : CurJoint.BodyA;
                    if (CurJoint != Skip && Other != null && Seen.Add(Other)) Open.Enqueue(Other);
                }
            }
            return 1.0f / Mass;
        }

        private static void ClearForces(Body Body)
        {
            Body.m_Force = Vector2.Zero;
            Body.m_Torque = 0.0f;
        }

        /// <summary>
        /// Filters before any event: other bodies, not both static, no shared non-zero group,
        /// and each geom's CollidesWith holding the other's categories.
        /// </summary>
        private static bool CanCollide(Geom A, Geom B)
        {
            if (A.Body == B.Body || (A.Body.IsStatic && B.Body.IsStatic)) return false;
            if (A.CollisionGroup != 0 && A.CollisionGroup == B.CollisionGroup) return false;
            return (A.CollidesWith & B.CollisionCategories) != 0 && (B.CollidesWith & A.CollisionCategories) != 0;
        }

        /// <summary>
        /// Finds this step's touching pairs, raises their events and returns the pairs to push
        /// apart.
        /// </summary>
        private List<Arbiter> FindContacts()
        {
            List<Geom> Geoms = new List<Geom>();
            foreach (Geom CurGeom in GeomList)
            {
                if (!CurGeom.IsDisposed && CurGeom.Body.IsLiveIn(this))
                {
                    CurGeom.Update();
                    Geoms.Add(CurGeom);
                }
            }
            Geoms.Sort((A, B) => A.AABB.Min.X.CompareTo(B.AABB.Min.X));

            List<Arbiter> Result = new List<Arbiter>();
            HashSet<long> Touching = new HashSet<long>();
            for (int i = 0; i < Geoms.Count; i++)
            {
                for (int j = i + 1; j < Geoms.Count && Geoms[j].AABB.Min.X <= Geoms[i].AABB.Max.X; j++)
                {
                    // The lower id comes first so a pair keeps its key from step to step.
                    Geom A = Geoms[i].m_Id < Geoms[j].m_Id ? Geoms[i] : Geoms[j];
                    Geom B = A == Geoms[i] ? Geoms[j] : Geoms[i];
                    if (!A.AABB.Overlaps(B.AABB) || !CanCollide(A, B)) continue;
                    if (!(A.RaiseBroadphaseCollision(B) & B.RaiseBroadphaseCollision(A))) continue;

                    ContactList Contacts = new ContactList();
                    if (SAT.FindContacts(A.WorldVertices, B.WorldVertices, Contacts, Math.Min(A.MaxContactsToDetect, B.MaxContactsToDetect)) == 0) continue;

                    // Each handler sees its own geom first and normals pointing into it.
                    bool Respond = A.CollisionResponseEnabled && B.CollisionResponseEnabled;
                    if (A.HasCollisionHandler) Respond &= A.RaiseCollision(B, Contacts);
                    if (B.HasCollisionHandler) Respond &= B.RaiseCollision(A, Flipped(Contacts));
                    if (!Respond || A.IsDisposed || B.IsDisposed || !A.Body.IsLiveIn(this) || !B.Body.IsLiveIn(this)) continue;

                    long Key = ((long)A.m_Id << 32) | (uint)B.m_Id;
                    Arbiter CurArbiter;
                    if (!m_Arbiters.TryGetValue(Key, out CurArbiter))
                    {
                        CurArbiter = new Arbiter(A, B);
                        m_Arbiters[Key] = CurArbiter;
                    }
                    CurArbiter.Update(Contacts);
                    Touching.Add(Key);
                    Result.Add(CurArbiter);
                }
            }

            List<long> Stale = new List<long>();
            foreach (long Key in m_Arbiters.Keys) if (!Touching.Contains(Key)) Stale.Add(Key);
            foreach (long Key in Stale) m_Arbiters.Remove(Key);
            return Result;
        }

        private static ContactList Flipped(ContactList Contacts)
        {
            ContactList Result = new ContactList();
            foreach (Contact CurContact in Contacts)
            {
                Result.Add(new Contact { Position = CurContact.Position, Normal = -CurContact.Normal, Separation = CurContact.Separation });
            }
            return Result;
        }

        /// <summary>
        /// The contact points of a touching pair and their accumulated impulses.
        /// </summary>
        private class Arbiter
        {
            private class Point
            {
                public Vector2 Position, Normal, Tangent, ArmA, ArmB;
                public float Separation, RnA, RnB, MassNormal, MassTangent, Bias, NormalImpulse, TangentImpulse;
            }

            private readonly Geom m_GeomA, m_GeomB;
            private List<Point> m_Points = new List<Point>();
            private float m_Friction, m_Restitution;
            /// <summary>
            /// Two-point contacts with a well-conditioned normal mass matrix K are solved as a block.
            /// </summary>
            private bool m_IsBlock;
            private float m_K11, m_K12, m_K22;

            public Arbiter(Geom GeomA, Geom GeomB)
            {
                m_GeomA = GeomA;
                m_GeomB = GeomB;
            }

            /// <summary>
            /// Takes this step's contacts, keeping the impulses of those close to last step's.
            /// </summary>
            public void Update(ContactList Contacts)
            {
                List<Point> Points = new List<Point>();
                foreach (Contact CurContact in Contacts)
                {
                    Point NewPoint = new Point { Position = CurContact.Position, Normal = CurContact.Normal, Separation = CurContact.Separation };
                    foreach (Point OldPoint in m_Points)
                    {
                        if (Vector2.DistanceSquared(OldPoint.Position, NewPoint.Position) < kWarmStartDistance * kWarmStartDistance)
                        {
                            NewPoint.NormalImpulse = OldPoint.NormalImpulse;
                            NewPoint.TangentImpulse = OldPoint.TangentImpulse;
                            break;
                        }
                    }
                    Points.Add(NewPoint);
                }
                m_Points = Points;
            }

            public void PreStep(float InverseDt)
            {
                Body BodyA = m_GeomA.Body, BodyB = m_GeomB.Body;
                m_Friction = Math.Max(0.0f, 0.5f * (m_GeomA.FrictionCoefficient + m_GeomB.FrictionCoefficient));
                m_Restitution = Math.Max(0.0f, 0.5f * (m_GeomA.RestitutionCoefficient + m_GeomB.RestitutionCoefficient));
                float Im = BodyA.InverseMass + BodyB.InverseMass;
                float IiA = BodyA.InverseMomentOfInertia, IiB = BodyB.InverseMomentOfInertia;
                foreach (Point P in m_Points)
                {
                    P.ArmA = P.Position - BodyA.m_Position;
                    P.ArmB = P.Position - BodyB.m_Position;
                    P.Tangent = new Vector2(-P.Normal.Y, P.Normal.X);
                    float RnA = P.RnA = PhysicsMath.Cross(P.ArmA, P.Normal), RnB = P.RnB = PhysicsMath.Cross(P.ArmB, P.Normal);
                    float RtA = PhysicsMath.Cross(P.ArmA, P.Tangent), RtB = PhysicsMath.Cross(P.ArmB, P.Tangent);
                    P.MassNormal = 1.0f / (Im + IiA * RnA * RnA + IiB * RnB * RnB);
                    P.MassTangent = 1.0f / (Im + IiA * RtA * RtA + IiB * RtB * RtB);

                    P.Bias = kContactBiasFactor * InverseDt * Math.Max(0.0f, -P.Separation - kAllowedPenetration);
                    float ApproachSpeed = Vector2.Dot(BodyA.VelocityAtArm(P.ArmA) - BodyB.VelocityAtArm(P.ArmB), P.Normal);
                    if (ApproachSpeed < -kRestitutionThreshold) P.Bias = Math.Max(P.Bias, -m_Restitution * ApproachSpeed);

                    Apply(P, P.NormalImpulse * P.Normal + P.TangentImpulse * P.Tangent);
                }

                m_IsBlock = m_Points.Count == 2;
                if (m_IsBlock)
                {
                    Point P1 = m_Points[0], P2 = m_Points[1];
                    m_K11 = 1.0f / P1.MassNormal;
                    m_K22 = 1.0f / P2.MassNormal;
                    m_K12 = Im + IiA * P1.RnA * P2.RnA + IiB * P1.RnB * P2.RnB;
                    m_IsBlock = m_K11 * m_K11 < 1000.0f * (m_K11 * m_K22 - m_K12 * m_K12);
                }
            }

            public void Solve()
            {
                foreach (Point P in m_Points)
                {
                    float MaxFriction = m_Friction * P.NormalImpulse;
                    float Old = P.TangentImpulse;
                    P.TangentImpulse = MathHelper.Clamp(Old - P.MassTangent * Vector2.Dot(RelativeVelocity(P), P.Tangent), -MaxFriction, MaxFriction);
                    Apply(P, (P.TangentImpulse - Old) * P.Tangent);
                }
                if (m_IsBlock)
                {
                    SolveBlock();
                    return;
                }
                foreach (Point P in m_Points)
                {
                    float Old = P.NormalImpulse;
                    P.NormalImpulse = Math.Max(0.0f, Old + P.MassNormal * (P.Bias - Vector2.Dot(RelativeVelocity(P), P.Normal)));
                    Apply(P, (P.NormalImpulse - Old) * P.Normal);
                }
            }

            /// <summary>
            /// Solves both normal impulses of a two-point contact at once, so a face resting on a
            /// face is held evenly: both points pushing, else either alone, else neither.
            /// </summary>
            private void SolveBlock()
            {
                Point P1 = m_Points[0], P2 = m_Points[1];
                float B1 = Vector2.Dot(RelativeVelocity(P1), P1.Normal) - P1.Bias - (m_K11 * P1.NormalImpulse + m_K12 * P2.NormalImpulse);
                float B2 = Vector2.Dot(RelativeVelocity(P2), P2.Normal) - P2.Bias - (m_K12 * P1.NormalImpulse + m_K22 * P2.NormalImpulse);
                float Det = m_K11 * m_K22 - m_K12 * m_K12;
                Vector2 X = new Vector2(m_K12 * B2 - m_K22 * B1, m_K12 * B1 - m_K11 * B2) / Det;
                if (X.X < 0.0f || X.Y < 0.0f)
                {
                    X = new Vector2(-B1 / m_K11, 0.0f);
                    if (X.X < 0.0f || m_K12 * X.X + B2 < 0.0f)
                    {
                        X = new Vector2(0.0f, -B2 / m_K22);
                        if (X.Y < 0.0f || m_K12 * X.Y + B1 < 0.0f)
                        {
                            X = Vector2.Zero;
                            if (B1 < 0.0f || B2 < 0.0f) return;
                        }
                    }
                }
                Apply(P1, (X.X - P1.NormalImpulse) * P1.Normal);
                Apply(P2, (X.Y - P2.NormalImpulse) * P2.Normal);
                P1.NormalImpulse = X.X;
                P2.NormalImpulse = X.Y;
            }

            private Vector2 RelativeVelocity(Point P)
            {
                return m_GeomA.Body.VelocityAtArm(P.ArmA) - m_GeomB.Body.VelocityAtArm(P.ArmB);
            }

            /// <summary>
            /// Pushes A along the impulse and B against it.
            /// </summary>
            private void Apply(Point P, Vector2 Impulse)
            {
                m_GeomA.Body.ApplyImpulseAt(Impulse, P.ArmA);
                m_GeomB.Body.ApplyImpulseAt(-Impulse, P.ArmB);
            }
        }
    }

    /// <summary>
    /// Small vector helpers shared by the physics stand-in.
    /// </summary>
    internal static class PhysicsMath
    {
        public static float Cross(Vector2 A, Vector2 B)
        {
            return A.X * B.Y - A.Y * B.X;
        }

        /// <summary>
        /// Angular velocity W crossed with arm R.
        /// </summary>
        public static Vector2 Cross(float W, Vector2 R)
        {
            return new Vector2(-W * R.Y, W * R.X);
        }

        public static Vector2 Rotate(Vector2 V, float Angle)
        {
            float Cos = (float)Math.Cos(Angle), Sin = (float)Math.Sin(Angle);
            return new Vector2(Cos * V.X - Sin * V.Y, Sin * V.X + Cos * V.Y);
        }

        /// <summary>
        /// Outward unit normal of edge V1 to V2 of a counter-clockwise polygon.
        /// </summary>
        public static Vector2 EdgeNormal(Vector2 V1, Vector2 V2)
        {
            Vector2 Edge = V2 - V1;
            return Vector2.Normalize(new Vector2(Edge.Y, -Edge.X));
        }
    }
}

// Namespaces the game imports but takes nothing from.
namespace FarseerGames.FarseerPhysics.Mathematics { }
namespace FarseerGames.FarseerPhysics.Controllers { }
namespace FarseerGames.FarseerPhysics.Samples.Demos { }
