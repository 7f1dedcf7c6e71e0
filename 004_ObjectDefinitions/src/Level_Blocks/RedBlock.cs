/*
 * Defines a red level block that explodes and gives each of its collision geoms a fixed friction
 * of 0.75 after the base class builds the body.
 */
using System.Collections.Generic;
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

namespace Object_Definitions.Level_Blocks
{
    public class RedBlock : LevelBlock
    {
        const float kFrictionCoefficient = 0.75f;

        public override ExplosionType Explosion
        {
            get { return ExplosionType.Explode; }
        }

        public RedBlock() : base("Red Block") { }

        public override Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            Body NewBody = base.Instantiate(Simulator, VertList);
            // Requires the base Instantiate to store the body's geoms as a List<Geom> in Tag. Any
            // other Tag makes this cast throw.
            List<Geom> GeomList = (List<Geom>)NewBody.Tag;
            foreach (Geom CurGeom in GeomList)
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
            return NewBody;
        }

        public override Color GetColour()
        {
            return Color.Red;
        }
    }
}
