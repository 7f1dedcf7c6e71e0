/*
 * Defines a static level block drawn black whose collision pieces get friction 0.75 after the base
 * class builds them and adds them to the simulator.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Level_Blocks
{
    public class BlackBlock : LevelBlock
    {
        public BlackBlock()
            : base("Black Block")
        {

        }

        private const float kFrictionCoefficient = 0.75f;

        public override Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            // The base must take its SAT path, the only one that stores a List<Geom> in Tag; if
            // Tag holds a single Geom, the cast below throws InvalidCastException.
            Body NewBody = base.Instantiate(Simulator, VertList);

            // Modify the friction coefficient.
            List<Geom> CurGeoms = (List<Geom>)NewBody.Tag;
            foreach (Geom CurGeom in CurGeoms)
            {
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
            }

            return NewBody;
        }

        public override Color GetColour()
        {
            return Color.Black;
        }
    }
}
