using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics;

namespace Object_Definitions.Enemies
{
    class Flyer : Enemy
    {
        public Flyer() : base("Flyer") { }

        /// <summary>
        /// Instantiate a new enemy
        /// </summary>
        /// <param name="Simulator"></param>
        /// <returns></returns>
        public override Body Instantiate(PhysicsSimulator Simulator)
        {
            // Same body setup as the runner; only the geom differs.
            Body Body = BodyFactory.Instance.CreateEllipseBody(Simulator, 10.0f, 10.0f, 1.0f);
            // A round geom of radius 5, half the runner's height.
            Geom geom = GeomFactory.Instance.CreateEllipseGeom(Simulator, Body, 5.0f, 5.0f, 10);
            Body.Tag = geom;
            // Zero friction so contacts do not slow the flyer.
            geom.FrictionCoefficient = 0.0f;
            // Keeps the flyer from rotating.
            JointFactory.Instance.CreateFixedAngleJoint(Simulator, Body);
            return Body;
        }

        /// <summary>
        /// Get behaviour
        /// </summary>
        /// <returns></returns>
        public override Behaviour GetBehaviour()
        {
            return Behaviour.Fly;
        }

        /// <summary>
        /// Get Model name
        /// </summary>
        /// <returns></returns>
        public override string GetModelName()
        {
            return "Flyer";
        }
    }
}
