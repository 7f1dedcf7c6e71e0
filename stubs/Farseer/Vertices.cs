// Stand-in for Farseer Physics 2.x's polygon point list and separating-axis test
// (FarseerGames.FarseerPhysics.Collisions.Vertices, SAT), written from the game's calls.
// Concave outlines are split by ear clipping and merging the triangles back into convex pieces.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// A polygon outline. A plain list of points, so the content serializer can fill it.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> Points)
            : base(Points)
        {
        }

        /// <summary>
        /// Twice the signed area: positive for counter-clockwise points.
        /// </summary>
        internal float GetDoubleSignedArea()
        {
            float Area = 0.0f;
            for (int i = 0; i < Count; i++)
            {
                Area += PhysicsMath.Cross(this[i], this[(i + 1) % Count]);
            }
            return Area;
        }

        /// <summary>
        /// Area centroid; the mean of the points when the polygon has no area.
        /// </summary>
        public Vector2 GetCentroid()
        {
            float Area = GetDoubleSignedArea();
            Vector2 Sum = Vector2.Zero;
            if (Math.Abs(Area) < 1e-9f)
            {
                foreach (Vector2 Point in this) Sum += Point;
                return Count > 0 ? Sum / Count : Sum;
            }
            for (int i = 0; i < Count; i++)
            {
                Vector2 A = this[i], B = this[(i + 1) % Count];
                Sum += (A + B) * PhysicsMath.Cross(A, B);
            }
            return Sum / (3.0f * Area);
        }

        /// <summary>
        /// Moment of inertia of the filled polygon about its centroid, per unit of mass.
        /// </summary>
        internal float GetMomentOfInertiaPerMass()
        {
            Vector2 Centroid = GetCentroid();
            float Numerator = 0.0f, Denominator = 0.0f;
            for (int i = 0; i < Count; i++)
            {
                Vector2 A = this[i] - Centroid, B = this[(i + 1) % Count] - Centroid;
                float Cross = PhysicsMath.Cross(A, B);
                Numerator += Cross * (Vector2.Dot(A, A) + Vector2.Dot(A, B) + Vector2.Dot(B, B));
                Denominator += Cross;
            }
            return Denominator != 0.0f ? Numerator / (6.0f * Denominator) : 1.0f;
        }

        /// <summary>
        /// Splits a world-space outline (either winding, concave allowed) into convex geoms on
        /// Body, in its body space. The geoms are not added to any simulator.
        /// </summary>
        public static List<Geom> DecomposeGeom(Vertices Outline, Body Body, int MaxVerticesPerPiece)
        {
            Vertices Local = new Vertices();
            foreach (Vector2 Point in Outline) Local.Add(Body.GetLocalPosition(Point));
            List<Geom> Geoms = new List<Geom>();
            foreach (Vertices Piece in ConvexPieces(Local, MaxVerticesPerPiece))
            {
                Geoms.Add(new Geom(Body, Piece, Vector2.Zero, 0.0f));
            }
            return Geoms;
        }

        /// <summary>
        /// Convex, counter-clockwise pieces of a simple polygon of either winding.
        /// </summary>
        internal static List<Vertices> ConvexPieces(IList<Vector2> Outline, int MaxVerticesPerPiece)
        {
            Vertices Polygon = Clean(Outline);
            List<Vertices> Pieces = new List<Vertices>();
            if (Polygon.Count < 3) return Pieces;
            if (Polygon.GetDoubleSignedArea() < 0.0f) Polygon.Reverse();
            if (Polygon.IsConvex() && Polygon.Count <= MaxVerticesPerPiece)
            {
                Pieces.Add(Polygon);
                return Pieces;
            }

            // Ear clipping: cut off convex corners holding no other point until a triangle is left.
            List<Vector2> Remaining = new List<Vector2>(Polygon);
            while (Remaining.Count > 3)
            {
                int Ear = 0;
                for (int i = 0; i < Remaining.Count; i++)
                {
                    if (IsEar(Remaining, i))
                    {
                        Ear = i;
                        break;
                    }
                }
                int n = Remaining.Count;
                Pieces.Add(new Vertices { Remaining[(Ear + n - 1) % n], Remaining[Ear], Remaining[(Ear + 1) % n] });
                Remaining.RemoveAt(Ear);
            }
            Pieces.Add(new Vertices(Remaining));
            Pieces.RemoveAll(Piece => Piece.GetDoubleSignedArea() <= 1e-9f);

            // Merge neighbours across their shared edge while the union stays convex.
            bool Merged = true;
            while (Merged)
            {
                Merged = false;
                for (int a = 0; a < Pieces.Count && !Merged; a++)
                {
                    for (int b = a + 1; b < Pieces.Count && !Merged; b++)
                    {
                        Vertices Union = Join(Pieces[a], Pieces[b]);
                        if (Union != null && Union.Count <= MaxVerticesPerPiece && Union.IsConvex())
                        {
                            Pieces[a] = Union;
                            Pieces.RemoveAt(b);
                            Merged = true;
                        }
                    }
                }
            }
            return Pieces;
        }

        /// <summary>
        /// Drops repeated and collinear points.
        /// </summary>
        private static Vertices Clean(IList<Vector2> Outline)
        {
            Vertices Result = new Vertices(Outline);
            for (int i = 0; i < Result.Count && Result.Count >= 3; )
            {
                Vector2 Prev = Result[(i + Result.Count - 1) % Result.Count], Next = Result[(i + 1) % Result.Count];
                Vector2 Cur = Result[i];
                float Scale = Math.Max((Cur - Prev).LengthSquared(), (Next - Cur).LengthSquared());
                if ((Cur - Prev).LengthSquared() < 1e-10f || Math.Abs(PhysicsMath.Cross(Cur - Prev, Next - Cur)) <= 1e-6f * Scale)
                {
                    Result.RemoveAt(i);
                    i = 0;
                }
                else
                {
                    i++;
                }
            }
            return Result;
        }

        internal bool IsConvex()
        {
            for (int i = 0; i < Count; i++)
            {
                Vector2 A = this[i], B = this[(i + 1) % Count], C = this[(i + 2) % Count];
                if (PhysicsMath.Cross(B - A, C - B) < -1e-6f * (B - A).Length() * (C - B).Length()) return false;
            }
            return true;
        }

        private static bool IsEar(List<Vector2> Points, int Index)
        {
            int n = Points.Count;
            Vector2 A = Points[(Index + n - 1) % n], B = Points[Index], C = Points[(Index + 1) % n];
            if (PhysicsMath.Cross(B - A, C - B) <= 0.0f) return false;
            foreach (Vector2 P in Points)
            {
                if (P == A || P == B || P == C) continue;
                if (PhysicsMath.Cross(B - A, P - A) >= 0.0f && PhysicsMath.Cross(C - B, P - B) >= 0.0f && PhysicsMath.Cross(A - C, P - C) >= 0.0f) return false;
            }
            return true;
        }

        /// <summary>
        /// The union of two counter-clockwise pieces sharing an edge, or null if they share none.
        /// </summary>
        private static Vertices Join(Vertices A, Vertices B)
        {
            for (int i = 0; i < A.Count; i++)
            {
                Vector2 P = A[i], Q = A[(i + 1) % A.Count];
                for (int j = 0; j < B.Count; j++)
                {
                    if (B[j] != Q || B[(j + 1) % B.Count] != P) continue;
                    // Walk A from Q round to P, then B's points strictly between P and Q.
                    Vertices Union = new Vertices();
                    for (int k = 1; k <= A.Count; k++) Union.Add(A[(i + k) % A.Count]);
                    for (int k = 2; k < B.Count; k++) Union.Add(B[(j + k) % B.Count]);
                    return Union;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Separating-axis test between two convex geoms.
    /// </summary>
    public class SAT
    {
        private static readonly SAT s_Instance = new SAT();

        public static SAT Instance { get { return s_Instance; } }

        /// <summary>
        /// True if the two geoms overlap at their bodies' current poses. No filtering, no events.
        /// </summary>
        public bool Collide(Geom Geom1, Geom Geom2)
        {
            return FindContacts(Geom1.WorldVertices, Geom2.WorldVertices, new ContactList(), 2) > 0;
        }

        /// <summary>
        /// Fills Contacts with up to MaxContacts points where A and B overlap; each normal points
        /// from B into A and Separation is negative by the depth. Returns the count found.
        /// </summary>
        internal static int FindContacts(Vertices A, Vertices B, ContactList Contacts, int MaxContacts)
        {
            Contacts.Clear();
            int EdgeA, EdgeB;
            float SeparationA = MaxSeparation(A, B, out EdgeA);
            if (SeparationA > 0.0f) return 0;
            float SeparationB = MaxSeparation(B, A, out EdgeB);
            if (SeparationB > 0.0f) return 0;

            // The reference face is the one of least penetration, with a bias toward A for
            // steadiness.
            bool Flip = SeparationB > 0.98f * SeparationA + 0.001f;
            Vertices Reference = Flip ? B : A, Incident = Flip ? A : B;
            int Edge = Flip ? EdgeB : EdgeA;
            Vector2 V1 = Reference[Edge], V2 = Reference[(Edge + 1) % Reference.Count];
            Vector2 Normal = PhysicsMath.EdgeNormal(V1, V2);
            Vector2 Tangent = Vector2.Normalize(V2 - V1);

            // The incident edge is the one facing most against the reference normal.
            int IncidentEdge = 0;
            float MinDot = float.MaxValue;
            for (int i = 0; i < Incident.Count; i++)
            {
                float Dot = Vector2.Dot(PhysicsMath.EdgeNormal(Incident[i], Incident[(i + 1) % Incident.Count]), Normal);
                if (Dot < MinDot)
                {
                    MinDot = Dot;
                    IncidentEdge = i;
                }
            }
            Vector2[] Points = { Incident[IncidentEdge], Incident[(IncidentEdge + 1) % Incident.Count] };

            // Clip the incident edge to the sides of the reference edge.
            if (!Clip(Points, -Tangent, -Vector2.Dot(Tangent, V1)) || !Clip(Points, Tangent, Vector2.Dot(Tangent, V2))) return 0;

            foreach (Vector2 Point in Points)
            {
                float Separation = Vector2.Dot(Normal, Point - V1);
                if (Separation > 0.0f || Contacts.Count >= MaxContacts) continue;
                Contacts.Add(new Contact { Position = Point, Normal = Flip ? Normal : -Normal, Separation = Separation });
            }
            return Contacts.Count;
        }

        /// <summary>
        /// The largest over A's edges of the least distance of B's points in front of that edge.
        /// </summary>
        private static float MaxSeparation(Vertices A, Vertices B, out int Edge)
        {
            float Best = float.MinValue;
            Edge = 0;
            for (int i = 0; i < A.Count; i++)
            {
                Vector2 V1 = A[i];
                Vector2 Normal = PhysicsMath.EdgeNormal(V1, A[(i + 1) % A.Count]);
                float Least = float.MaxValue;
                foreach (Vector2 Point in B) Least = Math.Min(Least, Vector2.Dot(Normal, Point - V1));
                if (Least > Best)
                {
                    Best = Least;
                    Edge = i;
                }
            }
            return Best;
        }

        /// <summary>
        /// Keeps the part of segment Points where Dot(Normal, p) is at most Offset; false if
        /// nothing is left.
        /// </summary>
        private static bool Clip(Vector2[] Points, Vector2 Normal, float Offset)
        {
            float D0 = Vector2.Dot(Normal, Points[0]) - Offset, D1 = Vector2.Dot(Normal, Points[1]) - Offset;
            if (D0 > 0.0f && D1 > 0.0f) return false;
            if (D0 > 0.0f) Points[0] = Points[0] + (Points[1] - Points[0]) * (D0 / (D0 - D1));
            else if (D1 > 0.0f) Points[1] = Points[1] + (Points[0] - Points[1]) * (D1 / (D1 - D0));
            return true;
        }
    }
}
