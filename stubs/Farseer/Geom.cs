// Stand-in for Farseer Physics 2.x's collision shapes and their data
// (FarseerGames.FarseerPhysics.Collisions: Geom, CollisionCategory, Contact, ContactList, AABB,
// NarrowPhaseCollider), written from the game's calls. Every geom is one convex polygon.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Collision category bits: a pair collides only if each geom's CollidesWith holds one of the
    /// other's CollisionCategories.
    /// </summary>
    [Flags]
    public enum CollisionCategory
    {
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat3 = 1 << 2,
        Cat4 = 1 << 3,
        Cat5 = 1 << 4,
        Cat6 = 1 << 5,
        Cat7 = 1 << 6,
        All = ~0,
    }

    /// <summary>
    /// The narrow phase in use; this engine has only the separating-axis test.
    /// </summary>
    public enum NarrowPhaseCollider
    {
        SAT,
    }

    /// <summary>
    /// Raised every step while two geoms touch; Geometry1 is the geom the handler is on. Returning
    /// false cancels the collision response for this step.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom Geometry1, Geom Geometry2, ContactList ContactList);

    /// <summary>
    /// Raised when two geoms' boxes overlap; returning false skips the pair for this step.
    /// </summary>
    public delegate bool BroadphaseCollisionEventHandler(Geom Geometry1, Geom Geometry2);

    /// <summary>
    /// One contact point: its world position, and the unit normal pointing from the other geom
    /// into the geom whose handler receives it.
    /// </summary>
    public class Contact
    {
        public Vector2 Position { get; internal set; }
        public Vector2 Normal { get; internal set; }
        internal float Separation { get; set; }
    }

    public class ContactList : List<Contact>
    {
    }

    /// <summary>
    /// Axis-aligned box, Min at the lower left and Max at the upper right (Y up).
    /// </summary>
    public class AABB
    {
        private Vector2 m_Min, m_Max;

        public AABB()
        {
        }

        public AABB(ref Vector2 Min, ref Vector2 Max)
        {
            m_Min = Min;
            m_Max = Max;
        }

        public Vector2 Min { get { return m_Min; } }
        public Vector2 Max { get { return m_Max; } }
        public float Width { get { return m_Max.X - m_Min.X; } }
        public float Height { get { return m_Max.Y - m_Min.Y; } }

        /// <summary>
        /// Sets the box to the bounds of the points.
        /// </summary>
        public void Update(Vertices Points)
        {
            m_Min = new Vector2(float.MaxValue);
            m_Max = new Vector2(float.MinValue);
            foreach (Vector2 Point in Points)
            {
                m_Min = Vector2.Min(m_Min, Point);
                m_Max = Vector2.Max(m_Max, Point);
            }
        }

        public bool Contains(Vector2 Point)
        {
            return Point.X >= m_Min.X && Point.X <= m_Max.X && Point.Y >= m_Min.Y && Point.Y <= m_Max.Y;
        }

        internal bool Overlaps(AABB Other)
        {
            return m_Min.X <= Other.m_Max.X && Other.m_Min.X <= m_Max.X && m_Min.Y <= Other.m_Max.Y && Other.m_Min.Y <= m_Max.Y;
        }
    }

    /// <summary>
    /// A convex polygon fixed to a body, with its material, filter and collision events.
    /// </summary>
    public class Geom : IDisposable
    {
        private static int s_NextId;

        internal readonly int m_Id = ++s_NextId;
        internal PhysicsSimulator m_Simulator;
        private readonly Vertices m_LocalVertices;
        private readonly Vector2 m_Offset;
        private readonly float m_RotationOffset;
        private readonly Vertices m_WorldVertices = new Vertices();
        private readonly AABB m_AABB = new AABB();
        private Vector2 m_CachedPosition = new Vector2(float.NaN);
        private float m_CachedRotation = float.NaN;

        /// <summary>
        /// LocalVertices are in body space, convex and counter-clockwise; Offset and
        /// RotationOffset place the geom's own origin on the body.
        /// </summary>
        internal Geom(Body Body, Vertices LocalVertices, Vector2 Offset, float RotationOffset)
        {
            this.Body = Body;
            m_LocalVertices = LocalVertices;
            m_Offset = Offset;
            m_RotationOffset = RotationOffset;
        }

        public Body Body { get; private set; }
        public object Tag { get; set; }

        /// <summary>
        /// A pair's friction and restitution are the means of both geoms' values, never below 0,
        /// so a negative value cancels the partner's.
        /// </summary>
        public float FrictionCoefficient { get; set; }
        public float RestitutionCoefficient { get; set; }

        /// <summary>
        /// Kept only; restitution acts on approach speeds above a fixed threshold.
        /// </summary>
        public float RestitutionBias { get; set; }

        public CollisionCategory CollisionCategories { get; set; } = CollisionCategory.All;
        public CollisionCategory CollidesWith { get; set; } = CollisionCategory.All;

        /// <summary>
        /// Geoms sharing a non-zero group never collide.
        /// </summary>
        public int CollisionGroup { get; set; }

        /// <summary>
        /// False makes a sensor: contacts and OnCollision still happen, no push.
        /// </summary>
        public bool CollisionResponseEnabled { get; set; } = true;

        /// <summary>
        /// Kept only; contacts are solved with the simulator's iteration count.
        /// </summary>
        public int Iterations { get; set; } = PhysicsSimulator.Iterations;
        public int MaxContactsToDetect { get; set; } = 2;

        internal bool IsDisposed { get; private set; }

        public event CollisionEventHandler OnCollision;
        public event BroadphaseCollisionEventHandler OnBroadphaseCollision;

        internal Vector2 Offset { get { return m_Offset; } }
        internal float RotationOffset { get { return m_RotationOffset; } }

        public Vector2 Position { get { return Body.GetWorldPosition(m_Offset); } }
        public float Rotation { get { return Body.Rotation + m_RotationOffset; } }
        public Vertices LocalVertices { get { return m_LocalVertices; } }

        public Vertices WorldVertices
        {
            get { Update(); return m_WorldVertices; }
        }

        public AABB AABB
        {
            get { Update(); return m_AABB; }
        }

        /// <summary>
        /// Brings the world vertices and box up to the body's current pose.
        /// </summary>
        internal void Update()
        {
            if (Body.m_Position == m_CachedPosition && Body.m_Rotation == m_CachedRotation) return;
            m_CachedPosition = Body.m_Position;
            m_CachedRotation = Body.m_Rotation;
            m_WorldVertices.Clear();
            foreach (Vector2 Local in m_LocalVertices)
            {
                m_WorldVertices.Add(Body.GetWorldPosition(Local));
            }
            m_AABB.Update(m_WorldVertices);
        }

        /// <summary>
        /// Runs every broad-phase handler; true only if none refuses.
        /// </summary>
        internal bool RaiseBroadphaseCollision(Geom Other)
        {
            bool Result = true;
            if (OnBroadphaseCollision != null)
            {
                foreach (BroadphaseCollisionEventHandler Handler in OnBroadphaseCollision.GetInvocationList())
                {
                    Result &= Handler(this, Other);
                }
            }
            return Result;
        }

        /// <summary>
        /// Runs every collision handler; true only if none refuses.
        /// </summary>
        internal bool RaiseCollision(Geom Other, ContactList Contacts)
        {
            bool Result = true;
            if (OnCollision != null)
            {
                foreach (CollisionEventHandler Handler in OnCollision.GetInvocationList())
                {
                    Result &= Handler(this, Other, Contacts);
                }
            }
            return Result;
        }

        internal bool HasCollisionHandler { get { return OnCollision != null; } }

        /// <summary>
        /// Takes the geom out of its simulator (also fine for a geom never added).
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            if (m_Simulator != null) m_Simulator.Remove(this);
        }
    }
}
