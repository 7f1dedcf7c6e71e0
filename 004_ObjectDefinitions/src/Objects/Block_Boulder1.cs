/*
 * Defines a round boulder object for Fiji, 20 units across, whose one circular collision template
 * has radius kXSize * 0.5 = 10. The hit test checks the bounding square rather than the circle,
 * and each impact chooses among three sounds.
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
    class Block_Boulder1 : Object
    {
        public Block_Boulder1()
            : base("Block_Boulder_01")
        {
            kXSize = 20;
            kYSize = 20f;
            m_BodyShape = BodyShape.Circle;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_08, Sounds.SoundType.Impact_09, Sounds.SoundType.Impact_12
            };
            return opts[Rand.Next(opts.Length)];
        }

        /// <summary>
        /// A fresh local body exists only to build the template. The list is replaced rather than
        /// appended to on each call, and the circle uses 16 edges.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            Geom Boulder = GeomFactory.Instance.CreateCircleGeom(TempBody, kXSize * 0.5f, 16);
            m_TemplateGeoms.Add(Boulder);
        }
        public override string GetRenderName()
        {
            return "block_Boulder_01";
        }
        /// <summary>
        /// This is a square test from -10 to 10 on each axis, so a point like (9, 9) counts as a
        /// hit even though it lies beyond the radius-10 circle.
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
