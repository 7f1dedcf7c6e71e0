using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;

namespace Object_Definitions.Enemies
{
    class Runner : Enemy
    {
        public Runner() : base("Runner") { }

        /// <summary>
        /// Instantiate a new enemy
        /// </summary>
        /// <param name="Simulator"></param>
        /// <returns></returns>
        public override Body Instantiate(PhysicsSimulator Simulator)
        {
            // Body and geom are built separately and can differ; the geom has radii 5 across and
            // 10 up (10 by 20), with 10 edges.
            Body Body = BodyFactory.Instance.CreateEllipseBody(Simulator, 10.0f, 10.0f, 1.0f);
            FarseerGames.FarseerPhysics.Collisions.Geom geom = GeomFactory.Instance.CreateEllipseGeom(Simulator, Body, 5.0f, 10.0f, 10);
            // Zero friction keeps the runner from gripping surfaces it slides along.
            geom.FrictionCoefficient = 0.0f;
            // The geom is stored in Tag so code holding only the body can reach its collision
            // shape.
            Body.Tag = geom;
            // The fixed angle joint stops the body from rotating, so the runner stays upright.
            JointFactory.Instance.CreateFixedAngleJoint(Simulator, Body);
            return Body;
        }

        /// <summary>
        /// Get behaviour
        /// </summary>
        /// <returns></returns>
        public override Behaviour GetBehaviour()
        {
            return Behaviour.Run;
        }

        /// <summary>
        /// Get Model name
        /// </summary>
        /// <returns></returns>
        public override string GetModelName()
        {
            return "Runner";
        }
    }
}
