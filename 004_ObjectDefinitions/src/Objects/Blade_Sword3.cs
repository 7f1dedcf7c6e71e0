/*
 * Defines a thin rectangular sword object that has no geometry override, so its collision template
 * comes from the inherited implementation. Its hit test spans X from -2.5 to 2.5 and Y from -10 to
 * 10 in object space, and each impact draws one of three sounds.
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
    /// <summary>
    /// Sword blade, 5 by 20, for Cyprus; its collision asset marks its polygon as slicing.
    /// </summary>
    class Blade_Sword3 : Object
    {
        public Blade_Sword3()
            : base("Blade_Sword_03")
        {
            kXSize = 5f;
            kYSize = 20f;
        }

        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override string GetRenderName()
        {
            return "Blade_Sword_03";
        }

        /// <summary>
        /// Edges count as hits because the comparisons are strict: (2.5, 10) is inside, while
        /// (2.51, 0) is not.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2) return false;
            if (ObjectSpacePos.X > kXSize / 2) return false;
            if (ObjectSpacePos.Y < -kYSize / 2) return false;
            if (ObjectSpacePos.Y > kYSize / 2) return false;
            return true;
        }

        /// <summary>
        /// Rand.Next(opts.Length) must yield an index from 0 to 2, and the entry at that index is
        /// returned.
        /// </summary>
        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_01, Sounds.SoundType.Impact_02, Sounds.SoundType.Impact_04 };
            return opts[Rand.Next(opts.Length)];
        }
    }
}
