/*
 * Defines a 10-by-40 pillar for Cyprus whose single rectangular collision template matches the box
 * its hit test uses. Each impact draws from three sounds.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Content;


namespace Object_Definitions.Objects
{
    class Block_Pillar1 : Object
    {
        /// <summary>
        /// The definition name passed to the base differs from the render name returned below, so
        /// changing one does not change the other.
        /// </summary>
        public Block_Pillar1()
            : base("Block_Pillar1")
        {
            kXSize = 10.0f;
            kYSize = 40.0f;
        }

        public override Location AvailableLocation()
        {
            return Location.Cyprus;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_11 };
            return opts[Rand.Next(opts.Length)];
        }

        /// <summary>
        /// Builds a full-size 10-by-40 rectangle on a fresh local body, and the list is replaced on
        /// each call so templates do not pile up.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            Geom Box = GeomFactory.Instance.CreateRectangleGeom(TempBody, kXSize, kYSize);
            m_TemplateGeoms.Add(Box);
        }
        public override string GetRenderName()
        {
            return "Block_Pillar_01";
        }
        /// <summary>
        /// Inclusive box with X from -5 to 5 and Y from -20 to 20: (5, 20) hits, while (5, 20.1)
        /// does not.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2) return false;
            if (ObjectSpacePos.X > kXSize / 2) return false;
            if (ObjectSpacePos.Y < -kYSize / 2) return false;
            if (ObjectSpacePos.Y > kYSize / 2) return false;
            return true;
        }
    }
}
