// Stand-in for Farseer Physics 2.x's factories (FarseerGames.FarseerPhysics.Factories: BodyFactory,
// GeomFactory, JointFactory, SpringFactory, ComplexFactory, LinkType), written from the game's
// calls. Overloads taking a PhysicsSimulator add what they make to it; the others do not.
// Circles and ellipses are regular polygons with the requested number of edges.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        public static BodyFactory Instance { get; } = new BodyFactory();

        public Body CreateBody(float Mass, float MomentOfInertia)
        {
            return new Body(Mass, MomentOfInertia);
        }

        public Body CreateBody(PhysicsSimulator Simulator, float Mass, float MomentOfInertia)
        {
            Body NewBody = new Body(Mass, MomentOfInertia);
            Simulator.Add(NewBody);
            return NewBody;
        }

        public Body CreateRectangleBody(PhysicsSimulator Simulator, float Width, float Height, float Mass)
        {
            return CreateBody(Simulator, Mass, Mass * (Width * Width + Height * Height) / 12.0f);
        }

        public Body CreateCircleBody(PhysicsSimulator Simulator, float Radius, float Mass)
        {
            return CreateBody(Simulator, Mass, 0.5f * Mass * Radius * Radius);
        }

        public Body CreateEllipseBody(PhysicsSimulator Simulator, float XRadius, float YRadius, float Mass)
        {
            return CreateBody(Simulator, Mass, 0.25f * Mass * (XRadius * XRadius + YRadius * YRadius));
        }

        /// <summary>
        /// A body at the centroid of a world-space outline, with the outline's inertia.
        /// </summary>
        public Body CreatePolygonBody(PhysicsSimulator Simulator, Vertices Vertices, float Mass)
        {
            Body NewBody = CreateBody(Simulator, Mass, Mass * Vertices.GetMomentOfInertiaPerMass());
            NewBody.Position = Vertices.GetCentroid();
            return NewBody;
        }
    }

    public class GeomFactory
    {
        public static GeomFactory Instance { get; } = new GeomFactory();

        public Geom CreateRectangleGeom(Body Body, float Width, float Height)
        {
            return CreateRectangleGeom(Body, Width, Height, Vector2.Zero, 0.0f);
        }

        /// <summary>
        /// A Width by Height box centred on Offset in body space, turned by RotationOffset.
        /// </summary>
        public Geom CreateRectangleGeom(Body Body, float Width, float Height, Vector2 Offset, float RotationOffset)
        {
            float X = 0.5f * Width, Y = 0.5f * Height;
            return Place(Body, new Vertices { new Vector2(-X, -Y), new Vector2(X, -Y), new Vector2(X, Y), new Vector2(-X, Y) }, Offset, RotationOffset);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator Simulator, Body Body, float Width, float Height, Vector2 Offset, float RotationOffset)
        {
            return Added(Simulator, CreateRectangleGeom(Body, Width, Height, Offset, RotationOffset));
        }

        public Geom CreateCircleGeom(Body Body, float Radius, int NumberOfEdges)
        {
            return CreateEllipseGeom(Body, Radius, Radius, NumberOfEdges);
        }

        public Geom CreateCircleGeom(PhysicsSimulator Simulator, Body Body, float Radius, int NumberOfEdges)
        {
            return Added(Simulator, CreateEllipseGeom(Body, Radius, Radius, NumberOfEdges));
        }

        public Geom CreateEllipseGeom(Body Body, float XRadius, float YRadius, int NumberOfEdges)
        {
            Vertices Points = new Vertices();
            for (int i = 0; i < NumberOfEdges; i++)
            {
                double Angle = 2.0 * Math.PI * i / NumberOfEdges;
                Points.Add(new Vector2(XRadius * (float)Math.Cos(Angle), YRadius * (float)Math.Sin(Angle)));
            }
            return Place(Body, Points, Vector2.Zero, 0.0f);
        }

        public Geom CreateEllipseGeom(PhysicsSimulator Simulator, Body Body, float XRadius, float YRadius, int NumberOfEdges)
        {
            return Added(Simulator, CreateEllipseGeom(Body, XRadius, YRadius, NumberOfEdges));
        }

        /// <summary>
        /// One geom from a world-space outline on Body; a concave outline gets its first convex
        /// piece only, which is why the game splits outlines under SAT.
        /// </summary>
        public Geom CreatePolygonGeom(PhysicsSimulator Simulator, Body Body, Vertices Vertices, float CollisionGridCellSize)
        {
            return Added(Simulator, Vertices.DecomposeGeom(Vertices, Body, Int32.MaxValue)[0]);
        }

        /// <summary>
        /// Convex geoms from an outline already in body space (kept there, not re-centred), either
        /// winding, concave allowed. Not added to a simulator.
        /// </summary>
        public List<Geom> CreateSATPolygonGeomNoCentroid(Body Body, Vertices Vertices, int MaxPolyVertices)
        {
            List<Geom> Geoms = new List<Geom>();
            foreach (Vertices Piece in Vertices.ConvexPieces(Vertices, MaxPolyVertices))
            {
                Geoms.Add(new Geom(Body, Piece, Vector2.Zero, 0.0f));
            }
            return Geoms;
        }

        public Geom CreateGeom(PhysicsSimulator Simulator, Body Body, Geom Template)
        {
            return CreateGeom(Simulator, Body, Template, Vector2.Zero, 0.0f);
        }

        /// <summary>
        /// A geom on Body with the template's body-space shape (moved by Offset, turned by
        /// RotationOffset) and material; the caller sets Tag and filters.
        /// </summary>
        public Geom CreateGeom(PhysicsSimulator Simulator, Body Body, Geom Template, Vector2 Offset, float RotationOffset)
        {
            Vertices Points = new Vertices();
            foreach (Vector2 Point in Template.LocalVertices) Points.Add(PhysicsMath.Rotate(Point, RotationOffset) + Offset);
            Geom NewGeom = new Geom(Body, Points, PhysicsMath.Rotate(Template.Offset, RotationOffset) + Offset, Template.RotationOffset + RotationOffset);
            NewGeom.FrictionCoefficient = Template.FrictionCoefficient;
            NewGeom.RestitutionCoefficient = Template.RestitutionCoefficient;
            return Added(Simulator, NewGeom);
        }

        private static Geom Place(Body Body, Vertices Points, Vector2 Offset, float RotationOffset)
        {
            Vertices Local = new Vertices();
            foreach (Vector2 Point in Points) Local.Add(PhysicsMath.Rotate(Point, RotationOffset) + Offset);
            return new Geom(Body, Local, Offset, RotationOffset);
        }

        private static Geom Added(PhysicsSimulator Simulator, Geom NewGeom)
        {
            Simulator.Add(NewGeom);
            return NewGeom;
        }
    }

    public class JointFactory
    {
        public static JointFactory Instance { get; } = new JointFactory();

        /// <summary>
        /// Holds two body-space anchors at their present distance (0 pins them together).
        /// </summary>
        public PinJoint CreatePinJoint(PhysicsSimulator Simulator, Body Body1, Vector2 Anchor1, Body Body2, Vector2 Anchor2)
        {
            PinJoint Joint = new PinJoint(Body1, Anchor1, Body2, Anchor2);
            Simulator.Add(Joint);
            return Joint;
        }

        public FixedAngleJoint CreateFixedAngleJoint(PhysicsSimulator Simulator, Body Body)
        {
            FixedAngleJoint Joint = new FixedAngleJoint(Body);
            Simulator.Add(Joint);
            return Joint;
        }

        public AngleLimitJoint CreateAngleLimitJoint(PhysicsSimulator Simulator, Body Body1, Body Body2, float Min, float Max)
        {
            AngleLimitJoint Joint = new AngleLimitJoint(Body1, Body2, Min, Max);
            Simulator.Add(Joint);
            return Joint;
        }

        public SliderJoint CreateSliderJoint(Body Body1, Vector2 Anchor1, Body Body2, Vector2 Anchor2, float Min, float Max)
        {
            return new SliderJoint(Body1, Anchor1, Body2, Anchor2, Min, Max);
        }
    }

    public class SpringFactory
    {
        public static SpringFactory Instance { get; } = new SpringFactory();

        /// <summary>
        /// A spring between body-space attach points, resting at their present distance.
        /// </summary>
        public LinearSpring CreateLinearSpring(PhysicsSimulator Simulator, Body Body1, Vector2 AttachPoint1, Body Body2, Vector2 AttachPoint2, float SpringConstant, float DampingConstant)
        {
            LinearSpring Spring = new LinearSpring(Body1, AttachPoint1, Body2, AttachPoint2, SpringConstant, DampingConstant);
            Simulator.Add(Spring);
            return Spring;
        }
    }

    /// <summary>
    /// How ComplexFactory joins neighbouring chain bodies.
    /// </summary>
    public enum LinkType
    {
        PinJoint,
        SpringAndSlider,
    }

    public class ComplexFactory
    {
        const float kChainSpringConstant = 100.0f;
        const float kChainDampingConstant = 1.0f;

        public static ComplexFactory Instance { get; } = new ComplexFactory();

        /// <summary>
        /// NumberOfLinks + 1 bodies of LinkMass each, evenly from Start to End, without geoms.
        /// Pin links hold their neighbours at the spacing; spring links pull to it with a slider
        /// keeping each gap within half and twice the spacing.
        /// </summary>
        public Path CreateChain(Vector2 Start, Vector2 End, int NumberOfLinks, float LinkMass, LinkType Type)
        {
            return CreateChain(null, Start, End, NumberOfLinks, LinkMass, Type);
        }

        public Path CreateChain(PhysicsSimulator Simulator, Vector2 Start, Vector2 End, int NumberOfLinks, float LinkMass, LinkType Type)
        {
            Path Chain = new Path();
            int Links = Math.Max(1, NumberOfLinks);
            for (int i = 0; i <= Links; i++)
            {
                Body Link = new Body(LinkMass, LinkMass);
                Link.Position = Vector2.Lerp(Start, End, (float)i / Links);
                if (Simulator != null) Simulator.Add(Link);
                Chain.Bodies.Add(Link);
            }
            for (int i = 0; i < Links; i++)
            {
                Body Body1 = Chain.Bodies[i], Body2 = Chain.Bodies[i + 1];
                if (Type == LinkType.PinJoint)
                {
                    Chain.Joints.Add(new PinJoint(Body1, Vector2.Zero, Body2, Vector2.Zero));
                }
                else
                {
                    LinearSpring Spring = new LinearSpring(Body1, Vector2.Zero, Body2, Vector2.Zero, kChainSpringConstant, kChainDampingConstant);
                    Chain.Springs.Add(Spring);
                    Chain.Joints.Add(new SliderJoint(Body1, Vector2.Zero, Body2, Vector2.Zero, 0.5f * Spring.RestLength, 2.0f * Spring.RestLength));
                }
            }
            if (Simulator != null)
            {
                foreach (Joint Link in Chain.Joints) Simulator.Add(Link);
                foreach (LinearSpring Spring in Chain.Springs) Simulator.Add(Spring);
            }
            return Chain;
        }
    }
}
