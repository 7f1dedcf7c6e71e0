/*
 * Defines a long, thin Matterhorn object with a rectangle body, collision pieces loaded from its
 * render-name asset, and one of two impact sounds chosen at random.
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
    class Spear_Ski2 : Object
    {
        public Spear_Ski2()
            : base("Spear_Ski_02")
        {
            // Width 2.5 scales to 0.25 and is clamped to 0.5 for the mass, giving 6 * 0.5 * 3 * 10
            // = 90; the height of 30 makes MaxIdleTime 5.0.
            kXSize = 2.5f;
            kYSize = 30f;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_17, Sounds.SoundType.Impact_02 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override string GetRenderName()
        {
            return "Spear_Ski_02";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive test with half-extents 1.25 and 15.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
