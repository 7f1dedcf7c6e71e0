/*
 * Defines a 10 by 40 tree trunk block for Denali, which is the only object here set to that
 * location. It builds one rectangle collision template of its own size in m_TemplateGeoms,
 * matching its HitTest box. It picks one of two log impact sounds at random. Its sprite name
 * differs from the definition name passed to the base.
 */
using System;
using System.Collections.Generic;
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
    class Block_Treetrunk1 : Object
    {
        public Block_Treetrunk1()
            : base("Block_Treetrunk1")
        {
            kXSize = 10;
            kYSize = 40;
        }


        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] PossibleSounds = new Sounds.SoundType[2]{   // Array of possible sounds to play - add to this list to have more sounds
                Sounds.SoundType.Impact_Log,
                Sounds.SoundType.Impact_Log2
            };
            // Next(2) returns 0 or 1, giving both log sounds an equal chance.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }


        public override Location AvailableLocation()
        {
            return Location.Denali;
        }

        /// <summary>
        /// Builds a new one-element list on every call, replacing any earlier templates. The Body
        /// only owns the geom and is not added to a simulator here.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            m_TemplateGeoms.Add(GeomFactory.Instance.CreateRectangleGeom(templateBody, kXSize, kYSize));
        }

        public override string GetRenderName()
        {
            // This sprite name is not the same string as the definition name given to the base
            // constructor.
            return "Block_treetrunk_001";
        }

        /// <summary>
        /// Half sizes are 5 in X and 20 in Y, edges included, so (5, 20) hits and (5.1, 0) misses.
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
