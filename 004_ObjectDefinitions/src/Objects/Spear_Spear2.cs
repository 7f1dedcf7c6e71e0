/*
 * Defines a 5.15625-by-30 spear for Fiji that keeps the inherited collision geometry and adds its
 * sizes, render name, two impact sounds and a box hit test.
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
    class Spear_Spear2 : Object
    {
        public Spear_Spear2()
            : base("Spear_Spear_02")
        {
            kXSize = 5.15625f;
            kYSize = 30f;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // Rand.Next(2) must give 0 or 1, which selects Impact_17 or Impact_02.
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_17, Sounds.SoundType.Impact_02 };
            return opts[Rand.Next(opts.Length)];
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override string GetRenderName()
        {
            return "Spear_Spear_02";
        }

        /// <summary>
        /// The half-extents are 2.578125 and 15, with edges included: (2.578125, 15) hits, while
        /// (2.6, 0) does not.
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
