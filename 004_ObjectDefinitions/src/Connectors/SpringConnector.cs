/*
 * Builds a spring-and-slider chain between two points and later stretches it by a power value.
 * Instantiate sets the number of links from the span length, removes gravity from every link body
 * and adds drag, sets the stiffness and damping of each spring, and adds a slider joint between
 * the first and last link. It then hands the chain to LinkEndPoints to attach it to the two
 * bodies. SetupAfterActivation works on a Path that already has springs and joints, and multiplies
 * their lengths so the chain pushes its ends apart.
 */
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Object_Definitions.Connectors
{
    public class SpringConnector : Connector
    {
        /// <summary>
        /// At Power 1 the scale factor in SetupAfterActivation equals this value, so a full-power
        /// spring grows to 1.75 times its built length.
        /// </summary>
        public const float kMaxSpringPower = 1.75f;

        private const float kDistanceForLink = 60.0f;
        private const float kSpringConstant = 9000.0f;
        private const float kDampeningConstant = 9.0f;
        private const float kSpringBodyDrag = 0.9f;

        public SpringConnector() : base("Spring") { }

        public override Color GetRenderColour()
        {
            return Color.DarkKhaki;
        }

        public override string GetEndSpriteName()
        {
            return "Connector_End_Spring";
        }

        public override string GetSelectorSpriteName()
        {
            return "Cursor_Spring";
        }

        public override string GetCentreSpriteName()
        {
            return null;
        }

        public override string GetStretchSpriteName()
        {
            return "Connector_Stretch_Spring";
        }

        public override Path Instantiate(PhysicsSimulator Simulator,
                                          Vector2 StartPoint, Vector2 EndPoint,                                          
                                          Body Body1,
                                          Body Body2)
        {
            Vector2 EndpointDifference = EndPoint - StartPoint;
            float Distance = EndpointDifference.Length();

            // One extra link per 60 units, plus two. For example, a span of 150 gives (int)2.5 =
            // 2, plus 2, so 4. A zero-length span still gives 2, so the chain always has a first
            // and a last body for the slider below.
            int NumberOfSprings = (int)(Distance / kDistanceForLink) + 2;

            Path springPath = ComplexFactory.Instance.CreateChain(StartPoint,
                                                                  EndPoint,
                                                                  NumberOfSprings,
                                                                  5.0f,
                                                                  LinkType.SpringAndSlider);

            foreach (Body body in springPath.Bodies)
            {
                // Without gravity the chain holds its line between the two ends and does not sag,
                // and the drag slows its swinging.
                body.IgnoreGravity = true;
                body.LinearDragCoefficient = kSpringBodyDrag;
            }

            foreach (LinearSpring spring in springPath.Springs)
            {
                spring.SpringConstant = kSpringConstant;
                spring.DampingConstant = kDampeningConstant;
            }

            Body firstLink = springPath.Bodies[0];
            Body lastLink = springPath.Bodies[springPath.Bodies.Count - 1];
            // The slider's minimum is the starting distance between the end links and its maximum
            // is float.MaxValue. The chain can stretch freely but cannot shorten below its built
            // span, which SetupAfterActivation then raises.
            springPath.Joints.Add(JointFactory.Instance.CreateSliderJoint(firstLink, Vector2.Zero, lastLink, Vector2.Zero,
                                                                          (lastLink.Position - firstLink.Position).Length(),
                                                                          float.MaxValue));

            LinkEndPoints(Simulator, Body1, Body2, springPath);

            return springPath;
        }

        public override void SetupAfterActivation(Path Path, float Power, PhysicsSimulator Simulator)
        {
            foreach (LinearSpring spring in Path.Springs)
            {
                // The factor is 1 + Power × 0.75. Power 0 leaves the length unchanged, 0.5 gives
                // 1.375 and 1 gives 1.75. Each call multiplies again, so a second call compounds
                // the stretch.
                spring.RestLength *= (1.0f + Power * (kMaxSpringPower - 1.0f));
            }
            foreach (Joint joint in Path.Joints)
            {
                // This is an exact type match, so only SliderJoint itself is scaled and its
                // subclasses are not. The other joints, such as the ones LinkEndPoints may add,
                // are left alone.
                if (joint.GetType() == typeof(SliderJoint))
                {
                    SliderJoint slider = (SliderJoint)joint;
                    // Raising the minimum of the end-to-end slider by the same factor as the
                    // springs forces the chain's ends at least that far apart.
                    slider.Min *= 1.0f + Power * (kMaxSpringPower - 1.0f);
                }
            }
        }
    }
}
