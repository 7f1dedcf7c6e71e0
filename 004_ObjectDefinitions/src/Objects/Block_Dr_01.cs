/*
 * Defines an 11.40625-by-24.0625 block for Matterhorn that relies on the inherited collision
 * geometry and adds a box hit test and three impact sounds.
 */
using System;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Content;

namespace Object_Definitions.Objects
{
    class Block_Dr_01 : Object
    {
        public Block_Dr_01()
            : base("Block_Dr_01")
        {
            kXSize = 11.40625f;
            kYSize = 24.0625f;
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override string GetRenderName()
        {
            return "block_Dr_01";
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // The order of entries only decides which index maps to which sound; Rand.Next(3) must
            // give 0, 1 or 2.
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_11 };
            return opts[Rand.Next(opts.Length)];
        }


        /// <summary>
        /// The half-extents are 5.703125 and 12.03125, and points on those edges count as hits.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2) return false;
            if (ObjectSpacePos.X > kXSize / 2) return false;
            if (ObjectSpacePos.Y < -kYSize / 2) return false;
            if (ObjectSpacePos.Y > kYSize / 2) return false;
            return true;
        }
    }
}
