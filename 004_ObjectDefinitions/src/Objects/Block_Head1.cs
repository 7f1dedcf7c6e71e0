/*
 * Describes a small round block, 5 units across, offered in Fiji. Its template geom is an 8-sided
 * circle, while its hit test checks the 5 by 5 square around the origin. It always reports the
 * same single impact sound.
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
    class Block_Head1 : Object
    {
       public Block_Head1() : base("Block_Head_01") {
         kXSize = 5.0f;
         kYSize = 5.0f;
         // Sets the inherited body shape to Circle, which agrees with the circle geom built in
         // SetupGeomTemplates.
         m_BodyShape = BodyShape.Circle;
       }

       public override Location AvailableLocation()
       {
           return Location.Fiji;
       }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_06 };
         return options[Object.Rand.Next(options.Length)];
       }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();

            // The radius is half of kXSize, so 2.5, and the circle is approximated with 8 edges.
            // The template body is created without a simulator.
            Geom TemplateGeom = GeomFactory.Instance.CreateCircleGeom(templateBody, kXSize * 0.5f, 8);

            m_TemplateGeoms.Add(TemplateGeom);
        }

       public override string GetRenderName()
       {
           return "Block_Head_01";
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // The test uses the square, not the circle, so a corner point such as (2.5, 2.5) counts
           // as a hit.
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
