/*
 * Gives this block its sprite name, a random choice of two impact sounds, and a hit test over a
 * box the size set in the constructor. Points are tested in object space around the block's
 * centre.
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
    /// <summary>
    /// Block_Sculp3 is a 9.84375 by 26.875 block for Cyprus.
    /// </summary>
    class Block_Sculp3 : Object
    {
        public Block_Sculp3()
            : base("Block_Sculp_03")
        {
            kXSize = 9.84375f;
            kYSize = 26.875f;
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
            return "Block_Sculp_03";
        }

        /// <summary>
        /// Half sizes are 4.921875 in X and 13.4375 in Y, edges included, so (4.921875, 13.4375)
        /// hits and (5, 0) misses.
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
