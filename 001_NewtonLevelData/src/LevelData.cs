/*
 * Holds the full description of one level as plain settable properties with no logic of its own:
 * the static geometry, placed objects, connectors, enemy portals, two parallel sets of spawn
 * timing, starting inventory, speech lines and five win-condition counters. The nested classes are
 * simple property bags, so any code that builds or reads a level fills these lists and maps
 * directly.
 */
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace NewtonLevelData
{
    public class LevelData
    {
        public List<Block> Blocks { get; set; }
        /// <summary>
        /// Within LevelData the name Object resolves to the nested LevelData.Object class below,
        /// not to System.Object, so this list holds placed level objects.
        /// </summary>
        public List<Object> Objects { get; set; }
        public List<Connector> Connectors { get; set; }

        public List<Portal> Portals { get; set; }
        /// <summary>
        /// Two-level map from int keys to an inner int-to-int map; callers must create each inner
        /// dictionary before adding to it.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> PortalTypeEnemyCounts { get; set; }

        public int StartingBottles { get; set; }
        public float BottleFillRate { get; set; }
        public float StartingRadius { get; set; }

        public float DelayBeforeSpawning { get; set; }
        public float TimeBetweenSpawns1 { get; set; }
        public float TimeBetweenSpawns2 { get; set; }
        public float SpawnTimeVariation { get; set; }

        /// <summary>
        /// Same four timing values as the group above, kept as a separate set with the Grey suffix.
        /// </summary>
        public float DelayBeforeSpawningGrey { get; set; }
        public float TimeBetweenSpawns1Grey { get; set; }
        public float TimeBetweenSpawns2Grey { get; set; }
        public float SpawnTimeVariationGrey { get; set; }

        public Dictionary<int, int> Inventory { get; set; }

        public List<SpeechLine> SpeechLines { get; set; }

        public int Win_KillXEnemies { get; set; }
        public int Win_WithXAttacks { get; set; }
        public int Win_SurviveXSeconds { get; set; }
        public int Win_DestroyXPortals { get; set; }
        public int Win_BreakXBones { get; set; }

        public class Block
        {
            public Vertices Vertices { get; set; }
            public int TypeID { get; set; }
            public List<Vector2> ExplosionPoints { get; set; }
        }

        public class Object
        {
            public Vector2 Position { get; set; }
            public float Rotation { get; set; }
            public int TypeID { get; set; }
        }

        public class Connector
        {
            public Vector2 EndPos1 { get; set; }
            public Vector2 EndPos2 { get; set; }
            public int TypeID { get; set; }
            public float Tension { get; set; }
        }

        public class Portal
        {
            public Vector2 Position { get; set; }
            public int TypeID { get; set; }
        }

        public class SpeechLine
        {
            public bool ScientistSays { get; set; }
            public string Text { get; set; }

            /// <summary>
            /// Parameterless constructor lets a SpeechLine be created empty and filled in through
            /// its setters.
            /// </summary>
            public SpeechLine()
            {
            }

            public SpeechLine(bool ScientistSays, string Text)
            {
                this.ScientistSays = ScientistSays;
                this.Text = Text;
            }
        }
    }
}
