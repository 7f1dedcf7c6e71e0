/*
 * Defines a 9.0625 by 30 sculpted block object for Cyprus, with a sprite name, a random impact
 * sound and a rectangular hit test. The constructor's sizes are the bounds that HitTest checks.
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
    class Block_Sculp2 : Object
    {
        public Block_Sculp2()
            : base("Block_Sculp_02")
        {
            kXSize = 9.0625f;
            kYSize = 30;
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
            return "Block_Sculp_02";
        }

        /// <summary>
        /// Half sizes are 4.53125 in X and 15 in Y, edges included, so (4.53125, -15) hits and (0,
        /// 15.1) misses.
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
