/*
 * Defines a 20 by 7.1875 brick object for Cyprus. It builds its own collision template, a single
 * rectangle geom of the object's size held in m_TemplateGeoms, so the physics shape matches the
 * HitTest box. Impact sounds are chosen at random from two.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;

namespace Object_Definitions.Objects
{
    class Block_Brick1 : Object
    {
        public Block_Brick1()
            : base("Block_Brick_01")
        {
            kXSize = 20;
            kYSize = 7.1875f;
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
            // Next(2) returns 0 or 1, giving each brick sound an equal chance.
            return PossibleSounds[Rand.Next(PossibleSounds.Length)];  // Pick one at random
        }

        /// <summary>
        /// Creates a new list on every call, replacing any earlier templates. The new Body is not
        /// added to any simulator here; it only gives the factory an owner for the geom.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            Geom myGeom = GeomFactory.Instance.CreateRectangleGeom(templateBody, kXSize, kYSize);
            m_TemplateGeoms.Add(myGeom);
        }

        public override string GetRenderName()
        {
            return "Block_Brick_01";
        }
        /// <summary>
        /// The bounds are ±10 in X and ±3.59375 in Y with edges included, so (10, 3.59375) hits and
        /// (0, 3.6) misses.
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
