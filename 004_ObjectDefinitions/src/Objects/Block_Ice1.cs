/*
 * Defines a 20 by 7.1875 ice block that is available only at the Matterhorn location and always
 * plays the ice impact sound. SetupGeomTemplates builds one rectangle geom of that size as its
 * template. HitTest checks a point against the same box, centred on the object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class Block_Ice1 : Object
    {
        public Block_Ice1() : base("Block_Ice_01")
        {
            kXSize = 20.0f;
            kYSize = 7.1875f;
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] options = {
                                       Sounds.SoundType.Impact_Ice,
                                   };

            // There is a single entry, so the index is always 0 and the sound is always
            // Impact_Ice. The array form leaves room for more sounds.
            return options[Rand.Next(options.Length)];
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            // This body exists only so the factory has something to build the geom on. The geom is
            // kept as a size template, not as a body in the simulation.
            Body body = new Body();

            m_TemplateGeoms = new List<Geom>();
            Geom geom = GeomFactory.Instance.CreateRectangleGeom(body, kXSize, kYSize);
            m_TemplateGeoms.Add(geom);
        }

        public override string GetRenderName()
        {
            return "Block_Ice_01";
        }

        /// <summary>
        /// Expects a vector relative to our location
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // The box spans ±10 on X and ±3.59375 on Y, and its edges count as hits. For example,
            // X = 10 passes and X = 10.01 fails.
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
