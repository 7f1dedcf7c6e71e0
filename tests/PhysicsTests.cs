/*
 * Builds small worlds from the game's own object, block, connector and enemy definitions, steps
 * them at a fixed rate and checks where bodies end up. Each test makes a fresh simulator, adds
 * bodies through the helpers, runs it with Run, then asserts ranges rather than exact values.
 * Definitions are looked up by name with Single, which throws if a name is missing or duplicated.
 */
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Object_Definitions.Connectors;
using Object_Definitions.Enemies;
using Object_Definitions.Level_Blocks;
using Xunit;
using GameObject = Object_Definitions.Objects.Object;

namespace Game.Tests
{
    /// <summary>
    /// Objects, blocks, connectors and enemies as 004 builds them, in the physics stand-in.
    /// </summary>
    public class PhysicsTests
    {
        const float kDt = 1.0f / 60.0f;

        static PhysicsSimulator NewWorld()
        {
            // Gravity points toward negative y, so positive y is up and a brick dropped at y = 40
            // falls onto the well floor at y = 0.
            return new PhysicsSimulator(new Vector2(0.0f, -98.1f));
        }

        static Body NewBrick(PhysicsSimulator Simulator, Vector2 Position)
        {
            GameObject Brick = GameObject.GetObjectTypes().Values.Single(Type => Type.Name == "Block_Brick_01");
            // Templates are prepared before Instantiate, and the position is set on the returned
            // body afterwards.
            Brick.SetupGeomTemplates(null);
            Body NewBody = Brick.Instantiate(Simulator);
            NewBody.Position = Position;
            return NewBody;
        }

        /// <summary>
        /// A U-shaped (concave) black block, floor top at y = 0, walls up to y = 30 at |x| = 30.
        /// </summary>
        static Body NewWellBlock(PhysicsSimulator Simulator)
        {
            LevelBlock Black = LevelBlock.GetBlockTypes().Values.Single(Type => Type.Name == "Black Block");
            // The inner corners at (±30, 0) form the concave floor, so a body starting between x =
            // -30 and 30 falls into the well.
            Vertices Outline = new Vertices(new[] {
                new Vector2(-50, -10), new Vector2(50, -10), new Vector2(50, 30), new Vector2(30, 30),
                new Vector2(30, 0), new Vector2(-30, 0), new Vector2(-30, 30), new Vector2(-50, 30) });
            return Black.Instantiate(Simulator, Outline);
        }

        static void Run(PhysicsSimulator Simulator, float Seconds)
        {
            // Adding a float t gives about Seconds * 60 steps, 240 for 4 s; rounding in t can add
            // or drop one final step.
            for (float t = 0.0f; t < Seconds; t += kDt) Simulator.Update(kDt);
        }

        [Fact]
        public void ObjectFallsAndRestsOnLevelBlock()
        {
            PhysicsSimulator Simulator = NewWorld();
            NewWellBlock(Simulator);
            Body Brick = NewBrick(Simulator, new Vector2(5.0f, 40.0f));
            // A 0.3 rad tilt makes the brick land off-flat and have to settle.
            Brick.Rotation = 0.3f;

            Run(Simulator, 4.0f);

            // Half the brick's 7.1875 height above the well's floor, flat and still.
            Assert.InRange(Brick.Position.Y, 3.0f, 4.5f);
            Assert.InRange(Brick.Position.X, -25.0f, 25.0f);
            // A sine near zero accepts rotation near any multiple of pi, so the brick lying flat
            // either way up passes.
            Assert.InRange(System.Math.Abs(System.Math.Sin(Brick.Rotation)), 0.0, 0.05);
            Assert.True(Brick.LinearVelocity.Length() < 0.5f);
        }

        [Fact]
        public void RopeHoldsObjectFromStaticBlock()
        {
            PhysicsSimulator Simulator = NewWorld();
            LevelBlock Black = LevelBlock.GetBlockTypes().Values.Single(Type => Type.Name == "Black Block");
            Body Ceiling = Black.Instantiate(Simulator, new Vertices(new[] {
                new Vector2(-20, 90), new Vector2(20, 90), new Vector2(20, 100), new Vector2(-20, 100) }));
            Body Brick = NewBrick(Simulator, new Vector2(10.0f, 50.0f));
            Connector Rope = Connector.GetConnectorTypes().Values.Single(Type => Type.Name == "Rope");

            // The rope runs from (0, 90) to the brick at (10, 50), which is sqrt(10² + 40²) ≈ 41.2
            // long, with Ceiling at one end and Brick at the other.
            Path Chain = Rope.Instantiate(Simulator, new Vector2(0.0f, 90.0f), Brick.Position, Ceiling, Brick);
            Rope.SetupAfterActivation(Chain, 0.0f, Simulator);
            Run(Simulator, 6.0f);

            // The brick swings under the block on the 41-unit rope instead of falling away.
            Assert.InRange(Vector2.Distance(Brick.Position, new Vector2(0.0f, 90.0f)), 40.0f, 44.0f);
            // Hanging straight down, the brick would sit at 90 - 41.2 ≈ 48.8.
            Assert.InRange(Brick.Position.Y, 44.0f, 52.0f);
            Assert.InRange(Vector2.Distance(Chain.Bodies[0].Position, new Vector2(0.0f, 90.0f)), 0.0f, 1.0f);
        }

        [Fact]
        public void EnemyCollisionHandlerDecidesWhetherObjectsPassThrough()
        {
            PhysicsSimulator Simulator = NewWorld();
            NewWellBlock(Simulator);
            Enemy Zombie = Enemy.GetEnemyTypes().Values.Single(Type => Type.Name == "Zombie");
            Body ZombieBody = Zombie.Instantiate(Simulator);
            ZombieBody.Position = new Vector2(0.0f, 10.0f);
            // The zombie's Tag holds one Geom and the brick's holds a List<Geom>; the casts and
            // the reference check in the handler depend on this.
            Geom ZombieGeom = (Geom)ZombieBody.Tag;
            List<Geom> BrickGeoms = (List<Geom>)NewBrick(Simulator, new Vector2(0.0f, 45.0f)).Tag;

            // Like a blade hitting an enemy: the enemy's handler refuses the push.
            Vector2 SeenNormal = Vector2.Zero;
            ZombieGeom.OnCollision += (Geometry1, Geometry2, Contacts) =>
            {
                // Any contact that isn't with the brick, such as the floor, returns true and is
                // resolved normally, so the zombie keeps standing.
                if (Geometry2.Body.Tag != BrickGeoms) return true;
                // A failed assert inside the handler throws out of Simulator.Update.
                Assert.Same(ZombieGeom, Geometry1);
                if (SeenNormal == Vector2.Zero) SeenNormal = Contacts[0].Normal;
                // Returning false cancels the response for this pair, so the brick passes through.
                return false;
            };
            Run(Simulator, 3.0f);

            // The brick fell through the zombie onto the floor; the first normal pointed into the zombie.
            Assert.True(SeenNormal.Y < -0.9f);
            Assert.InRange(BrickGeoms[0].Body.Position.Y, 3.0f, 4.5f);
            // The zombie stays near its start height of 10 and upright, so the passing brick
            // neither pushed nor toppled it.
            Assert.InRange(ZombieBody.Position.Y, 9.0f, 10.5f);
            Assert.Equal(0.0f, ZombieBody.Rotation, 2);
        }
    }
}
