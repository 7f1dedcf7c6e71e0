/*
 * Defines a 20 by 6.71875 spring object available in every location. Its constructor sets base
 * fields for a square body, explosive handling, a spring suspend zone and a spring destroyed type.
 * It builds one rectangle collision template of its size. After the base creates each body, it
 * raises the friction on every geom so the spring stays put. It also supplies its own push
 * cursors, an in-hand sprite and a rectangular hit test.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Samples.Demos;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Controllers;

namespace Object_Definitions.Objects
{
    class Object_Spring : Object
    {
        const float kFrictionCoefficient = 2; // Very high, so it doesn't slide around!

        public Object_Spring()
            : base("Spring_Spring_01")
        {
            kXSize = 20;
            kYSize = 6.71875f;
            m_BodyShape = BodyShape.Square;
            m_IsExplosive = true;
            m_SuspendZone = SuspendZoneType.Spring;
            m_DestroyedType = DestroyedType.Spring;
        }

        public override Location AvailableLocation()
        {
            // Location.All, unlike the other objects here, which each return a single location.
            return Location.All;
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body templateBody = new Body();
            // Each call replaces the template list with a new one holding a single rectangle.
            m_TemplateGeoms = new List<Geom>();
            Geom myGeom = GeomFactory.Instance.CreateRectangleGeom(templateBody, kXSize, kYSize);
            m_TemplateGeoms.Add(myGeom);
        }

        public override Body Instantiate(PhysicsSimulator Simulator)
        {
            // Friction can only be raised after base.Instantiate has created the body and put its
            // geom list in Tag.
            Body NewBody = base.Instantiate(Simulator);
            // "as" yields null when Tag is not a List<Geom>, and the foreach then throws
            // NullReferenceException.
            List<Geom> GeomList = NewBody.Tag as List<Geom>;
            foreach (Geom CurGeom in GeomList)
            {
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
            }
            return NewBody;
        }


        public override string GetRenderName()
        {
            return "Spring_Spring_01";
        }

        public override string GetPushCursorName()
        {
            return "Cursor_Spring";
        }

        /// <summary>
        /// The left and right push cursors share one sprite.
        /// </summary>
        public override string GetPushCursorNameLeft()
        {
            return "Cursor_Spring";
        }

        public override string GetInHandRenderName()
        {
            // The in-hand sprite is a different asset from the placed sprite that GetRenderName
            // returns.
            return "Spring_Spring_00";  // Kludge
        }

        /// <summary>
        /// Half sizes are 10 in X and 3.359375 in Y, edges included, so (10, 3.359375) hits and (0,
        /// 3.4) misses.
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
