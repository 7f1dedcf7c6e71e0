/*
 * Defines a static level block drawn yellow that gives its collision pieces friction 0.75, the
 * same as the black block, and reports a dust explosion.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace Object_Definitions.Level_Blocks
{
    public class YellowBlock : LevelBlock
    {
        public YellowBlock()
            : base("Yellow Block")
        {

        }

        private const float kFrictionCoefficient = 0.75f;

        public override Body Instantiate(PhysicsSimulator Simulator, Vertices VertList)
        {
            // Like the black block, this depends on the base taking its SAT path, which leaves a
            // List<Geom> in Tag; with a single Geom there, the cast fails at runtime.
            Body NewBody = base.Instantiate(Simulator, VertList);

            // Modify the friction coefficient.
            List<Geom> CurGeoms = (List<Geom>)NewBody.Tag;
            foreach (Geom CurGeom in CurGeoms)
            {
                CurGeom.FrictionCoefficient = kFrictionCoefficient;
            }

            return NewBody;
        }

        public override Color GetColour()
        {
            return Color.Yellow;
        }

        /// <summary>
        /// Yellow blocks report dust when they explode; blocks that do not override Explosion
        /// return None.
        /// </summary>
        public override ExplosionType Explosion { get { return ExplosionType.Dust; } }
    }
}
