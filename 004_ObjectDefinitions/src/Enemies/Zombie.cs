/*
 * Defines the walking enemy as a frictionless ellipse body that cannot rotate, reporting Walk
 * behaviour and the Zombie model.
 */
using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics;

namespace Object_Definitions.Enemies
{
    class Zombie : Enemy
    {

        public Zombie() : base("Zombie") { }

        public override Body Instantiate(PhysicsSimulator Simulator)
        {
            Body ZombieBody = BodyFactory.Instance.CreateEllipseBody(Simulator, 10, 10, 1);
            Geom ZombieGeom = GeomFactory.Instance.CreateEllipseGeom(Simulator, ZombieBody, 5, 10, 10);
            ZombieGeom.FrictionCoefficient = 0f;  // Zombie does not stick to platforms
            // The geom is kept in the body's Tag so code holding only the body can reach its
            // collision shape.
            ZombieBody.Tag = ZombieGeom;
            // The fixed-angle joint holds the body's rotation constant, so the body stays upright
            // while walking.
            JointFactory.Instance.CreateFixedAngleJoint(Simulator, ZombieBody);
            return ZombieBody;
        }

        public override Behaviour GetBehaviour()
        {
            return Behaviour.Walk;
        }

        public override string GetModelName()
        {
            return "Zombie";
        }
    }
}
