/*
 * Defines a 2.5 by 30 spear object for Cyprus, with a sprite name, a random pick of two impact
 * sounds and a rectangular hit test. The sizes set in the constructor are the bounds HitTest uses.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework.Content;

namespace Object_Definitions.Objects
{
    class Spear_Spear1 : Object
    {
        public Spear_Spear1()
            : base("Spear_Spear_01")
        {
            kXSize = 2.5f;
            kYSize = 30;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[2]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_17,
                Sounds.SoundType.Impact_02
            };
            // Next(2) returns 0 or 1, giving either sound an equal chance.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }


        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override string GetRenderName()
        {
            return "Spear_Spear_01";
        }
        /// <summary>
        /// Half sizes are 1.25 in X and 15 in Y, edges included, so (1.25, 15) hits and (1.3, 0)
        /// misses.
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
