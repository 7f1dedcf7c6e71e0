/*
 * Defines a 5 by 20 sword blade object for Cyprus, with its sprite name, a random impact sound and
 * a rectangular hit test. The sizes set in the constructor are what HitTest uses as its bounds.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;

namespace Object_Definitions.Objects
{
    class Blade_Sword1 : Object
    {
        public Blade_Sword1()
            : base("Blade_Sword_01")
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
            return "Blade_Sword_01";
        }

        #region Audio
        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[3]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_01,
                Sounds.SoundType.Impact_02,
                Sounds.SoundType.Impact_04
            };
            // Rand.Next(Length) yields 0 to Length - 1, so an added entry is picked without other
            // changes.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }

        #endregion

        /// <summary>
        /// Treats the point as inside a box centred on the object's origin, with edges counted as
        /// inside. With 5 by 20, X from -2.5 to 2.5 and Y from -10 to 10 pass, so (2.5, 0) hits and
        /// (2.6, 0) misses.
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
