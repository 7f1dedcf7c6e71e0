/*
 * Defines a thin Denali object with a rectangle body, collision pieces loaded by the base, and one
 * of two impact sounds picked at random.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class Spear_Stick1 : Object
    {
        public Spear_Stick1()
            : base("Spear_Stick_01")
        {
            // Width scales to 0.15625, below kMinSizeForMass, so the mass uses 0.5: 6 * 0.5 * 3 *
            // 10 = 90.
            kXSize = 1.5625f;
            kYSize = 30f;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_17, Sounds.SoundType.Impact_02 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override Location AvailableLocation()
        {
            return Location.Denali;
        }

        public override string GetRenderName()
        {
            // The collision asset is loaded under this string, which differs from the name hashed
            // into ID.
            return "Spear_Stick_001";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive test with half-extents 0.78125 and 15.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
