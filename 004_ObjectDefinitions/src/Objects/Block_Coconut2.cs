/*
 * Defines a Fiji coconut with an ellipse body and an ellipse collision template built in code, so
 * the base asset load is skipped; it always plays Impact_Coconut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class Block_Coconut2 : Object
    {
        public Block_Coconut2()
            : base("Block_Coconut_02")
        {
            // Ellipse radii are half these, 6.875 and 5; mass is 6 * 1.375 * 1.0 * 10 = 82.5.
            kXSize = 13.75f;
            kYSize = 10f;
            m_BodyShape = BodyShape.Elipse;
        }

        public override Location AvailableLocation()
        {
            return Location.Fiji;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_Coconut };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();

            m_TemplateGeoms = new List<Geom>();
            // TempBody only hosts the template; Instantiate copies this geom onto each real body.
            Geom NewGeom = GeomFactory.Instance.CreateEllipseGeom(TempBody, 0.5f * kXSize, 0.5f * kYSize, 16);
            m_TemplateGeoms.Add(NewGeom);
        }

        public override string GetRenderName()
        {
            return "Block_Coconut_02";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Bounding-box test, so points in the corners outside the ellipse still count as hits.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
