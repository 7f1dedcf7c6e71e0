/*
 * Defines a Fiji object with a rectangle body whose collision pieces come from the base asset
 * load; it picks one of three impact sounds at random on each call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Object_Definitions.Objects
{
    class Block_Octofroze1 : Object
    {
        public Block_Octofroze1()
            : base("Block_Octofroze_01")
        {
            // These sizes give Instantiate a mass of 6 * 1.984375 * 1.5 * 10 = 178.59375.
            kXSize = 19.84375f;
            kYSize = 15f;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_11 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override string GetRenderName()
        {
            return "Block_Octofroze_01";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive box test with half-extents 9.921875 and 7.5.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
