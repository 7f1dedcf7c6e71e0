/*
 * Describes a 15.46875 by 30 block offered in the Denali location. It gives the block's render
 * name, picks one of three impact sounds at random, and tests whether a point in object space
 * falls inside the block's rectangle.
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
    class Block_Bear : Object
    {
       public Block_Bear() : base("Block_Bear") {
         kXSize = 15.46875f;
         kYSize = 30f;
       }

       public override Location AvailableLocation()
       {
           return Location.Denali;
       }

       public override string GetRenderName()
       {
           return "block_Bear_01";
       }

       public override Sounds.SoundType GetImpactSound()
       {
         Sounds.SoundType[] options = { Sounds.SoundType.Impact_Bear, Sounds.SoundType.Impact_12, Sounds.SoundType.Impact_13 };
         // The options array is rebuilt on each call, and Next(options.Length) picks one of the
         // three sounds by index.
         return options[Object.Rand.Next(options.Length)];
       }

       public override bool HitTest(Vector2 ObjectSpacePos)
       {
           // This is an inclusive box test centred on the object's origin. A point is a hit only
           // if |X| ≤ 7.734375 and |Y| ≤ 15, so a point exactly on an edge still counts.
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
