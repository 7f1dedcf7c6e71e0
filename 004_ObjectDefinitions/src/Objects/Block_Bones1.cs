/*
 * Defines a 10-by-10 bones block for Fiji that keeps the inherited collision geometry and adds
 * only its sizes, render name, impact sound and box hit test.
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
    class Block_Bones1 : Object
    {
        public Block_Bones1()
            : base("Block_Bones_01")
        {
            kXSize = 10;
            kYSize = 10;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        /// <summary>
        /// The render name is a separate string that differs in case and digits from the definition
        /// name passed to the base constructor, so renaming one leaves the other unchanged.
        /// </summary>
        public override string GetRenderName()
        {
            return "block_Bones_001";
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // With a single entry the only in-range index is 0, so this always returns Impact_03.
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_03 };
            return opts[Rand.Next(opts.Length)];
        }

        /// <summary>
        /// The box spans -5 to 5 on both axes, with edges included.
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
