/*
 * Defines a Fiji object with a rectangle body, collision pieces loaded by the base from the
 * Block_Fish_01 asset, and one of two impact sounds chosen at random.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Object_Definitions.Objects
{
    class Block_Fish1 : Object
    {
        public Block_Fish1()
            : base("Block_Fish_01")
        {
            kXSize = 13.125f;
            kYSize = 29.6875f;

        }

        public override string GetRenderName()
        {
            return "Block_Fish_01";
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // Rand.Next(2) returns 0 or 1, so each sound has an even chance.
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_03, Sounds.SoundType.Impact_04 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // A point exactly on an edge counts as a hit; the half-extents are 6.5625 and
            // 14.84375.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
