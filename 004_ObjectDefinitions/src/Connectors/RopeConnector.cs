/*
 * Builds a rope connector as a chain of small bodies joined by pin joints, plus one extra pin
 * joint between the chain's first and last bodies. Instantiate creates the chain, tags every joint
 * as main or dragging, sets drag on each body and hands the path and the two given bodies to
 * Connector.LinkEndPoints. SetupAfterActivation must run later on that same path. It respaces the
 * bodies on a straight line, enables them, shortens the main joints according to power, and then
 * disposes of and removes the dragging joint. It finds each joint only by the tag set at creation.
 */
using System.Collections.Generic;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Object_Definitions.Connectors
{
    public class RopeConnector : Connector
    {
        const float kMaxPowerRestLength = 0.8f;  // Rope will be this fraction of its natural length when max power applied
        const float kLinearDragCoefficient = 0.5f;
        const float kJointBiasFactor = 0.05f;
        const float kJointSoftness = 0.01f;
        /// <summary>
        /// The dragging joint uses a higher bias factor and a lower softness than the main links.
        /// </summary>
        const float kDraggingJointBiasFactor = 0.25f;
        const float kDraggingJointSoftness = 0.001f;

        /// <summary>
        /// These values are stored in each joint's Tag so SetupAfterActivation can tell chain links
        /// from the dragging joint, so the two must stay distinct.
        /// </summary>
        const int kJointTypeMain = 1;
        const int kJointTypeDragging = 2;

        public RopeConnector() : base("Rope")
        {
            m_SnapLength = 2;
        }

        public override string GetNameForHUD()
        {
            return "ROPE";
        }

        public override Color GetRenderColour()
        {
            return Color.DarkKhaki;
        }

        public override string GetEndSpriteName()
        {
            return "Connector_End_Rope";
        }

        public override string GetSelectorSpriteName()
        {
            return "Cursor_Rope";
        }

        public override string GetCentreSpriteName()
        {
            return null;
        }
        
        public override string GetStretchSpriteName()
        {
            return "Connector_Stretch_Rope";
        }

        public override Path Instantiate(PhysicsSimulator Simulator, Vector2 StartPoint, Vector2 EndPoint, Body Body1, Body Body2)
        {
            Path newPath = ComplexFactory.Instance.CreateChain(Simulator, StartPoint, EndPoint, 4, 5, LinkType.PinJoint);
            // At this point the path holds only chain links, so every joint here is tagged as
            // main.
            foreach (PinJoint joint in newPath.Joints)
            {
                joint.Softness = kJointSoftness;
                joint.BiasFactor = kJointBiasFactor;
                joint.Tag = kJointTypeMain;
            }

            // Make a joint between the first and last bodies of the path
            // This only gets used to control the "sag" of the path
            // This must be the last joint created
            PinJoint draggingJoint = JointFactory.Instance.CreatePinJoint(Simulator, newPath.Bodies[0], Vector2.Zero, newPath.Bodies[newPath.Bodies.Count - 1], Vector2.Zero);
            draggingJoint.Softness = kDraggingJointSoftness;
            draggingJoint.BiasFactor = kDraggingJointBiasFactor;
            draggingJoint.Tag = kJointTypeDragging;
            // Adding the joint to the path's own list lets SetupAfterActivation find it by its tag
            // and remove it.
            newPath.Joints.Add(draggingJoint);

            // Drag is set on every chain body here, and set again in SetupAfterActivation.
            foreach (Body body in newPath.Bodies) 
            {
                body.LinearDragCoefficient = kLinearDragCoefficient;
            }

            Connector.LinkEndPoints(Simulator, Body1, Body2, newPath);

            return newPath;
        }

        /// <summary>
        /// Expects the Path from Instantiate with at least two bodies, since a single body makes
        /// the divisor below zero. Power blends from 0, which keeps link lengths, to 1, which
        /// targets kMaxPowerRestLength of them.
        /// </summary>
        public override void SetupAfterActivation(Path Path, float Power, PhysicsSimulator Simulator)
        {
            // Distribute the bodies evenly along the original path
            Vector2 Offset = (Path.Bodies[Path.Bodies.Count - 1].Position - Path.Bodies[0].Position);
            // Count - 1.0f is the number of gaps, as a float. Example: 5 bodies from (0,0) to
            // (40,0) give an Offset of (10,0), placing bodies at x = 0, 10, 20, 30, 40.
            Offset /= (Path.Bodies.Count - 1.0f);
            Vector2 StartPos = Path.Bodies[0].Position;
            foreach (Body body in Path.Bodies)
            {
                // The first and last bodies land on their own current positions, so only the inner
                // bodies move.
                body.Position = StartPos;
                body.LinearDragCoefficient = kLinearDragCoefficient;
                body.Enabled = true;
                StartPos += Offset;
            }

            // Enable the joints and set their rest length
            PinJoint DraggingJoint = null;
            foreach (PinJoint joint in Path.Joints)
            {
                // "as int?" gives null for a missing or non-int tag, which matches neither case
                // and leaves that joint untouched.
                switch (joint.Tag as int?)
                {
                    case kJointTypeMain:
                        joint.Enabled = true;
                        // for main joints, set target distance according to power
                        joint.TargetDistance = Vector2.Distance(joint.Body1.Position, joint.Body2.Position) * MathHelper.Lerp(1, kMaxPowerRestLength, Power);
                        break;
                    case kJointTypeDragging:
                        // The joint is only recorded here, because removing it inside the foreach
                        // would change the list being enumerated.
                        DraggingJoint = joint;
                        break;
                }
            }

            // Remove the extra joint
            if (DraggingJoint != null)
            {
                // The joint is disposed and then dropped from Path.Joints. If no joint carried the
                // dragging tag, the path is left unchanged.
                DraggingJoint.Dispose();
                Path.Joints.Remove(DraggingJoint);
            }
        }
    }

}
