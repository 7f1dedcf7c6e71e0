/*
 * Defines a tall, thin fishing-spear object, 5.15625 wide and 30 high, that is available at the
 * Denali location. Its impact sound is picked at random from two sounds on each call. HitTest
 * checks whether a point lies within a box of that size, centred on the object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class Spear_Fishrod1 : Object
    {
        public Spear_Fishrod1() : base("Spear_Fishrod_01")
        {
            kXSize = 5.15625f;
            kYSize = 30.0f;
        }

        public override Location AvailableLocation()
        {
            return Location.Denali;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] options = {
                                       Sounds.SoundType.Impact_17,
                                       Sounds.SoundType.Impact_02,
                                   };

            // Rand picks index 0 or 1, so each impact may play either sound.
            return options[Rand.Next(options.Length)];
        }

        public override string GetRenderName()
        {
            return "Spear_Fishrod_01";
        }

        /// <summary>
        /// Expects a vector relative to our location
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // The half-extents are 2.578125 on X and 15 on Y, and points exactly on an edge count
            // as hits. For example, Y = -15 hits and Y = -15.1 misses.
            if (ObjectSpacePos.X < -kXSize / 2.0f)
                return false;
            if (ObjectSpacePos.X > kXSize / 2.0f)
                return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f)
                return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f)
                return false;
            return true;
        }
    }
}
