/*
 * Defines the shared base for connector types that join two bodies with a chain of bodies held in
 * a Path inside the physics simulator. Subclasses build the chain through Instantiate and finish
 * it through SetupAfterActivation. LinkEndPoints then pins the chain's first and last bodies to
 * the bodies it was attached to. The base also supplies an editor hit test for connector ends,
 * default flags and scales, and a factory that lists the known connector types by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Factories;

namespace Object_Definitions.Connectors
{
    public abstract class Connector : ObjectDefinition
    {
        /// <summary>
        /// Defaults to 5 and is read through SnapLength; subclasses may assign a different value.
        /// </summary>
        protected float m_SnapLength = 5f;
        public virtual bool IsElastic
        {
            get { return false; }
        }
        public float SnapLength
        {
            get { return m_SnapLength; }
        }
        public Connector(string Name) : base(Name)
        {

        }

        public abstract Path Instantiate(PhysicsSimulator Simulator, Vector2 StartPoint, Vector2 EndPoint, Body Body1, Body Body2);
        public abstract void SetupAfterActivation(Path Path, float Power, PhysicsSimulator Simulator);

        public abstract Color GetRenderColour();
        public abstract string GetSelectorSpriteName();
        public abstract string GetEndSpriteName();
        public abstract string GetStretchSpriteName();
        public abstract string GetCentreSpriteName();
        public virtual bool IsExplosive
        {
            get { return false; }
        }
        /// <summary>
        /// A click hits a connector end only when it lies strictly closer than this many world
        /// units.
        /// </summary>
        private const float kEndHitRadiusInEditor = 0.25f;
        private const float kJointEndBias = 0.01f;

        /// <summary>
        /// Either body may be null, which leaves that end of the chain free. When a body is given,
        /// Chain.Bodies must hold at least one body, or the index throws. The anchor is the chain
        /// end's current world position converted into the target body's local space, so the pin
        /// starts with no gap. The joint is always recorded in Chain.Joints, but it is added to the
        /// simulator only when that chain body is already in Simulator.BodyList. A chain of one
        /// body gets both pins on that same body.
        /// </summary>
        public static void LinkEndPoints(PhysicsSimulator Simulator, Body Body1, Body Body2, Path Chain)
        {
            if (Body1 != null)
            {
                Vector2 LocalPosition = Body1.GetLocalPosition(Chain.Bodies[0].Position);
                PinJoint joint = JointFactory.Instance.CreatePinJoint(Simulator, Chain.Bodies[0], Vector2.Zero, Body1, LocalPosition);
                if (Simulator.BodyList.Contains(Chain.Bodies[0])) Simulator.Add(joint);
                joint.BiasFactor = kJointEndBias;
                Chain.Joints.Add(joint);
                joint.Softness = 0;
                Chain.ConnectedBody1 = Body1;
                Chain.ConnectedBody1Anchor = LocalPosition;
            }

            if (Body2 != null)
            {
                Vector2 LocalPosition = Body2.GetLocalPosition(Chain.Bodies[Chain.Bodies.Count - 1].Position);
                PinJoint joint = JointFactory.Instance.CreatePinJoint(Simulator, Chain.Bodies[Chain.Bodies.Count - 1], Vector2.Zero, Body2, LocalPosition);
                if (Simulator.BodyList.Contains(Chain.Bodies[Chain.Bodies.Count - 1])) Simulator.Add(joint);
                joint.BiasFactor = kJointEndBias;
                joint.Softness = 0;
                Chain.Joints.Add(joint);
                Chain.ConnectedBody2 = Body2;
                Chain.ConnectedBody2Anchor = LocalPosition;
            }

        }
        public virtual string GetNameForHUD()
        {
            return "";
        }
        /// <summary>
        /// For example, EndPos (0,0) and a click at (0.2,0.1) are about 0.224 apart, which is below
        /// 0.25, so it hits. A click exactly 0.25 away misses because the test is strict.
        /// </summary>
        public bool HitTest(Vector2 EndPos, Vector2 WorldSpacePos)
        {
            if ((EndPos - WorldSpacePos).Length() < kEndHitRadiusInEditor) return true;
            return false;
        }
        private static void RegisterConnector(Dictionary<int, Connector> Connectors, Connector NewConnector)
        {
            Connectors[NewConnector.ID] = NewConnector;
        }
        /// <summary>
        /// Builds a new dictionary and new connector instances on every call. Because
        /// RegisterConnector assigns through the indexer, if two types share an ID the one
        /// registered later replaces the earlier one.
        /// </summary>
        public static Dictionary<int, Connector> GetConnectorTypes()
        {
            Dictionary<int, Connector> Connectors = new Dictionary<int, Connector>();

            RegisterConnector(Connectors, new RopeConnector());
            RegisterConnector(Connectors, new ElasticConnector());

            return Connectors;
        }

        /// <summary>
        /// Default of 1 for connectors that do not override it.
        /// </summary>
        public virtual float GetMaxLengthScale()
        {
            return 1f;
        }
    }
}
