/*
 * Describes a round block offered in Fiji. Its template geom is an 8-sided circle whose radius
 * comes from its width, and it always reports the same impact sound. Its hit test uses the 8.125
 * by 10 rectangle around the origin.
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
    class Block_Skull1 : Object
    {
       public Block_Skull1() : base("Block_Skull_01") {
         kXSize = 8.125f;
         kYSize = 10.0f;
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

            // Only kXSize sets the circle's radius, 8.125 × 0.5 = 4.0625, so kYSize of 10 plays no
            // part in the geom.
            Geom TemplateGeom = GeomFactory.Instance.CreateCircleGeom(templateBody, kXSize * 0.5f, 8);

            m_TemplateGeoms.Add(TemplateGeom);
        }

       public override string GetRenderName()
       {
           return "Block_Skull_01";
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the origin. A point is a hit when |X| ≤
           // 4.0625 and |Y| ≤ 5.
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
