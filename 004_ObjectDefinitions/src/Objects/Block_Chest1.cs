/*
 * Defines a 20-by-10 chest object for Fiji whose collision template is one rectangle of the same
 * size, matching the box its hit test uses. Each impact picks one of three sounds.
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
    class Block_Chest1 : Object
    {
        public Block_Chest1()
            : base("Block_Chest_01")
        {
            kXSize = 20;
            kYSize = 10f;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_01, Sounds.SoundType.Impact_02, Sounds.SoundType.Impact_07 };
            // Rand.Next(3) must give index 0, 1 or 2, which selects Impact_01, Impact_02 or
            // Impact_07.
            return opts[Rand.Next(opts.Length)];
        }

        /// <summary>
        /// The rectangle takes the full width and height, 20 by 10. The list is rebuilt on each
        /// call so templates never accumulate.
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
            return "Block_Chest_01";
        }
        /// <summary>
        /// Inclusive box with X from -10 to 10 and Y from -5 to 5: (10, 5) hits, while (10, 5.1)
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
