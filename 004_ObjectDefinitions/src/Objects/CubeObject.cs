/*
 * Defines a unit cube object with the default rectangle body and a 1 by 1 rectangle collision
 * template made in code; it is assigned to no location and keeps the base impact sound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Object_Definitions.Objects;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Objects
{
    class CubeObject : Object
    {
        public CubeObject()
            : base("Cube")
        {
            // Both sizes fall below kMinSizeForMass after scaling, so the mass is 6 * 0.5 * 0.5 *
            // 10 = 15, and MaxIdleTime is 1.0 since neither size exceeds 2.
            kXSize = 1.0f;
            kYSize = 1.0f;
        }

        public override Location AvailableLocation()
        {
            return Location.None;
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();

            m_TemplateGeoms = new List<Geom>();
            m_TemplateGeoms.Add(GeomFactory.Instance.CreateRectangleGeom(TempBody, kXSize, kYSize));
        }

        public override string GetRenderName()
        {
            return "Cube";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive test against half-extents of 0.5.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
