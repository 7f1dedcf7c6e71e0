/*
 * Defines a Matterhorn snowball with a circle body and a circle collision template built in code
 * instead of a loaded asset; it always plays Impact_Bear.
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
    class Block_Snowball1 : Object
    {
        public Block_Snowball1()
            : base("Block_Snowball_01")
        {
            // The circle uses only kXSize, halved to radius 10; both sizes still feed the mass, 6
            // * 2 * 2 * 10 = 240, and the hit box.
            kXSize = 20.0f;
            kYSize = 20.0f;
            m_BodyShape = BodyShape.Circle;
        }

        public override Location AvailableLocation()
        {
            return Location.Matterhorn;
        }

        public override Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_Bear };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public override void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();

            m_TemplateGeoms = new List<Geom>();
            // Radius 10 with 16 edges; TempBody only hosts the template until Instantiate copies
            // it.
            Geom NewGeom = GeomFactory.Instance.CreateCircleGeom(TempBody, 0.5f * kXSize, 16);
            m_TemplateGeoms.Add(NewGeom);
        }

        public override string GetRenderName()
        {
            return "Block_Snowball_01";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Square test, so points in the corners outside the snowball also count as hits.
            if (ObjectSpacePos.X < -kXSize / 2.0f) return false;
            if (ObjectSpacePos.X > kXSize / 2.0f) return false;
            if (ObjectSpacePos.Y < -kYSize / 2.0f) return false;
            if (ObjectSpacePos.Y > kYSize / 2.0f) return false;
            return true;
        }
    }
}
