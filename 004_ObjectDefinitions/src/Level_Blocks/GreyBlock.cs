/*
 * Defines a grey level block whose collision shapes get friction 0.75 and restitution 0.6, so
 * objects both grip it and bounce off it. The base LevelBlock builds the body from the vertices.
 * This class then adjusts every geom in the list stored in the body's Tag.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Factories;

namespace Object_Definitions.Level_Blocks
{
    public class GreyBlock : LevelBlock
    {
        const float kFrictionCoefficient = 0.75f;
        const float kRestitutionCoefficient = 0.6f;
        const float kRestitutionBias = 0.01f;

        public GreyBlock() : base("Grey Block") { }

        public override Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            Body NewBody = base.Instantiate(Simulator, VertList);
            // This cast expects base.Instantiate to have stored a List<Geom> in Tag; any other Tag
            // type throws InvalidCastException.
            List<Geom> GeomList = (List<Geom>)NewBody.Tag;
            foreach (Geom CurGeom in GeomList)
            {
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
                CurGeom.RestitutionCoefficient = kRestitutionCoefficient;
                // The bias is set with restitution on each geom, so all pieces of one block bounce
                // alike.
                CurGeom.RestitutionBias = kRestitutionBias;
            }
            return NewBody;
        }

        public override Color GetColour()
        {
            return Color.Gray;
        }
    }
}
