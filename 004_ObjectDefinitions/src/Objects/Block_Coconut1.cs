/*
 * Defines an oval coconut object for Fiji, 7.65625 wide and 10 tall, with one elliptical collision
 * template sized from those dimensions. Its hit test uses the bounding rectangle, and every impact
 * uses the coconut sound.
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
    class Block_Coconut1 : Object
    {
        public Block_Coconut1()
            : base("Block_Coconut_01")
        {
            kXSize = 7.65625f;
            kYSize = 10;
            m_BodyShape = BodyShape.Elipse;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            // The radii are half the sizes, 3.828125 across and 5 up, and the ellipse is traced
            // with 16 edges. The list is replaced on each call.
            Geom CoconutHole = GeomFactory.Instance.CreateEllipseGeom(TempBody, kXSize * 0.5f, kYSize * 0.5f, 16);
            m_TemplateGeoms.Add(CoconutHole);
        }
        public override string GetRenderName()
        {
            return "Block_Coconut_01";
        }

        public override Sounds.SoundType GetImpactSound()
        {
            // There is only one entry, so index 0 is the only valid pick.
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_Coconut };
            return opts[Rand.Next(opts.Length)];
        }

        /// <summary>
        /// This is a bounding-box test, so corners outside the ellipse such as (3.8, 4.9) still
        /// count as hits.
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
