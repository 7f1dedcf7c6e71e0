/*
 * Describes a round block 20 units across, offered in Cyprus. Its template geom is a 16-sided
 * circle of radius 10, and it picks one of two impact sounds at random. Its hit test checks the 20
 * by 20 square around the origin.
 */
using System;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Object_Definitions.Objects
{
   /// <summary>
   /// This object definition represents a generic block
   /// </summary>
    class Block_Shield1 : Object
    {
       public Block_Shield1() : base("Block_Shield_01") {
         kXSize = 20.0f;
         kYSize = 20.0f;
         // Sets the inherited body shape to Circle, which agrees with the circle geom built in
         // SetupGeomTemplates.
         m_BodyShape = BodyShape.Circle;
       }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_04, Sounds.SoundType.Impact_05 };
         // Next(options.Length) picks one of the two sounds by index into an array that is rebuilt
         // on each call.
         return options[Object.Rand.Next(options.Length)];
       }

       public override Location AvailableLocation()
       {
           return Location.Cyprus;
       }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();

            // The radius is half of kXSize, so 10, and the circle is approximated with 16 edges on
            // a body created without a simulator.
            Geom TemplateGeom = GeomFactory.Instance.CreateCircleGeom(templateBody, kXSize * 0.5f, 16);

            m_TemplateGeoms.Add(TemplateGeom);
        }

       public override string GetRenderName()
       {
           return "Block_Shield_01";
       }


       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // The test uses the square, so a corner point such as (10, 10) counts as a hit.
           if (ObjectSpacePos.X < -kXSize / 2.0f)
               return false;

           if (ObjectSpacePos.X > kXSize / 2.0f)
               return false;

           if (ObjectSpacePos.Y < -kYSize / 2.0f)
               return false;

           if (ObjectSpacePos.Y > kYSize / 2.0f)
               return false;
           
           return true;
       }
    }
}
