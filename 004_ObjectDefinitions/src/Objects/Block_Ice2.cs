/*
 * Describes a 20 by 7.1875 block offered in the Matterhorn location. It builds one rectangular
 * template geom of that size, always reports the ice impact sound, and hit-tests points against
 * the same rectangle.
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
    class Block_Ice2 : Object
    {
       public Block_Ice2() : base("Block_Ice_02") {
         kXSize = 20f;
         kYSize = 7.1875f;
       }

       public override Location AvailableLocation()
       {
           return Location.Matterhorn;
       }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_Ice };
         // With only one option, the index always selects the ice impact sound.
         return options[Object.Rand.Next(options.Length)];
       }

        /// <summary>
        /// Replaces any earlier template list with a new one that holds a single 20 by 7.1875
        /// rectangle geom. The geom sits on a fresh body created without a simulator.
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
           return "Block_Ice_02";
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the origin. A point is a hit when |X| ≤ 10
           // and |Y| ≤ 3.59375.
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
