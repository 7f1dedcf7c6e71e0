/*
 * Defines a circular blade object for Fiji, 10 units across, whose single circular collision
 * template is tagged as slicing. The editor hit test uses the square bounding box rather than the
 * circle, and each impact picks one of three sounds.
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
    class Blade_Shell1 : Object
    {
        /// <summary>
        /// The circle shape has diameter 10; the geometry below derives its radius from kXSize.
        /// </summary>
        public Blade_Shell1()
            : base("Blade_Shell_01")
        {
            kXSize = 10;
            kYSize = 10;
            m_BodyShape = BodyShape.Circle;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        /// <summary>
        /// Replaces the template list on each call so repeated setup does not stack geoms. The
        /// radius is kXSize * 0.5 = 5 with 16 edges, and the Slicing tag is stored on the template
        /// itself.
        /// </summary>
        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();
            m_TemplateGeoms = new List<Geom>();
            Geom Blade = GeomFactory.Instance.CreateCircleGeom(TempBody, kXSize * 0.5f, 16);
            Blade.Tag = new ObjectGeomSetup.GeomInfo { Special = ObjectGeomSetup.GeomInfo.SpecialAttribute.Slicing };
           
            m_TemplateGeoms.Add(Blade);
        }
        public override string GetRenderName()
        {
            return "Blade_Shell_01";
        }

        /// <summary>
        /// This is an inclusive square test, so a corner point such as (4.9, 4.9) counts as a hit
        /// even though it lies outside the radius-5 circle.
        /// </summary>
        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            if (ObjectSpacePos.X < -kXSize / 2) return false;
            if (ObjectSpacePos.X > kXSize / 2) return false;
            if (ObjectSpacePos.Y < -kYSize / 2) return false;
            if (ObjectSpacePos.Y > kYSize / 2) return false;
            return true;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] opts = { Sounds.SoundType.Impact_06, Sounds.SoundType.Impact_17, Sounds.SoundType.Impact_Crab };
            return opts[Rand.Next(opts.Length)];
        }
    }
}
