/*
 * Defines a 2.5-by-30 ski spear for Matterhorn that keeps the inherited collision geometry and
 * adds its sizes, render name, two impact sounds and a box hit test.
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
    class Spear_Ski1 : Object
    {
        public Spear_Ski1()
            : base("Spear_Ski_01")
        {
            kXSize = 2.5f;
            kYSize = 30f;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // Rand.Next(2) must give 0 or 1, which selects Impact_17 or Impact_02.
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_17, Sounds.SoundType.Impact_02};
            return opts[Rand.Next(opts.Length)];
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override string GetRenderName()
        {
            return "Spear_Ski_01";
        }

        /// <summary>
        /// The half-extents are 1.25 and 15, with edges included: (1.25, 15) hits, while (1.3, 0)
        /// does not.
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
