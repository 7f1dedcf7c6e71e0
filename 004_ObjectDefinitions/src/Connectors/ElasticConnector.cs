/*
 * Defines an elastic connector, which builds a chain of pin-jointed bodies between two points and
 * tightens it when it is activated. Instantiate registers the chain with the simulator and adds a
 * temporary, stiffer pin joint from the first body to the last. Every body except the two ends is
 * disabled, so until activation only the ends move, held together by that pin.
 * SetupAfterActivation must run after Instantiate, because it finds the joints by the integer tags
 * Instantiate gave them. It spreads the bodies evenly between the ends, enables the chain joints
 * with a shorter rest length, and removes the temporary pin.
 */
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Mathematics;


namespace Object_Definitions.Connectors{
	public class ElasticConnector : Connector
	{
        public override bool IsElastic
        {
            get { return true; }
        }

		public ElasticConnector() : base( "Elastic" ) { }

        public override string GetNameForHUD()
        {
            return "ELASTIC";
        }

        /// <summary>
        /// Get the colour to be rendered for this item
        /// </summary>
        /// <returns></returns>
        public override Color GetRenderColour()
        {
            return Color.DarkRed;
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetEndSpriteName()
        {
            return "Connector_End_Elas";
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetSelectorSpriteName()
        {
            return "Cursor_Elastic";
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetCentreSpriteName()
        {
            return null;
        }

        /// <summary>
        /// Get rendering information
        /// </summary>
        /// <returns></returns>
        public override string GetStretchSpriteName()
        {
            return "Connector_Stretch_Elas";
        }


        /// <summary>
        /// Instantiate and return a new rope -- the Tag for this rope must be an instance of this class or subclass
        /// </summary>
        /// <param name="Simulator"></param>
        /// <param name="StartPoint"></param>
        /// <param name="EndPoint"></param>
        /// <param name="Body1"></param>
        /// <param name="Body2"></param>
        /// <returns></returns>
        public override Path Instantiate(PhysicsSimulator Simulator, Vector2 StartPoint, Vector2 EndPoint, Body Body1, Body Body2)
        {
            // Four links of mass 5, registered with the simulator, unlike the explosive chain.
            Path path = ComplexFactory.Instance.CreateChain(Simulator, StartPoint, EndPoint, 4, 5.0f, LinkType.PinJoint);
            // Chain joints start disabled, so the links do not pull until SetupAfterActivation
            // enables them. The main tag lets that method find them again.
            foreach (PinJoint pin in path.Joints)
            {
                pin.Softness = kJointSoftness;
                pin.BiasFactor = kJointBiasFactor;
                pin.Enabled = false;
                pin.Tag = kJointTypeMain;
            }

            {
                // A temporary pin joins the centre of the first body to the centre of the last. It
                // is stiffer than the chain joints: softness 0.001 against 0.01, and bias 0.25
                // against 0.05. It stays enabled and is added to the path's joints so
                // SetupAfterActivation can find and remove it.
                PinJoint pin = JointFactory.Instance.CreatePinJoint(Simulator, path.Bodies[0], Vector2.Zero, path.Bodies[path.Bodies.Count - 1], Vector2.Zero);
                pin.Softness = kDraggingJointSoftness;
                pin.BiasFactor = kDraggingJointBiasFactor;
                pin.Tag = kJointTypeDragging;
                path.Joints.Add(pin);
            }

            // All bodies are disabled here, and then only the two ends are re-enabled below.
            foreach (Body body in path.Bodies)
            {
                body.LinearDragCoefficient = kLinearDragCoefficient;
                body.Enabled = false;
            }

            path.Bodies[0].Enabled = true;
            path.Bodies[path.Bodies.Count - 1].Enabled = true;

            // Link the joint to the actual bodies
            Connector.LinkEndPoints(Simulator, Body1, Body2, path);
            return path;
        }

        public override void SetupAfterActivation(Path Path, float Power, PhysicsSimulator Simulator)
        {
            // The bodies are spaced evenly on the straight line from the first to the last. With 5
            // bodies at (0,0) and (100,0), delta is (25,0), and they are placed at x = 0, 25, 50,
            // 75 and 100.
            Vector2 delta = Path.Bodies[Path.Bodies.Count - 1].Position - Path.Bodies[0].Position;
            delta /= Path.Bodies.Count - 1.0f;
            Vector2 position = Path.Bodies[0].Position;
            foreach (Body body in Path.Bodies)
            {
                body.Position = position;
                body.LinearDragCoefficient = kLinearDragCoefficient;
                body.Enabled = true;
                position += delta;
            }
            PinJoint draggingPin = null;
            foreach (PinJoint joint in Path.Joints)
            {
                // Tags are stored as boxed ints, so "as int?" returns the value. Any other tag
                // gives null, which matches neither type.
                if (joint.Tag as int? == kJointTypeMain)
                {
                    joint.Enabled = true;
                    // The rest length is the current gap times a factor that runs from 1 at Power
                    // 0 to kMaxPowerRestLength (0.2) at Power 1. At Power 0.5, a 25-unit gap gets
                    // a target of 25 × 0.6 = 15, so the chain draws its ends together.
                    joint.TargetDistance = Vector2.Distance(joint.Body1.Position, joint.Body2.Position) * MathHelper.Lerp(1.0f, kMaxPowerRestLength, Power);
                }
                else if (joint.Tag as int? == kJointTypeDragging)
                {
                    draggingPin = joint;
                }
            }
            // The pin is disposed and removed after the loop, because removing it inside the loop
            // would change the collection being enumerated. If no joint carries the dragging tag,
            // nothing is removed.
            if (draggingPin != null)
            {
                draggingPin.Dispose();
                Path.Joints.Remove(draggingPin);
            }
        }

        public override float GetMaxLengthScale()
        {
            return kMaxElasticPower;
        }

        const float kMaxElasticPower = 2.75f;
        const float kDistanceForLink = 40.0f;
        const float kSpringBodyDrag = 0.0f;
        const float kLinearDragCoefficient = 0.5f;
        const float kJointBiasFactor = 0.05f;
        const float kJointSoftness = 0.01f;
        const float kDraggingJointBiasFactor = 0.25f;
        const float kDraggingJointSoftness = 0.001f;

        /// <summary>
        /// These tag values tell the chain joints apart from the temporary end-to-end pin.
        /// </summary>
        const int kJointTypeMain = 1;
        const int kJointTypeDragging = 2;

        /// <summary>
        /// These fields are public and static, so a change to them applies to every elastic
        /// connector.
        /// </summary>
        public static float kMaxPowerRestLength = 0.2f;
        public static float kSpringConstant = 5000.0f;
        public static float kDampeningConstant = 5.0f;
	}
}
