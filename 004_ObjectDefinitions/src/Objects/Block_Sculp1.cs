/*
 * Defines an 11.71875 by 20 sculpted block object for Cyprus, with a sprite name, a random impact
 * sound and a rectangular hit test. The sizes set in the constructor are the bounds that HitTest
 * checks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Samples.Demos;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Controllers;

namespace Object_Definitions.Objects
{
    class Block_Sculp1 : Object
    {
        public Block_Sculp1()
            : base("Block_Sculp_01")
        {
            kXSize = 11.71875f;
            kYSize = 20;
        }

        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[2]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_12,
                Sounds.SoundType.Impact_13
            };
            // Next(2) returns 0 or 1, picking either sound with equal chance.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }

        public override string GetRenderName()
        {
            return "Block_Sculp_01";
        }

        /// <summary>
        /// Half sizes are 5.859375 in X and 10 in Y, edges included, so (5.859375, 10) hits and (6,
        /// 0) misses.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2f) return false;
            if (ObjectSpacePos.X > kXSize / 2f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2f) return false;
            if (ObjectSpacePos.Y > kYSize / 2f) return false;
            return true;
        }
    }
}
