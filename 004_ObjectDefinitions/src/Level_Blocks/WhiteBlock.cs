/*
 * Defines a white level block whose collision shapes all get zero friction, so objects slide along
 * it. The body comes from the base LevelBlock, and each geom in the List<Geom> held in its Tag is
 * then edited.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace Object_Definitions.Level_Blocks
{
    public class WhiteBlock : LevelBlock
    {
        const float kFrictionCoefficient = 0;

        public WhiteBlock() : base("White Block") { }

        public override Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            Body NewBody = base.Instantiate(Simulator, VertList);
            // This is a direct cast, so a Tag that is not a List<Geom> throws
            // InvalidCastException.
            List<Geom> GeomList = (List<Geom>)NewBody.Tag;
            foreach (Geom CurGeom in GeomList)
            {
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
            }
            return NewBody;
        }

        public override Color GetColour()
        {
            return Color.White;
        }
    }
}
