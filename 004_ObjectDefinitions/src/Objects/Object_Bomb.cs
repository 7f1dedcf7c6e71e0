/*
 * Defines the bomb object, offered in all four locations, with a circle body and a circle
 * collision template built in code; its constructor marks it explosive and sets its suspend zone
 * and destroyed type to the bomb values.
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
    class Object_Bomb : Object
    {
        public Object_Bomb()
            : base("Bomb_Bomb_01")
        {
            // Diameter 15.625 gives radius 7.8125, and the mass is 6 * 1.5625 * 1.5625 * 10 =
            // 146.484375.
            kXSize = 15.625f;
            kYSize = 15.625f;
            m_BodyShape = BodyShape.Circle;
            m_IsExplosive = true;
            m_SuspendZone = SuspendZoneType.Bomb;
            m_DestroyedType = DestroyedType.Bomb;
        }

        public override Location AvailableLocation()
        {
            return Location.All;
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();

            m_TemplateGeoms = new List<Geom>();
            Geom NewGeom = GeomFactory.Instance.CreateCircleGeom(TempBody, 0.5f * kXSize, 16);
            m_TemplateGeoms.Add(NewGeom);
        }

        public override string GetRenderName()
        {
            return "Bomb_Bomb_01";
        }

        /// <summary>
        /// One cursor name serves both push directions, where the base returns two different names.
        /// </summary>
        public override string GetPushCursorName() { return "Cursor_Explo"; }
        public override string GetPushCursorNameLeft() { return "Cursor_Explo"; }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Box test with half-extents 7.8125, covering the circle's bounding square.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
