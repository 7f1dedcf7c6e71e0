/*
 * Defines a Matterhorn object with a rectangle body, collision pieces loaded from the asset named
 * by its render name, and one of three impact sounds picked at random.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class Block_Dr_02 : Object
    {
        public Block_Dr_02()
            : base("Block_Dr_02")
        {
            kXSize = 9.375f;
            kYSize = 23.4375f;
        
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override string GetRenderName()
        {
            // This string also builds the collision asset path, and its lowercase first letter
            // differs from the name hashed into the ID.
            return "block_Dr_02";
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_11 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive box test against half-extents 4.6875 and 11.71875.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
