/*
 * Defines the hopping enemy as a frictionless ellipse body that cannot rotate, reporting Hop
 * behaviour and the Hopper model.
 */
using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics;

namespace Object_Definitions.Enemies
{
    class Hopper : Enemy
    {

        public Hopper() : base("Hopper") { }

        public override Body Instantiate(PhysicsSimulator Simulator)
        {
            Body HopperBody = BodyFactory.Instance.CreateEllipseBody(Simulator, 10, 10, 1);
            Geom HopperGeom = GeomFactory.Instance.CreateEllipseGeom(Simulator, HopperBody, 5, 10, 10);
            HopperGeom.FrictionCoefficient = 0f;  // Hopper does not stick to platforms
            // The geom is kept in the body's Tag so code holding only the body can reach its
            // collision shape.
            HopperBody.Tag = HopperGeom;
            // The fixed-angle joint holds the body's rotation constant, so it stays upright when
            // struck.
            JointFactory.Instance.CreateFixedAngleJoint(Simulator, HopperBody);
            return HopperBody;
        }

        public override Behaviour GetBehaviour()
        {
            return Behaviour.Hop;
        }

        public override string GetModelName()
        {
            return "Hopper";
        }
    }
}
