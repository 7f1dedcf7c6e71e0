/*
 * Turns a killed enemy's skinned model into a ragdoll that runs in one of two modes. In the
 * physics mode, each bone gets its own Farseer rectangle body, and each child-parent link gets a
 * paired angle-limit and pin joint, unless the enemy was hit by the LanvaVik, in which case no
 * joints are made. In the fallback mode, each bone matrix is moved by a stored velocity and spin.
 * Each Update maps the bodies back onto the bone matrices, disposes joints queued by break events
 * or slices, and flags the ragdoll for removal by timeout or when every body leaves the play area.
 * The owner then calls CleanupPhysics to release the physics objects and the static ragdoll count.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics;
using Object_Definitions.Enemies;
using NewtonLevelData;

namespace NewtonLevel
{
    /// <summary>
    /// Holds the physics or fallback state for one dead enemy and writes the resulting pose into
    /// the bone array the model draws from.
    /// </summary>
    class RagDoll
    {
        #region Constants
        /// <summary>
        /// Soft cap on live physics ragdolls: the constructor still builds one past this count when
        /// the enemy was hit by the LanvaVik and the level is not completed, so
        /// s_NumPhysicsRagdolls can exceed it.
        /// </summary>
        const int kMaxPhysicsRagdolls = 4;
        /// <summary>
        /// Child joints may turn up to plus or minus this angle around the relative angle they had
        /// to their parent at creation.
        /// </summary>
        const float kAngleJointLimit = MathHelper.PiOver4;
        const int kScoreForBoneBreaking = 1000;
        const float kLanvaVikExplodeImpulse = 600.0f;
        const float kLanvaVikExplodeSpeedForNonPhysics = 10.0f;
        const float kMinSpeedForKillingEnemy = 20.0f;
        const float kSpeedForNonPhysicsBones = 5.0f;
        const float kAngularVelocityForNonPhysicsBones = 0.1f;
        const float kKillImpulse = 1.0f;
        /// <summary>
        /// Update flags the ragdoll for removal once m_IdleTime reaches this many seconds, whatever
        /// the bodies are doing.
        /// </summary>
        const float kIdleTime = 5.0f;
        /// <summary>
        /// Over this many seconds, Update ramps the glow W value from 0 down to -1: at 1.25 s it is
        /// (1.25 - 2.5) / -2.5 = 0.5, minus 1 gives -0.5.
        /// </summary>
        const float kFadeOutTime = 2.5f;
        #endregion

        #region Static Variables
        /// <summary>
        /// Incremented by the constructor for each physics ragdoll and decremented by
        /// CleanupPhysics.
        /// </summary>
        public static int s_NumPhysicsRagdolls = 0;
        #endregion

        #region Member Variables
        Enemy m_EnemyDef;
        /// <summary>
        /// World bone transforms at creation; Update rotates these by each body's rotation since
        /// creation to rebuild the pose.
        /// </summary>
        Matrix[] m_InitialMatrices;
        /// <summary>
        /// The bone array handed to DestroyAnimControl and overwritten each Update, so writes here
        /// change what the model draws.
        /// </summary>
        Matrix[] m_BoneTransforms;
        /// <summary>
        /// Evaluates to (-2, 0), the shift applied to the enemy position before computing explosion
        /// directions.
        /// </summary>
        readonly Vector2 kExplodeOffset = new Vector2(-0.2f, 0.0f) * 10f;
        /// <summary>
        /// Indexed by bone; Update sets an entry to null once its body leaves the play area and is
        /// disposed.
        /// </summary>
        List<Body> m_PhysicsBodies = new List<Body>();
        /// <summary>
        /// Indexed by bone like m_PhysicsBodies; an entry is null when SetupForBone returned no
        /// geom or after disposal.
        /// </summary>
        List<Geom> m_PhysicsGeometries = new List<Geom>();

        PhysicsSimulator m_Simulator;
        List<Joint> m_BoneJoints = new List<Joint>();
        /// <summary>
        /// Per bone, the vector from the body centre back to the bone origin, as oriented at
        /// creation.
        /// </summary>
        List<Vector2> m_BoneBodyOffsets = new List<Vector2>();
        /// <summary>
        /// Per-bone body rotation at creation, subtracted in Update to get the rotation since then.
        /// </summary>
        List<float> m_InitialBodyRotations = new List<float>();
        bool m_NeedsRemoving;
        /// <summary>
        /// Live joints, added as angle-limit and pin pairs; entries leave this list once Update
        /// disposes them.
        /// </summary>
        List<Joint> m_Joints = new List<Joint>();
        Joint m_SpearJoint;
        /// <summary>
        /// Joints queued by break handlers and slices; a pair can be queued more than once, e.g. by
        /// a slice and a break in the same step.
        /// </summary>
        List<Joint> m_JointsToRemove = new List<Joint>();
        /// <summary>
        /// Joints already disposed during the current Update pass, so a duplicate queue entry is
        /// skipped instead of disposed twice.
        /// </summary>
        List<Joint> m_JointsRemoved = new List<Joint>();

        bool m_IsAttachedToSpear;
        Level m_Level;
        bool m_IsShrapnel = false;

        /// <summary>
        /// Seconds accumulated since creation.
        /// </summary>
        float m_IdleTime;

        bool m_IsPhysicsRagdoll;
        /// <summary>
        /// Fallback mode only: per-bone velocity, with gravity added each Update.
        /// </summary>
        Vector2[] m_BoneSpeedsForNonPhysics;
        /// <summary>
        /// Fallback mode only: per-bone spin in radians per second, applied as a rotation about the
        /// bone's own origin.
        /// </summary>
        float[] m_BoneRotationsForNonPhysics;
        #endregion

        #region Properties
        public SkinnedModel.SkinnedModel Model { get; set; }
        public bool NeedsRemoving { get { return m_NeedsRemoving; } }
        public bool IsAttachedToSpear { get { return m_IsAttachedToSpear; } }
        #endregion

        public RagDoll(GameLevelEnemy Enemy, PhysicsSimulator Simulator, RagdollDefinition RagDollSetup, Level Level)
        {
            Model = Enemy.Model;
            m_EnemyDef = Enemy.EnemyDefinition;
            m_Simulator = Simulator;
            m_Level = Level;

            // Snapshot of the current animated world transforms; both copies below are taken
            // before the animation control is destroyed.
            Matrix[] bones = Enemy.Model.AnimPlayer.GetWorldTransforms();
            m_BoneTransforms = new Matrix[bones.Length];
            bones.CopyTo(m_BoneTransforms, 0);

            // Ideally you would want to get the rotations from the original position
            // not the animated position, but not sure how to tell if we are looping from the end
            m_InitialMatrices = new Matrix[bones.Length];
            bones.CopyTo(m_InitialMatrices, 0);

            // A physics ragdoll is built while under the cap, or always for a LanvaVik kill before
            // the level completes; otherwise the fallback mode is used.
            if (s_NumPhysicsRagdolls < kMaxPhysicsRagdolls || 
                (Enemy.WasHitByLanvaVik && !m_Level.LevelCompleted))
            {
                s_NumPhysicsRagdolls++;

                for (int i = 0; i < bones.Length; ++i)
                {
                    // Index of this bone's parent in the skeleton hierarchy.
                    int parentIndex = Enemy.Model.AnimPlayer.SkinningData.SkeletonHierarchy[i];

                    Vector2 boneCurrentPos = new Vector2(bones[i].Translation.X, bones[i].Translation.Y);
                    // The root bone has no parent, so its own position is used.
                    Vector2 parentCurrentPos = i == 0 ? 
                        boneCurrentPos : 
                        new Vector2(bones[parentIndex].Translation.X, bones[parentIndex].Translation.Y);

                    Vector2 toParentPosition = (parentCurrentPos - boneCurrentPos);
                    float width = 0.1f;
                    float length = 0.1f;

                    // width and length start at 0.1 and are passed by reference for the definition
                    // to set per bone.
                    RagDollSetup.GetBodyDimensions(Model, i, ref width, ref length);

                    // Every bone body has the same mass and the size of its template geom, ten
                    // times the unscaled size GetBodyDimensions gives.
                    Body body = BodyFactory.Instance.CreateRectangleBody(Simulator, width * 10f, length * 10f, 10f);
                    body.LinearDragCoefficient = 0.5f;
                    body.RotationalDragCoefficient = 0.5f;
                    body.IsAutoIdle = true;
                    body.MinimumVelocity = 2.5f; // Fairly arbitrary, doesn't seem to like being lower though...
                    // Each piece starts with the enemy's velocity, so the ragdoll carries on with
                    // the enemy's motion.
                    body.LinearVelocity = Enemy.PhysicsBody.LinearVelocity;
                    m_PhysicsBodies.Add(body);

                    Vector2 localCenter = new Vector2();
                    // Returns the bone's geom, or null, and writes the body-local centre of the
                    // bone through localCenter.
                    Geom geom = RagDollSetup.SetupForBone(Model, i, ref localCenter, Simulator, body);
                    if (geom != null)
                    {
                        // In Farseer, geoms with the same nonzero collision group do not collide
                        // with each other, so ragdoll pieces pass through one another.
                        geom.CollisionGroup = 1;
                        geom.CollidesWith &= ~(CollisionCategory.Cat2 | CollisionCategory.Cat5);
                        geom.CollisionCategories = CollisionCategory.Cat7; 
                        geom.OnCollision += OnCollision;
                    }
                    // Added even when null so that geometry indices stay aligned with body and
                    // bone indices.
                    m_PhysicsGeometries.Add(geom);

                    // Bone to body correction rotation not added here assuming 0 correction rotation
                    Vector2 boneLeft = new Vector2(bones[i].Left.X, bones[i].Left.Y);
                    Vector2 boneDown = new Vector2(bones[i].Down.X, bones[i].Down.Y);

                    // Correct the offset
                    Vector2 rotatedCenterOffset = localCenter.X * boneDown + localCenter.Y * boneLeft;
                    // localCenter.X runs along the bone's Down axis and Y along its Left axis;
                    // e.g. localCenter (1, 0) with Down (0, -1) puts the body centre 1 unit below
                    // the bone origin.
                    body.Position = boneCurrentPos + rotatedCenterOffset;

                    // Stored negated, so body position plus this offset, once rotated, gives the
                    // bone origin back.
                    m_BoneBodyOffsets.Add(-rotatedCenterOffset);

                    // Angle of the bone's Left axis; the body is turned a further quarter turn,
                    // e.g. Left (1, 0) gives 0 and a body rotation of pi/2.
                    float currentRotation = (float)Math.Atan2(boneLeft.Y, boneLeft.X);
                    body.Rotation = currentRotation + MathHelper.PiOver2;
                    m_InitialBodyRotations.Add(body.Rotation);

                    if (Enemy.WasHitByLanvaVik)
                    {
                        // Offset explosion by kExplodeOffset so not always directly away from lanvavik bomb

                        body.ApplyImpulse(kLanvaVikExplodeImpulse * (body.Position - (Enemy.PhysicsBody.Position + kExplodeOffset)));
                    }
                }

                // Break ragdoll at joints
                List<int> bodyHierarchy = Enemy.Model.AnimPlayer.SkinningData.SkeletonHierarchy;
                // Keeps index 0, the root bone, as an empty slot.
                m_BoneJoints.Add(null);
                // Starts at 1 because the root bone (index 0) has no parent to join to.
                for (int i = 1; i < bones.Length; ++i)
                {
                    // With no joints built, every parent link counts as a broken bone, so
                    // bones.Length - 1 scores are added.
                    if (Enemy.WasHitByLanvaVik)
                    {
                        // Skip creating the joints if it was a large explosion, this ensures everything explodes out
                        m_Level.AddScore(kScoreForBoneBreaking);
                        m_Level.AddBrokenBone();
                    }
                    else
                    {
                        int parentIndex = bodyHierarchy[i];

                        // Relative rotation of child to parent at creation; the angle limit is
                        // centred on it.
                        float currentAngle = m_PhysicsBodies[i].TotalRotation - m_PhysicsBodies[parentIndex].TotalRotation;
                        AngleLimitJoint angleJoint = JointFactory.Instance.CreateAngleLimitJoint(Simulator, m_PhysicsBodies[parentIndex],
                            m_PhysicsBodies[i], currentAngle - kAngleJointLimit, currentAngle + kAngleJointLimit);
                        angleJoint.Softness = 1.0f;
                        // When the joint's error exceeds its Breakpoint, Farseer raises Broke,
                        // which is handled by AngleJoint_Broke and PinJoint_Broke below.
                        angleJoint.Breakpoint = 3.0f;
                        angleJoint.Iterations = 1;

                        Vector2 bonePosition = new Vector2(bones[i].Translation.X, bones[i].Translation.Y);
                        // Both bodies are pinned at the same world point, the child bone's origin,
                        // expressed in each body's local space.
                        Vector2 parentBodyOffset = m_PhysicsBodies[parentIndex].GetLocalPosition(bonePosition);
                        Vector2 bodyOffset = m_PhysicsBodies[i].GetLocalPosition(bonePosition);
                        PinJoint pinJoint = JointFactory.Instance.CreatePinJoint(Simulator, m_PhysicsBodies[parentIndex], parentBodyOffset,
                            m_PhysicsBodies[i], bodyOffset);
                        pinJoint.Breakpoint = 5.0f;
                        pinJoint.Iterations = 1;

                        // Each joint of the pair tags the other, so a break handler can disable
                        // and queue its partner.
                        angleJoint.Tag = pinJoint;
                        angleJoint.Broke += AngleJoint_Broke;
                        pinJoint.Tag = angleJoint;
                        pinJoint.Broke += PinJoint_Broke;

                        m_Joints.Add(angleJoint);
                        m_Joints.Add(pinJoint);
                    }
                }

                if(Enemy.WasHitByLanvaVik)
                {
                    // Shrapnel ragdolls can kill other enemies through OnCollision.
                    m_IsShrapnel = true;
                }

                m_IsPhysicsRagdoll = true;
            }
            else
            {
                m_IsPhysicsRagdoll = false;

                // Break the model at the bone locations
                m_BoneSpeedsForNonPhysics = new Vector2[bones.Length];
                m_BoneRotationsForNonPhysics = new float[bones.Length];
                for (int i = 0; i < bones.Length; ++i)
                {
                    m_Level.AddScore(kScoreForBoneBreaking);
                    m_Level.AddBrokenBone();

                    // M41 and M42 are the bone's X and Y translation.
                    Vector2 translation = new Vector2(bones[i].M41, bones[i].M42);
                    if (Enemy.WasHitByLanvaVik)
                    {
                        // Offset explosion by kExplodeOffset so not always directly away from lanvavik bomb
                        m_BoneSpeedsForNonPhysics[i] = kLanvaVikExplodeSpeedForNonPhysics * (translation - (Enemy.PhysicsBody.Position + kExplodeOffset));
                    }
                    else
                    {
                        m_BoneSpeedsForNonPhysics[i] = Enemy.PhysicsBody.LinearVelocity;
                    }
                    // Adds a spread away from the enemy centre: a bone 0.5 to the right gains 2.5
                    // in X.
                    m_BoneSpeedsForNonPhysics[i] += (translation - Enemy.PhysicsBody.Position) * kSpeedForNonPhysicsBones;

                    // Spin follows horizontal offset: a bone 0.5 right of the enemy turns at 0.05
                    // radians per second, one on the left the other way.
                    m_BoneRotationsForNonPhysics[i] = (translation.X - Enemy.PhysicsBody.Position.X) * kAngularVelocityForNonPhysicsBones;
                }
            }

            // Destroy the animation player - stops special effects like spark dazing & fire blasts being applied.
            // Note: the m_BoneTransforms array is reused so it's important to keep this!
            Model.DestroyAnimControl(m_BoneTransforms);
        }

        /// <summary>
        /// Disables both joints of the pair at once and queues them; Update disposes them and
        /// spawns blood at the pin.
        /// </summary>
        void PinJoint_Broke(object sender, EventArgs e)
        {
            PinJoint joint = (PinJoint)sender;
            AngleLimitJoint angleJoint = (AngleLimitJoint)joint.Tag;
            joint.Enabled = false;
            angleJoint.Enabled = false;
            m_JointsToRemove.Add(joint);
            m_JointsToRemove.Add(angleJoint);

            m_Level.AddScore(kScoreForBoneBreaking);
            m_Level.AddBrokenBone();
        }

        /// <summary>
        /// Mirror of PinJoint_Broke for when the angle limit breaks first.
        /// </summary>
        void AngleJoint_Broke(object sender, EventArgs e)
        {
            AngleLimitJoint joint = (AngleLimitJoint)sender;
            PinJoint pinJoint = (PinJoint)joint.Tag;
            joint.Enabled = false;
            pinJoint.Enabled = false;
            m_JointsToRemove.Add(joint);
            m_JointsToRemove.Add(pinJoint);

            m_Level.AddScore(kScoreForBoneBreaking);
            m_Level.AddBrokenBone();
        }

        /// <summary>
        /// Sets up a short-lived emitter from the level at the given point, with particle gravity
        /// of 98.1 downward.
        /// </summary>
        private void CreateBloodEmitter(Vector2 Position)
        {
            ParticleEmitter emitter = m_Level.CreateEmitter();

            emitter.Colour1[0] = new Vector4(0.15f, 0.01f, 0, 1);
            emitter.Colour1[1] = new Vector4(0.1f, 0.02f, 0, 1);
            emitter.Colour1[2] = new Vector4(0.2f, 0.01f, 0, 1);

            emitter.Colour2[0] = new Vector4(0.15f, 0.05f, 0, 1);
            emitter.Colour2[1] = new Vector4(0.1f, 0.04f, 0, 1);
            emitter.Colour2[2] = new Vector4(0.2f, 0.03f, 0, 1);

            emitter.Colour3[0] = new Vector4(0.15f, 0, 0, 0);
            emitter.Colour3[1] = new Vector4(0.1f, 0, 0, 0);
            emitter.Colour3[2] = new Vector4(0.2f, 0, 0, 0);

            emitter.Acceleration = new Vector2(0, -9.81f * 10);
            emitter.MaxParticleScale = 0.0019999999f;
            emitter.MinParticleScale = 0.0009999999f;

            emitter.Emitting = true;
            emitter.RemainingLife = 0.4f;
            emitter.MaxParticleAge = 0.25f;

            emitter.MaxParticleSpeed = 15.0f;
            emitter.MinParticleSpeed = 5.0f;
            emitter.NumParticlesToEmit = 4;
            emitter.TimeBetweenEmissions = 0.01f;

            emitter.SpriteRect = m_Level.Sprites.SourceRectangle("Particle_24point_W");
            emitter.Position = Position;
        }

        /// <summary>
        /// Fades and times out the ragdoll, then either syncs bones to physics bodies or integrates
        /// the fallback motion, and finally advances the model.
        /// </summary>
        public void Update(float DeltaTime, AABB PlayArea)
        {
            m_IdleTime += DeltaTime;
            float fade = (m_IdleTime - kFadeOutTime) / -kFadeOutTime;
            fade = Math.Min(1, Math.Max(0, fade));
            fade = -1 + fade;

            Model.Glow = new Vector4(Model.Glow.X, Model.Glow.Y, Model.Glow.Z, fade);

            // Update returns here without syncing bones; the model is left at its last pose until
            // the owner cleans up.
            if (m_IdleTime >= kIdleTime)
            {
                // Kill ragdoll
                Remove();
                return;
            }

            if (m_IsPhysicsRagdoll)
            {
                // Blood spray where the body has been chopped
                // http://www.farseerphysics.com/forum/posts/list/0/1239.page#10609
                Vector2 avgPosition = new Vector2();
                float numChopped = 0.0f;
                // Disposes each joint queued since the last Update once, skipping repeats already
                // handled in this pass.
                foreach (Joint removedJoint in m_JointsToRemove)
                {
                    if (!m_JointsRemoved.Contains(removedJoint))
                    {
                        // Exact type test; only the pin joint of a pair spawns blood, so each
                        // broken link gives one emitter.
                        if (removedJoint.GetType() == typeof(PinJoint))
                        {
                            // Blood vfx emitter
                            PinJoint removedPinJoint = (PinJoint)removedJoint;
                            // Midpoint of the two bodies the pin joined.
                            Vector2 pos = 0.5f * (removedPinJoint.Body1.Position + removedPinJoint.Body2.Position);
                            avgPosition = avgPosition + pos;
                            ++numChopped;

                            CreateBloodEmitter(pos);
                        }

                        // Removed from m_Joints so CleanupPhysics does not dispose it a second
                        // time.
                        m_Joints.Remove(removedJoint);
                        removedJoint.Dispose();
                        m_JointsRemoved.Add(removedJoint);
                    }
                }

                // Blunt to sliced sound
                if (numChopped > 0)
                {
                    // One slice sound is played at the average of all links cut this frame.
                    avgPosition /= numChopped;
                    m_Level.PlaySound(m_EnemyDef.GetSliceDeathSound(), avgPosition);
                }

                m_JointsRemoved.Clear();
                m_JointsToRemove.Clear();

                // Stays true unless some body is still inside the play area; it also stays true
                // when no bodies remain.
                bool needsRemoving = true;

                // Update render matrices to match physics bodies
                for (int i = 0; i < m_PhysicsBodies.Count; ++i)
                {
                    if (m_PhysicsBodies[i] != null)
                    {
                        // Rotation of this body since creation.
                        Matrix rotationZ = Matrix.CreateRotationZ(m_PhysicsBodies[i].Rotation - m_InitialBodyRotations[i]);
                        // Turns the creation-time centre-to-bone offset by the same rotation,
                        // giving the bone origin from the body centre.
                        Vector2 rotatedOffset = Vector2.TransformNormal(m_BoneBodyOffsets[i], rotationZ);

                        // The rotation is applied on top of the creation-time matrix; its
                        // translation is then replaced, keeping only the original Z.
                        Matrix boneTransform = m_InitialMatrices[i] * rotationZ;
                        boneTransform.Translation = new Vector3(m_PhysicsBodies[i].Position + rotatedOffset, boneTransform.Translation.Z);

                        m_BoneTransforms[i] = boneTransform;

                        // Kill the ragdoll once it's outside the play area
                        if (!PlayArea.Contains(m_PhysicsBodies[i].Position))
                        {
                            m_PhysicsBodies[i].Dispose();
                            m_PhysicsBodies[i] = null;

                            if (m_PhysicsGeometries[i] != null)
                            {
                                m_PhysicsGeometries[i].Dispose();
                                m_PhysicsGeometries[i] = null;
                            }
                        }
                        else
                        {
                            needsRemoving = false;
                        }
                    }
                }

                Model.Update(TimeSpan.FromSeconds(DeltaTime));

                // Every body has left the play area.
                if (needsRemoving)
                {
                    Remove();
                }
            }
            else
            {
                // Fallback gravity is the level's gravity, 9.81 scaled by 10.
                Vector2 gravity = new Vector2(0.0f, -9.81f) * 10f * DeltaTime;
                for (int i = 0; i < m_BoneSpeedsForNonPhysics.Length; ++i)
                {
                    // Velocity is updated before position, so this frame's gravity already moves
                    // the bone.
                    m_BoneSpeedsForNonPhysics[i] += gravity;
                    Matrix boneTransform = m_BoneTransforms[i];
                    boneTransform.M41 += m_BoneSpeedsForNonPhysics[i].X * DeltaTime;
                    boneTransform.M42 += m_BoneSpeedsForNonPhysics[i].Y * DeltaTime;
                    // Pre-multiplying rotates the bone about its own origin and leaves its
                    // translation unchanged.
                    boneTransform = Matrix.CreateRotationZ(m_BoneRotationsForNonPhysics[i] * DeltaTime) * boneTransform;
                    m_BoneTransforms[i] = boneTransform;
                }

                Model.Update(TimeSpan.FromSeconds(DeltaTime));
            }
        }

        /// <summary>
        /// Only sets the flag; the owner must call CleanupPhysics to release bodies, geoms and
        /// joints.
        /// </summary>
        public void Remove()
        {
            m_NeedsRemoving = true;
        }

        /// <summary>
        /// Releases everything the physics mode created and frees one slot of the static ragdoll
        /// count.
        /// </summary>
        public void CleanupPhysics()
        {
            if(m_IsPhysicsRagdoll)
            {
                s_NumPhysicsRagdolls--;
            }

            for (int i = 0; i < m_PhysicsBodies.Count; ++i)
            {
                if (m_PhysicsBodies[i] != null)
                {
                    m_PhysicsBodies[i].Dispose();
                }

                if (m_PhysicsGeometries[i] != null)
                {
                    m_PhysicsGeometries[i].Dispose();
                }
            }

            m_PhysicsGeometries.Clear();
            m_PhysicsBodies.Clear();

            // Only joints not yet disposed by Update are left in m_Joints.
            foreach (Joint joint in m_Joints)
            {
                joint.Dispose();
            }
            m_Joints.Clear();

            if (m_SpearJoint != null)
            {
                m_SpearJoint.Dispose();
            }
            m_SpearJoint = null;
        }

        /// <summary>
        /// Draws through the model, which reads the bone array that Update writes.
        /// </summary>
        public void Draw(Effect DrawEffect, EffectParameter BonesParameter, EffectParameter GlowParameter, 
            GraphicsDevice Device, ref SkinnedModel.SkinnedModel.CurrentRenderState CurrentState)
        {
            Model.Draw(DrawEffect, BonesParameter, GlowParameter, Device, ref CurrentState);
        }

        /// <summary>
        /// Outcome a level object returns from HandleCollisionWithRagdoll.
        /// </summary>
        public enum RagdollObjectCollisionResult
        {
            Normal,
            Slice,
            Skewer
        }

        /// <summary>
        /// Only Geometry2's tag is inspected, with Geometry1 taken as the ragdoll piece; returning
        /// false makes Farseer ignore this contact.
        /// </summary>
        bool OnCollision(Geom Geometry1, Geom Geometry2, ContactList List)
        {
            GameLevelObject obj = null;
            Geom objGeom = null;
            Geom ragdollGeom = null;

            if (Geometry2.Tag != null)
            {
                GameLevelObject temp = Geometry2.Tag as GameLevelObject;
                if (temp != null)
                {
                    obj = temp;
                    objGeom = Geometry2;
                    ragdollGeom = Geometry1;
                }
            }

            if (obj != null)
            {
                RagdollObjectCollisionResult result = obj.HandleCollisionWithRagdoll(this, objGeom);

                switch (result)
                {
                    case RagdollObjectCollisionResult.Normal:
                        // do nothing
                        break;
                    case RagdollObjectCollisionResult.Skewer:
                        AttachToSpearGeometry(objGeom, ragdollGeom);
                        return false;
                    case RagdollObjectCollisionResult.Slice:
                        SliceRagdollAtGeometry(ragdollGeom);
                        return false;
                }
            }
            else if (m_IsShrapnel)
            {
                GameLevelEnemy enemy = Geometry2.Tag as GameLevelEnemy;
                if (enemy != null)
                {
                    // A shrapnel piece kills another enemy only at 20 units per second or more.
                    if (Geometry1.Body.LinearVelocity.Length() >= kMinSpeedForKillingEnemy)
                    {
                        enemy.Kill(GameLevelEnemy.DeathMethod.Slice);
                        // The victim is pushed with the shrapnel piece's full velocity, since
                        // kKillImpulse is 1.
                        enemy.PhysicsBody.ApplyImpulse(Geometry1.Body.LinearVelocity * kKillImpulse);
                    }
                }
            }

            return true;
        }  

        /// <summary>
        /// Queues every pin joint on the hit body, plus its partner angle joint, for disposal in
        /// the next Update; scores per joint but does not disable the joints.
        /// </summary>
        private void SliceRagdollAtGeometry(Geom RagDollGeometry)
        {
            foreach (Joint j in m_Joints)
            {
                PinJoint pj = j as PinJoint;
                if (pj != null)
                {
                    if (RagDollGeometry.Body == pj.Body1 || RagDollGeometry.Body == pj.Body2)
                    {
                        m_JointsToRemove.Add(pj);
                        m_JointsToRemove.Add((Joint)pj.Tag);
                        m_Level.AddScore(kScoreForBoneBreaking);
                    }
                }
            }
        }

        /// <summary>
        /// Pins the ragdoll body's centre to the spear body at its geometry centroid, then stops
        /// all ragdoll geoms colliding with category 1.
        /// </summary>
        private void AttachToSpearGeometry(Geom CollidingGeometry, Geom RagdollGeometry)
        {
            m_SpearJoint = JointFactory.Instance.CreatePinJoint(m_Simulator, CollidingGeometry.Body, CollidingGeometry.Body.GetLocalPosition(CollidingGeometry.WorldVertices.GetCentroid()),
                RagdollGeometry.Body, new Vector2());
            m_SpearJoint.Iterations = 1;

            // Prevent other collisions from triggering
            foreach (Geom geometry in m_PhysicsGeometries)
            {
                if (geometry != null)
                {
                    geometry.CollidesWith &= ~CollisionCategory.Cat1;
                }
            }

            m_IsAttachedToSpear = true;
        }
    }
}
