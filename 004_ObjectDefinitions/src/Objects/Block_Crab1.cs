/*
 * Describes an 18.125 by 9.375 block offered in Fiji. It has a single impact sound, one
 * rectangular template geom and a point hit test against that same rectangle.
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
    class Block_Crab1 : Object
    {
       public Block_Crab1() : base("Block_Crab_01") {
         kXSize = 18.125f;
         kYSize = 9.375f;
       }

       public override Location AvailableLocation()
       {
           return Location.Fiji;
       }
       
       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_Crab };
         // With a single option, the index can only select the crab impact sound.
         return options[Object.Rand.Next(options.Length)];
       }

        /// <summary>
        /// Replaces any earlier template list with a new one that holds one rectangle geom, sized
        /// from the kXSize and kYSize set in the constructor. The factory overload takes no
        /// simulator, so the template body and geom are built without one.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();

            Geom TemplateGeom = GeomFactory.Instance.CreateRectangleGeom(templateBody, kXSize, kYSize);

            m_TemplateGeoms.Add(TemplateGeom);
        }

       public override string GetRenderName()
       {
           return "Block_Crab_01";
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the origin. A point is a hit when |X| ≤
           // 9.0625 and |Y| ≤ 4.6875.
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
