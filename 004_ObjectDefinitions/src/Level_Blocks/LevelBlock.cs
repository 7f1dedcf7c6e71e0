/*
 * Builds static polygon bodies for level blocks from a vertex list and keeps a registry of block
 * kinds keyed by the hash of their names. Instantiate shapes the collision geometry to fit the
 * simulator's narrow-phase collider. It stores that geometry in the body's Tag, where subclasses
 * read it back to change friction. Subclasses supply the colour and may report an explosion kind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace Object_Definitions.Level_Blocks
{
    public abstract class LevelBlock : ObjectDefinition
    {
        public LevelBlock(string Name)
            : base(Name)
        {

        }

        public virtual Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            Body NewBody = BodyFactory.Instance.CreatePolygonBody(Simulator, VertList, 100);

            // With SAT, the outline is split into pieces that are each added to the simulator, and
            // Tag holds the List<Geom>. Otherwise one polygon geom covers the outline and Tag
            // holds that single Geom, so code reading Tag must match the collider in use.
            if (PhysicsSimulator.NarrowPhaseCollider == NarrowPhaseCollider.SAT)
            {
                List<Geom> NewGeoms = Vertices.DecomposeGeom(VertList, NewBody, Int32.MaxValue);

                foreach (Geom NewGeom in NewGeoms)
                {
                    Simulator.Add(NewGeom);
                }

                NewBody.Tag = NewGeoms;
            }
            else
            {
                Geom NewGeom = GeomFactory.Instance.CreatePolygonGeom(Simulator, NewBody, VertList, 0);
                NewBody.Tag = NewGeom;
            }

            NewBody.IsStatic = true;
            return NewBody;
        }

        public abstract Color GetColour();

        public enum ExplosionType
        {
            None,
            Dust,
            Explode,
        }

        public virtual ExplosionType Explosion { get { return ExplosionType.None; } }

        public static Dictionary<int, LevelBlock> GetBlockTypes()
        {
            Dictionary<int, LevelBlock> BlockTypes = new Dictionary<int, LevelBlock>();

            BlackBlock blackBlock = new BlackBlock();
            BlockTypes[blackBlock.ID] = blackBlock;

            WhiteBlock whiteBlock = new WhiteBlock();
            BlockTypes[whiteBlock.ID] = whiteBlock;

            GreyBlock greyBlock = new GreyBlock();
            BlockTypes[greyBlock.ID] = greyBlock;

            RedBlock redBlock = new RedBlock();
            BlockTypes[redBlock.ID] = redBlock;

            YellowBlock yellowBlock = new YellowBlock();
            BlockTypes[yellowBlock.ID] = yellowBlock;

            return BlockTypes;
        }
    }
}
