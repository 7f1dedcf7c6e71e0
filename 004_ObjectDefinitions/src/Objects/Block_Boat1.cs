/*
 * Describes a 42.03125 by 20 block offered in Fiji. It gives the block's render name, picks one of
 * three impact sounds at random, and tests whether a point in object space falls inside the
 * block's rectangle.
 */
using System;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Object_Definitions.Objects
{
   /// <summary>
   /// This object definition represents a generic block
   /// </summary>
    class Block_Boat1 : Object
    {
       public Block_Boat1() : base("Block_Boat_01") {
         kXSize = 42.03125f;
         kYSize = 20.0f;
       }

       public override Location AvailableLocation()
       {
           return Location.Fiji;
       }

       public override string GetRenderName()
       {
           return "Block_Boat_01";
       }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_11, Sounds.SoundType.Impact_Log2 };
         // Next(options.Length) picks one of the three sounds by index into an array that is
         // rebuilt on each call.
         return options[Object.Rand.Next(options.Length)];
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the origin. A point is a hit when |X| ≤
           // 21.015625 and |Y| ≤ 10, and points on the edges count as hits.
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
