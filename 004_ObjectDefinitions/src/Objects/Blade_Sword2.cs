/*
 * Defines a second sword blade object, 5 by 20 and available in Cyprus. It has the same sizes,
 * location and impact sounds as Blade_Sword1 but its own name and sprite. The constructor sizes
 * drive the rectangular hit test, and impact sounds are picked at random from three.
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
    class Blade_Sword2 : Object
    {
        public Blade_Sword2()
            : base("Blade_Sword_02")
        {
            kXSize = 5;
            kYSize = 20;
        }

        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override string GetRenderName()
        {
            return "Blade_Sword_02";
        }
        /// <summary>
        /// The division by 2f keeps the half sizes in floating point, giving bounds of ±2.5 in X
        /// and ±10 in Y. A point exactly on an edge counts as a hit.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2f) return false;
            if (ObjectSpacePos.X > kXSize / 2f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2f) return false;
            if (ObjectSpacePos.Y > kYSize / 2f) return false;
            return true;
        }


        #region Audio
        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[3]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_01,
                Sounds.SoundType.Impact_02,
                Sounds.SoundType.Impact_04
            };
            // The index stays within range for any array length, so the sound list can grow
            // freely.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }

        #endregion

    }
}
