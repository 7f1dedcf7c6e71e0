/*
 * Defines a 10 by 5 lime block object for Cyprus, with one impact sound, a sprite name and a
 * rectangular hit test centred on the object's origin.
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
    class Block_Lime1 : Object
    {
        public Block_Lime1()
            : base("Block_Lime_01")
        {
            kXSize = 10;
            kYSize = 5;
        }


        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[1]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_11
            };
            // With one entry, Rand.Next(1) always returns 0, but the random pick still works
            // unchanged if more sounds are added.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }


        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override string GetRenderName()
        {
            return "Block_Lime_01";
        }
        /// <summary>
        /// The half sizes are 5 and 2.5, so (5, 2.5) is a hit and (5.1, 0) is not. Points are in
        /// object space, relative to the block's centre.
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
