/*
 * Describes a tall, narrow 7.5 by 20 block offered in Fiji. It builds one rectangular template
 * geom of that size, picks one of three impact sounds at random, and hit-tests points against the
 * same rectangle.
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
    class Block_Figi1 : Object
    {
      public Block_Figi1() : base("Block_Figi_01") {
         kXSize = 7.5f;
         kYSize = 20f;
       }

       public override Location AvailableLocation()
       {
           return Location.Fiji;
       }

        /// <summary>
        /// Replaces any earlier template list with a new one that holds a single 7.5 by 20
        /// rectangle geom. The geom sits on a fresh body, and the overload used takes no simulator.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();

            Geom TemplateGeom = GeomFactory.Instance.CreateRectangleGeom(templateBody, kXSize, kYSize);

            m_TemplateGeoms.Add(TemplateGeom);
        }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_11 };
         // Next(options.Length) picks one of the three sounds by index into an array that is
         // rebuilt on each call.
         return options[Object.Rand.Next(options.Length)];
       }

       public override string GetRenderName()
       {
           return "block_Figi_01";
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the origin. A point is a hit when |X| ≤ 3.75
           // and |Y| ≤ 10.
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
