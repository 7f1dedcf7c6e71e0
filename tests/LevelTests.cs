/*
 * Builds a Level from small hand-made LevelData and steps it at 60 frames a second. The tests
 * check loading of blocks, objects, ropes and portals, portal spawn timing, kills by falling
 * objects and blasts, rope snapping, inventory placement, and the win and fail rules. Drawing is
 * checked by reading back render-target pixels. TestContent gives Level.Load the in-memory level
 * and a three-bone zombie ragdoll, and serves everything else from the built content. Every test
 * runs inside GraphicsThread.Run and disposes its Level at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NewtonLevel;
using NewtonLevelData;
using Object_Definitions;
using Xunit;

// Every test here and in the screen tests drives one graphics device, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Levels built by Level.Load from small level data, with the game's built sprites and enemy
    /// models, run a frame at a time.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// One frame at 60 frames a second. Every test steps the level with this fixed time, so the
        /// timings below count frames of 1/60 s.
        /// </summary>
        const float kDt = 1.0f / 60.0f;

        /// <summary>
        /// Type IDs are hashes of the object definition names. The load test compares them with
        /// each created object's ObjectDefinition.ID, so they must equal the IDs the game's
        /// definitions carry.
        /// </summary>
        static readonly int kBlackBlock = ObjectDefinition.HashString("Black Block");
        static readonly int kTree = ObjectDefinition.HashString("Block_Treecross1");
        static readonly int kBoat = ObjectDefinition.HashString("Block_Boat_01");
        static readonly int kBomb = ObjectDefinition.HashString("Bomb_Bomb_01");
        static readonly int kRope = ObjectDefinition.HashString("Rope");
        static readonly int kPortal = ObjectDefinition.HashString("Black Portal");
        static readonly int kZombie = ObjectDefinition.HashString("Zombie");
        static readonly int kRunner = ObjectDefinition.HashString("Runner");
        static readonly int kFlyer = ObjectDefinition.HashString("Flyer");

        /// <summary>
        /// Serves the level and the zombie's ragdoll from memory, the rest from the built content.
        /// </summary>
        sealed class TestContent : ContentManager
        {
            /// <summary>
            /// Null when an instance only serves built assets, such as the effects the draw tests
            /// load.
            /// </summary>
            LevelData m_Level;

            public TestContent(IServiceProvider Services, LevelData Level) : base(Services, "Content")
            {
                m_Level = Level;
            }

            public override T Load<T>(string AssetName)
            {
                // These are exact, case-sensitive names with backslashes; any other spelling falls
                // through to the built content.
                if (AssetName == "Levels\\Test")
                {
                    return (T)(object)m_Level;
                }
                if (AssetName == "Ragdolls\\Zombie")
                {
                    // Three bones, each 0.8 by 0.8. The falling-object test checks the physics
                    // bodies these sizes produce.
                    List<RagdollDefinition.BoneDefinition> Bones = new[] { "Pelvis", "Chest", "Head" }
                        .Select(Name => new RagdollDefinition.BoneDefinition { BoneName = Name, Size = new Vector2(0.8f, 0.8f) }).ToList();
                    return (T)(object)new RagdollDefinition { Bones = Bones };
                }
                return base.Load<T>(AssetName);
            }
        }

        /// <summary>
        /// The four corners run counter-clockwise from bottom-left, with y growing upward (Bottom
        /// is below Top).
        /// </summary>
        static LevelData.Block Box(float Left, float Bottom, float Right, float Top)
        {
            return new LevelData.Block { TypeID = kBlackBlock, Vertices = new Vertices(new[] {
                new Vector2(Left, Bottom), new Vector2(Right, Bottom), new Vector2(Right, Top), new Vector2(Left, Top) }) };
        }

        /// <summary>
        /// A floor with its top at y = 0, the fresh zone reaching 200 around the lab, a long
        /// survival goal, and a portal at X with one zombie if X is given.
        /// </summary>
        static LevelData NewLevelData(float? PortalX)
        {
            // Spawning starts 0.1 s in and repeats every 2 s. The 100 s survival goal is far
            // longer than any test runs, so it never completes a level on its own.
            LevelData Data = new LevelData
            {
                Blocks = new List<LevelData.Block> { Box(-200, -10, 400, 0) },
                Objects = new List<LevelData.Object>(),
                StartingRadius = 200,
                DelayBeforeSpawning = 0.1f,
                TimeBetweenSpawns1 = 2,
                TimeBetweenSpawns2 = 2,
                Win_SurviveXSeconds = 100,
            };
            if (PortalX != null)
            {
                // The portal sits at y = 15, above the floor's top at 0. The counts map portal
                // type to enemy type to how many enemies that portal sends in all.
                Data.Portals = new List<LevelData.Portal> { new LevelData.Portal { TypeID = kPortal, Position = new Vector2(PortalX.Value, 15) } };
                Data.PortalTypeEnemyCounts = new Dictionary<int, Dictionary<int, int>> { { kPortal, new Dictionary<int, int> { { kZombie, 1 } } } };
            }
            return Data;
        }

        static LevelData.Object NewObject(int TypeID, float X, float Y)
        {
            return new LevelData.Object { TypeID = TypeID, Position = new Vector2(X, Y) };
        }

        /// <summary>
        /// A block from (100, 90) to (140, 100) with a tree hanging from it on a rope.
        /// </summary>
        static LevelData NewHangingTreeData()
        {
            LevelData Data = NewLevelData(null);
            Data.Blocks.Add(Box(100, 90, 140, 100));
            // The tree sits at (120, 50), 5 below the rope's lower end. The upper end at (120, 92)
            // lies inside the block, so the rope joins the block and the tree.
            Data.Objects.Add(NewObject(kTree, 120, 50));
            Data.Connectors = new List<LevelData.Connector> {
                new LevelData.Connector { TypeID = kRope, EndPos1 = new Vector2(120, 92), EndPos2 = new Vector2(120, 55) } };
            return Data;
        }

        static Level Load(LevelData Data)
        {
            Level Level = new Level();
            // Each call wraps Data in a new TestContent, so the level reads the given data rather
            // than a built level file. The level type is always Denali, with 0 and an empty
            // callback as the last arguments.
            Level.Load("Test", new TestContent(GraphicsThread.Game.Services, Data), GraphicsThread.Game.GraphicsDevice, Level.LevelType.Denali, 0, Amount => { });
            return Level;
        }

        static void Run(Level Level, float Seconds, bool Hold = false)
        {
            // Calls Level.Update in kDt steps while the summed time is below Seconds, so
            // Run(Level, 1) makes about 60 frames; float rounding can add one. Hold is passed on
            // every frame.
            for (float t = 0.0f; t < Seconds; t += kDt) Level.Update(kDt, Hold);
        }

        [Fact]
        public void LoadBuildsBlocksObjectsConnectorsAndPortals()
        {
            GraphicsThread.Run(Game =>
            {
                LevelData Data = NewHangingTreeData();
                Data.Objects.Add(NewObject(kBomb, 60, 8));
                Data.Portals = NewLevelData(300).Portals;
                // The portal list is taken from a fresh level with a portal at x = 300.
                Level Level = Load(Data);

                // The floor and the hanging block, in data order. (130, 95) lies inside the second
                // one, which runs from (100, 90) to (140, 100).
                Assert.Equal(2, Level.Blocks.Count);
                Assert.Same(Level.Blocks[1], Level.CursorOverBlock(new Vector2(130, 95)));
                // Objects keep the data order: the tree first, then the bomb.
                Assert.Equal(new[] { kTree, kBomb }, Level.Objects.Select(Object => Object.ObjectDefinition.ID));
                GameLevelConnector Rope = Assert.Single(Level.Connectors);
                Assert.Same(Level.Blocks[1].PhysicsBody, Rope.Path.ConnectedBody1);
                Assert.Same(Level.Objects[0].PhysicsBody, Rope.Path.ConnectedBody2);
                Assert.Equal(new Vector2(300, 15), Assert.Single(Level.Portals).Position);

                // The rope holds the tree under the block; the bomb rests on the floor.
                Run(Level, 2);
                // After 2 s the tree stays between 40 and 60, near its start at 50, instead of
                // falling. The bomb, placed at 8, rests between 6 and 10 on the floor's top at 0.
                Assert.InRange(Level.Objects[0].PhysicsBody.Position.Y, 40, 60);
                Assert.InRange(Level.Objects[1].PhysicsBody.Position.Y, 6, 10);
                Level.Dispose();
            });
        }

        [Fact]
        public void PortalSpawnsByTheLevelTimingUntilItsEnemiesRunOut()
        {
            GraphicsThread.Run(Game =>
            {
                LevelData Data = NewLevelData(300);
                // A one-second delay before the first spawn, and two zombies from the one portal.
                // NumEnemiesInLevel counts both before either appears.
                Data.DelayBeforeSpawning = 1;
                Data.PortalTypeEnemyCounts[kPortal][kZombie] = 2;
                Level Level = Load(Data);
                int Spawned = 0;
                // Each spawned enemy must already be the last item in Level.Enemies when the event
                // fires.
                Level.OnEnemySpawned += Enemy => { Assert.Same(Level.Enemies.Last(), Enemy); Spawned++; };
                Assert.Equal(2, Level.NumEnemiesInLevel);

                // 0.9 s is short of the 1 s delay, so nothing has spawned yet; 0.2 s more passes
                // it, and the first zombie appears.
                Run(Level, 0.9f);
                Assert.Empty(Level.Enemies);
                Run(Level, 0.2f);
                Assert.Single(Level.Enemies);

                // Held, the portal waits; then two seconds bring the second and last zombie.
                Run(Level, 3, true);
                Assert.Single(Level.Enemies);
                Run(Level, 2);
                Assert.Equal(2, Level.Enemies.Count);
                // Three more seconds pass another 2 s spawn interval, yet no third zombie comes:
                // the portal's count of two is used up, and the event fired exactly twice.
                Run(Level, 3);
                Assert.Equal(2, Level.Enemies.Count);
                Assert.Equal(2, Spawned);
                Level.Dispose();
            });
        }

        [Fact]
        public void EnemyHitByFallingObjectBecomesRagdollAndCountsAKill()
        {
            GraphicsThread.Run(Game =>
            {
                // The portal at 150 sends the zombie, and the tree starts at -100, well clear of
                // it. With no survival goal and a kill goal of 1, that one kill completes the
                // level.
                LevelData Data = NewLevelData(150);
                Data.Objects.Add(NewObject(kTree, -100, 10));
                Data.Win_SurviveXSeconds = 0;
                Data.Win_KillXEnemies = 1;
                Level Level = Load(Data);
                // After 1 s the zombie, which spawns 0.1 s in, is out of the portal.
                Run(Level, 1);
                GameLevelEnemy Zombie = Assert.Single(Level.Enemies);
                // The ragdoll counter is static and outlives each level, so the test compares
                // against its value from before the kill.
                int Ragdolls = RagDoll.s_NumPhysicsRagdolls;

                // The tree drops onto the zombie's head.
                GameLevelObject Tree = Level.Objects[0];
                // The tree is placed 20.5 units above the zombie's body, moving down at 100 units
                // a second; a quarter second is enough for the hit.
                Tree.PhysicsBody.Position = Zombie.PhysicsBody.Position + new Vector2(0, 20.5f);
                Tree.PhysicsBody.LinearVelocity = new Vector2(0, -100);
                Run(Level, 0.25f);

                Assert.True(Zombie.IsDead);
                Assert.Empty(Level.Enemies);
                Assert.Equal(Ragdolls + 1, RagDoll.s_NumPhysicsRagdolls);
                // Each bone body of mass 10 turns as its size gives: the 8 by 8 boxes of the 0.8
                // bones.
                Assert.Contains(Level.PhysicsSimulator.BodyList, Body => Body.Mass == 10 && Math.Abs(Body.InverseMomentOfInertia - 12 / (10 * 128f)) < 0.00001f);
                Assert.True(Level.LevelCompleted);
                Level.Dispose();
                // Disposing the level takes its ragdoll off the static count again.
                Assert.Equal(Ragdolls, RagDoll.s_NumPhysicsRagdolls);
            });
        }

        /// <summary>
        /// Draws the level with the camera on At, at 3.2 pixels a unit, and reads the pixels of the
        /// 10 x 20 units an enemy's body takes there.
        /// </summary>
        static Color[] DrawAround(Level Level, Vector2 At)
        {
            // An orthographic view 400 units wide on 1280 pixels gives 3.2 pixels a unit and puts
            // At at pixel (640, 360). The 32 by 64 read starts at (624, 328), so it is centred
            // there: 32 / 3.2 = 10 units wide and 64 / 3.2 = 20 units high.
            GraphicsDevice Device = GraphicsThread.Game.GraphicsDevice;
            using RenderTarget2D Target = new RenderTarget2D(Device, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            Color[] Pixels = new Color[32 * 64];
            Device.SetRenderTarget(Target);
            // Cleared to white, so the model grey cannot come from the clear.
            Device.Clear(Color.White);
            Level.Draw(Device, new SpriteBatch(Device), Matrix.CreateTranslation(-At.X, -At.Y, -10), Matrix.CreateOrthographic(400, 225, 0.1f, 100), 3.2f);
            Device.SetRenderTarget(null);
            Target.GetData(0, new Rectangle(624, 328, 32, 64), Pixels, 0, Pixels.Length);
            return Pixels;
        }

        [Fact]
        public void DrawsEnemiesAndTheirRagdollsInTheModelColour()
        {
            GraphicsThread.Run(Game =>
            {
                // The model effect draws a flat 0.6 grey, with the glow added; nothing else in
                // the level has that colour.
                Color Grey = new Color(153, 153, 153);
                Level Level = Load(NewLevelData(150));
                // The model effect comes from the built content, through a TestContent that has no
                // level.
                Level.SetModelShader(new TestContent(Game.Services, null).Load<Effect>("Shaders\\SkinnedModel"));
                // Drawn in the frame it comes out of the portal.
                while (Level.Enemies.Count == 0) Level.Update(kDt, false);
                GameLevelEnemy Zombie = Assert.Single(Level.Enemies);
                Assert.Contains(Grey, DrawAround(Level, Zombie.PhysicsBody.Position));

                // Once killed, the zombie becomes a ragdoll. A second later the view is centred on
                // bone 0 of its model wherever it has fallen, and the grey must still be drawn
                // there.
                Zombie.Kill(GameLevelEnemy.DeathMethod.Normal);
                Run(Level, 1);
                Vector3 Pelvis = Zombie.Model.AnimPlayer.GetWorldTransforms()[0].Translation;
                Assert.Contains(Grey, DrawAround(Level, new Vector2(Pelvis.X, Pelvis.Y)));
                Level.Dispose();
            });
        }

        [Fact]
        public void ConnectorSnapsWhenPulledPastItsLength()
        {
            GraphicsThread.Run(Game =>
            {
                // The heaviest object the game offers hangs well inside the rope's snap length.
                LevelData Data = NewHangingTreeData();
                // The same hanging setup, with the boat in place of the tree.
                Data.Objects[0].TypeID = kBoat;
                Level Level = Load(Data);
                GameLevelConnector Rope = Level.Connectors[0];
                GameLevelObject Boat = Level.Objects[0];
                Run(Level, 2);
                Assert.False(Rope.Snapped);
                // After 2 s, the rope's stretch, measured from end body to end body, must stay
                // under half the margin between Length and SnapLength.
                float Ends = Vector2.Distance(Rope.Path.Bodies[0].Position, Rope.Path.Bodies.Last().Position);
                Assert.True(Ends - Rope.Length < 0.5f * (Rope.SnapLength - Rope.Length));

                // Yanked down as by a close blast, it pulls the rope past its length.
                Boat.PhysicsBody.LinearVelocity = new Vector2(0, -300);
                Run(Level, 0.1f);
                Assert.True(Rope.Snapped);
                Assert.Empty(Level.Connectors);

                // Let go, the boat falls to the floor.
                Run(Level, 2);
                // Falling from around 50, the boat comes to rest between 8 and 12, on the floor's
                // top at 0.
                Assert.InRange(Boat.PhysicsBody.Position.Y, 8, 12);
                Level.Dispose();
            });
        }

        [Fact]
        public void BlastedBombPushesObjectsAndKillsEnemiesInItsZone()
        {
            GraphicsThread.Run(Game =>
            {
                // The bomb at 100 lies between the tree at 80 and the portal at 130. After 0.6 s
                // the zombie has come out, since the spawn delay is 0.1 s.
                LevelData Data = NewLevelData(130);
                Data.Objects.Add(NewObject(kBomb, 100, 8));
                Data.Objects.Add(NewObject(kTree, 80, 10));
                Level Level = Load(Data);
                Run(Level, 0.6f);
                GameLevelObject Bomb = Level.Objects[0];
                GameLevelObject Tree = Level.Objects[1];
                Assert.Single(Level.Enemies);

                // Firing at the bomb's position returns true. The blast happens on the next
                // Update: the bomb leaves the object list, the tree to its left is thrown left
                // faster than 100, and the zombie dies.
                Assert.True(Level.FireKineticBlaster(Bomb.PhysicsBody.Position));
                Level.Update(kDt, false);

                Assert.True(Level.ExplosionHappenedThisFrame);
                Assert.Equal(new[] { Tree }, Level.Objects);
                Assert.True(Tree.PhysicsBody.LinearVelocity.X < -100);
                Assert.Empty(Level.Enemies);

                // A blast pushes hardest at its centre: 2 units off more than 15.
                Func<float, float> PushAt = Distance =>
                {
                    // Each call first puts the tree back at (0, 100) at rest, then sets off the
                    // same explosion Distance units to its left. Only the distance differs, and
                    // the push shows as positive X velocity after one frame.
                    Tree.PhysicsBody.Position = new Vector2(0, 100);
                    Tree.PhysicsBody.LinearVelocity = Vector2.Zero;
                    Level.CreateExplosion(new Vector2(-Distance, 100), 30, 0.25f, 1000);
                    Level.Update(kDt, false);
                    return Tree.PhysicsBody.LinearVelocity.X;
                };
                // PushAt(2) runs before PushAt(15), and each call resets the tree's position and
                // velocity before its own blast.
                Assert.True(PushAt(2) > PushAt(15));
                Level.Dispose();
            });
        }

        [Fact]
        public void ThrownBottleBurstsOnceOnWhatItHits()
        {
            GraphicsThread.Run(Game =>
            {
                // With no portal and no objects, the bottle can only hit the floor. It is thrown
                // at (100, 0), a point on the floor's top.
                Level Level = Load(NewLevelData(null));
                Level.ThrowLanvaVikToPoint(new Vector2(100, 0));
                // Slow frames step the world several times while the bottle passes into the floor.
                for (int i = 0; i < 30; i++) Level.Update(8 * kDt, false);
                Assert.Equal(1, Level.NumAttacks);
                Level.Dispose();
            });
        }

        [Fact]
        public void FlyersHoldTheirHeightFromEitherSideAndRunnersTakeTheirSensorsAlong()
        {
            GraphicsThread.Run(Game =>
            {
                float[] Heights = new float[2];
                // Side 0 puts the portal 300 to the left and side 1 puts it 300 to the right; each
                // sends one flyer.
                for (int Side = 0; Side < 2; Side++)
                {
                    LevelData Data = NewLevelData(Side == 0 ? -300 : 300);
                    Data.PortalTypeEnemyCounts[kPortal] = new Dictionary<int, int> { { kFlyer, 1 } };
                    Level Level = Load(Data);
                    Run(Level, 3);
                    Heights[Side] = Assert.Single(Level.Enemies).PhysicsBody.Position.Y;
                    Level.Dispose();
                }
                // The two heights after 3 s must agree to one decimal place.
                Assert.Equal(Heights[1], Heights[0], 1);

                LevelData RunnerData = NewLevelData(150);
                RunnerData.PortalTypeEnemyCounts[kPortal] = new Dictionary<int, int> { { kRunner, 1 } };
                Level RunnerLevel = Load(RunnerData);
                Run(RunnerLevel, 1);
                // The runner is killed after 1 s; 0.1 s later, no geometry in the simulator may
                // still belong to a disposed body.
                Assert.Single(RunnerLevel.Enemies).Kill(GameLevelEnemy.DeathMethod.Normal);
                Run(RunnerLevel, 0.1f);
                Assert.DoesNotContain(RunnerLevel.PhysicsSimulator.GeomList, Geom => Geom.Body.IsDisposed);
                RunnerLevel.Dispose();
            });
        }

        [Fact]
        public void SurvivalGoalCompletesTheLevelAndTheFailRulesFailIt()
        {
            GraphicsThread.Run(Game =>
            {
                // A 2 s survival goal, with no portal.
                LevelData Data = NewLevelData(null);
                Data.Win_SurviveXSeconds = 2;
                Level Level = Load(Data);
                Run(Level, 1);
                // Held, the clock stops.
                Run(Level, 3, true);
                Assert.False(Level.LevelCompleted);
                // 1 s of play, then 3 s held, so only 1 s counts. Another 1.1 s makes 2.1 s of
                // unheld play, past the goal.
                Run(Level, 1.1f);
                Assert.True(Level.LevelCompleted);
                Assert.False(Level.HasEnded);
                // Completion comes before the end: HasEnded turns true within a further 2.1 s, and
                // the level is never marked failed.
                Run(Level, 2.1f);
                Assert.True(Level.HasEnded);
                Assert.False(Level.LevelFailed);
                Level.Dispose();

                // One zombie from a portal 60 to the right: not failed after 2 s, failed by 6 s,
                // and never completed.
                Level = Load(NewLevelData(60));
                Run(Level, 2);
                Assert.False(Level.LevelFailed);
                Run(Level, 4);
                Assert.True(Level.LevelFailed);
                Assert.False(Level.LevelCompleted);
                Level.Dispose();

                // A portal closed before it sent the enemies a kill goal needs fails it too.
                Data = NewLevelData(300);
                Data.Win_SurviveXSeconds = 0;
                Data.Win_KillXEnemies = 2;
                Data.PortalTypeEnemyCounts[kPortal][kZombie] = 2;
                Level = Load(Data);
                // Spawns start at 0.1 s and come every 2 s, so at 0.5 s only one of the two
                // zombies is out. Closing the portal then makes the goal of 2 kills unreachable,
                // and the level fails within 0.1 s.
                Run(Level, 0.5f);
                Assert.False(Level.LevelFailed);
                Level.Portals[0].Close();
                Run(Level, 0.1f);
                Assert.True(Level.LevelFailed);
                Level.Dispose();
            });
        }

        [Fact]
        public void PlacingFromTheInventoryUsesUpTheSlot()
        {
            GraphicsThread.Run(Game =>
            {
                LevelData Data = NewLevelData(null);
                Data.Objects.Add(NewObject(kBomb, 50, 8));
                // A count of 2 gives two tree slots; -1 gives a single bomb slot, listed after the
                // trees.
                Data.Inventory = new Dictionary<int, int> { { kTree, 2 }, { kBomb, -1 } };
                Level Level = Load(Data);
                Assert.Equal(new[] { kTree, kTree, kBomb }, Level.AvailableObjects.Select(Item => Item.TypeID));
                // Placement is allowed at (-50, 50) and refused at (300, 50), beyond the 200
                // StartingRadius.
                Assert.True(Level.CanPlaceObject(new Vector2(-50, 50)));
                Assert.False(Level.CanPlaceObject(new Vector2(300, 50)));

                // Placed, a tree's slot goes and the next item moves up; the endless bombs stay.
                Level.CreateObject(kTree, new Vector2(-50, 50), 0);
                // Removing slot 0 shifts the list to tree, bomb, empty. Removing slot 1 then hits
                // the endless bomb, which stays, so the list reads tree, bomb and slot 2 is empty.
                Level.RemoveAvailableObject(0);
                Level.RemoveAvailableObject(1);
                Assert.Equal(new[] { kTree, kBomb }, Level.AvailableObjects.Take(2).Select(Item => Item.TypeID));
                Assert.Null(Level.AvailableObjects[2]);

                // Dropped in the bomb's zone, the last tree is made there and hangs in it.
                Assert.True(Level.ObjectWillBeInSuspendZone(kTree, new Vector2(50, 30), 0, true));
                Assert.Equal(kBomb, Level.AvailableObjects[0].TypeID);
                Assert.Null(Level.AvailableObjects[1]);
                Run(Level, 1);
                Assert.InRange(Level.Objects[2].PhysicsBody.Position.Y, 28, 32);
                Level.Dispose();
            });
        }

        [Fact]
        public void DrawsBlocksInTheirColourAndBlastsInTheDistortionPass()
        {
            GraphicsThread.Run(Game =>
            {
                LevelData Data = NewLevelData(null);
                Data.Objects.Add(NewObject(kBomb, 100, 8));
                Level Level = Load(Data);
                Run(Level, 0.5f);
                Level.FireKineticBlaster(Level.Objects[0].PhysicsBody.Position);
                // 0.1 s after firing at the bomb, the blast has happened and its distortion is
                // drawn in the pass below.
                Run(Level, 0.1f);

                // The camera looks at (100, 50) at 3.2 pixels a unit: the bomb was at (640, 495) on
                // screen, on the floor's top edge at y = 520.
                GraphicsDevice Device = GraphicsThread.Game.GraphicsDevice;
                SpriteBatch SpriteBatch = new SpriteBatch(Device);
                RenderTarget2D Target = new RenderTarget2D(Device, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
                Matrix View = Matrix.CreateTranslation(-100, -50, -10);
                Matrix Projection = Matrix.CreateOrthographic(400, 225, 0.1f, 100);
                Color[] Pixel = new Color[1];
                Device.SetRenderTarget(Target);
                Device.Clear(Color.White);
                Level.Draw(Device, SpriteBatch, View, Projection, 3.2f);
                Device.SetRenderTarget(null);
                // Screen y is 360 + (50 - y) × 3.2: the floor top at y = 0 gives 520, and the bomb
                // at 8 gives about 494. Pixel (640, 530), 10 pixels below that edge, is inside the
                // floor and must be the black block's colour.
                Target.GetData(0, new Rectangle(640, 530, 1, 1), Pixel, 0, 1);
                Assert.Equal(Color.Black, Pixel[0]);

                // The distortion effect loads through a TestContent that has no level.
                CustomSpriteBatch Distortion = new CustomSpriteBatch(Device, new TestContent(GraphicsThread.Game.Services, null).Load<Effect>("Shaders\\DistortionSpriteBatch"));
                Device.SetRenderTarget(Target);
                // Cleared to black, so any red above 32 must come from the distortion pass.
                Device.Clear(Color.Black);
                // The level's sprite texture goes into slot 0 before Begin.
                Distortion.SetTexture(Level.Sprites.Texture, 0);
                Distortion.Begin();
                Level.DrawDistortion(Device, Distortion, SpriteBatch, View, Projection, 3.2f);
                Distortion.End();
                Device.SetRenderTarget(null);
                Target.GetData(0, new Rectangle(640, 495, 1, 1), Pixel, 0, 1);
                Assert.True(Pixel[0].R > 32);
                // Pixel (640, 200) is 160 pixels above the centre, at world y 100, far from the
                // blast, so it stays black.
                Target.GetData(0, new Rectangle(640, 200, 1, 1), Pixel, 0, 1);
                Assert.Equal(Color.Black, Pixel[0]);
                Level.Dispose();
            });
        }
    }
}
