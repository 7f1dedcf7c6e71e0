/*
 * A data holder describing an object's collision shapes as a list of polygons. Each polygon has
 * its vertices and a tag marking it as normal, slicing or spearing.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;

namespace Object_Definitions
{
    public class ObjectGeomSetup
    {
        public List<GeomInfo> GeomList { get; set; }

        public class GeomInfo
        {
            /// <summary>
            /// Marks how a shape acts on contact; Normal is the default value of the property.
            /// </summary>
            public enum SpecialAttribute
            {
                Normal,
                Slicing,
                Spearing
            }

            public List<Vector2> Vertices { get; set; }
            public SpecialAttribute Special { get; set; }
        }
    }
}
