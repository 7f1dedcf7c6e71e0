/*
 * A zone of one of two kinds rides on a carrier body. A bomb zone is a circle and a spring zone is
 * an offset rectangle. While the zone is loaded it holds level objects at fixed poses relative to
 * itself, and UpdatePosition moves them along with the carrier each time it is called. Activate
 * plays the zone's sound, releases and wakes the held objects, then sweeps the level's objects,
 * enemies and breakable blocks for overlaps. A bomb pushes what it touches outward with an
 * impulse; a spring pushes along the zone's up direction with a force. AddObject does not check
 * capacity; CanAddObject and Draw's red tint report it.
 */
namespace NewtonLevel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Factories;
    using FarseerGames.FarseerPhysics.Collisions;

    using Object_Definitions.Objects;
    using Object = Object_Definitions.Objects.Object;

    using SpriteSheetRuntime;
    using FarseerGames.FarseerPhysics;

    public class SuspendZone
    {
        /// <summary>
        /// Pose of a held object, taken in the zone body's local frame when the object is added.
        /// </summary>
        private class SuspendedObject
        {
            public GameLevelObject Object;
            public Vector2 Offset;
            public float Rotation;
        }

        /// <summary>
        /// Draw scales the sprite by DrawScale divided by this, so a DrawScale of 6.4 draws it at
        /// its natural size.
        /// </summary>
        private const float kBaseDrawScale = 6.4f;
        private const float kBombZoneSize = 30f;
        private const int kNumBombZoneEdges = 16;
        /// <summary>
        /// The powered-up variants of the impulse and force are used only on level objects; enemies
        /// and blocks always get the base values.
        /// </summary>
        private const float kBombImpulse = 350f;
        private const float kBombImpulseWithLanvaVik = 550f;
        private const float kSpringForce = 15000f;
        private const float kSpringForceWithLanvaVik = 28750f;

        private Body m_Body;
        private Geom m_Geometry;

        /// <summary>
        /// Gives a 20 by 20 rectangle whose centre sits 10 units along the body's local Y axis.
        /// </summary>
        private readonly Vector2 kSpringZoneSize = new Vector2(2f, 2f) * 10f;
        private readonly Vector2 kSpringZoneOffset = new Vector2(0f, 1f) * 10f;

        private Object.SuspendZoneType m_Type = 0;

        public Body Body
        {
            get { return m_Body; }
        }

        public Geom Geometry
        {
            get { return m_Geometry; }
        }

        /// <summary>
        /// Capacity; the constructor sets it to 8 for bomb zones and 5 for spring zones.
        /// </summary>
        private int m_MaxObjects = 8;
        private List<SuspendedObject> m_Objects = new List<SuspendedObject>();

        private Texture2D m_SpriteTexture;
        private Microsoft.Xna.Framework.Rectangle m_Sprite;
        
        public SuspendZone(Object.SuspendZoneType Type, SpriteSheet Sprites)
        {
            m_Type = Type;
            m_Body = BodyFactory.Instance.CreateBody(1f, 1f);

            m_SpriteTexture = Sprites.Texture;
            // Only these two types get a sprite and a geometry.
            switch (Type)
            {
                case Object.SuspendZoneType.Bomb:
                    m_Sprite = Sprites.SourceRectangle("BombSuspendZone");
                    m_Geometry = GeomFactory.Instance.CreateCircleGeom(m_Body, kBombZoneSize, kNumBombZoneEdges);
                    m_MaxObjects = 8;
                    break;
                case Object.SuspendZoneType.Spring:
                    m_Sprite = Sprites.SourceRectangle("SpringSuspendZone");
                    m_Geometry = GeomFactory.Instance.CreateRectangleGeom(m_Body, kSpringZoneSize.X, kSpringZoneSize.Y,
                        kSpringZoneOffset, 0f);
                    m_MaxObjects = 5;
                    break;
            }
        }

        /// <summary>
        /// Each held object is told it has left the zone before the list is emptied and the physics
        /// shapes are disposed.
        /// </summary>
        public void Cleanup()
        {
            foreach (SuspendedObject suspendedObject in m_Objects)
            {
                suspendedObject.Object.RemoveFromSuspendedZone(this);
            }
            m_Objects.Clear();

            m_Geometry.Dispose();
            m_Body.Dispose();
        }

        internal void AddObject(GameLevelObject Object)
        {
            SuspendedObject suspendedObject = new SuspendedObject();

            suspendedObject.Object = Object;
            // Storing the offset in local space means the object swings around with the zone when
            // the zone rotates.
            suspendedObject.Offset = m_Body.GetLocalPosition(Object.PhysicsBody.Position);
            suspendedObject.Rotation = Object.PhysicsBody.Rotation - m_Body.Rotation;

            m_Objects.Add(suspendedObject);
        }

        internal void RemoveObject(GameLevelObject Object)
        {
            // Removes only the first matching entry and does nothing if the object is not held.
            for (int i = 0; i < m_Objects.Count; i++)
            {
                if (m_Objects[i].Object == Object)
                {
                    m_Objects.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Offset is in AttachedBody's local frame. For example, with the carrier at (0,0)
        /// unrotated and Offset (5,0), the zone sits at (5,0), and a held object with offset (0,10)
        /// is placed at (5,10).
        /// </summary>
        public void UpdatePosition(Body AttachedBody, Vector2 Offset)
        {
            m_Body.Rotation = AttachedBody.Rotation;

            m_Body.Position = AttachedBody.GetWorldPosition(Offset);

            foreach (SuspendedObject suspendedObject in m_Objects)
            {
                suspendedObject.Object.PhysicsBody.Position = m_Body.GetWorldPosition(suspendedObject.Offset);
                suspendedObject.Object.PhysicsBody.Rotation = m_Body.Rotation + suspendedObject.Rotation;
            }
        }

        public void Draw(SpriteBatch SpriteBatch, float DrawScale)
        {
            Vector2 Position = m_Geometry.Position * DrawScale;
            // World Y points up but screen Y points down, so Y is flipped here and the rotation is
            // negated in the draw call below.
            Position.Y = Position.Y * -1;

            Color Color = new Color(0, 255, 100, 255);
            // Full is the exact inverse of CanAddObject.
            if (m_Objects.Count >= m_MaxObjects)
            {
                Color = Color.Red;
            }

            // The origin is the sprite's centre, so the sprite is centred on the geometry's
            // position.
            SpriteBatch.Draw(m_SpriteTexture, Position, m_Sprite, Color, -m_Geometry.Rotation,
                new Vector2(0.5f * m_Sprite.Width, 0.5f * m_Sprite.Height), DrawScale / kBaseDrawScale,
                SpriteEffects.None, 0);
        }

        internal void Activate(Level Level, bool PoweredUp)
        {
            switch (m_Type)
            {
                case Object.SuspendZoneType.Bomb:
                    Level.PlaySound(Object_Definitions.Sounds.SoundType.Explosion, m_Body.Position);
                    break;
                case Object.SuspendZoneType.Spring:
                    Level.PlaySound(Object_Definitions.Sounds.SoundType.Spring, m_Body.Position);
                    break;
            }

            // Held objects are released and woken first so they move freely once the sweep below
            // pushes things.
            foreach (SuspendedObject suspendedObject in m_Objects)
            {
                suspendedObject.Object.RemoveFromSuspendedZone(this);
                suspendedObject.Object.PhysicsBody.IdleTime = 0f;
                suspendedObject.Object.PhysicsBody.Enabled = true;
            }
            m_Objects.Clear();

            foreach (GameLevelObject Object in Level.Objects)
            {
                // The zone never pushes the object that owns it.
                if (Object.OwnedSuspendZone != this)
                {
                    bool CollisionFound = false;
                    if (Object.PhysicsBody != null)
                    {
                        // An object's body Tag holds its list of geometries; a single overlapping
                        // geometry is enough.
                        List<Geom> objectGeometry = Object.PhysicsBody.Tag as List<Geom>;
                        foreach (Geom Geom in objectGeometry)
                        {
                            if (SAT.Instance.Collide(Geom, m_Geometry))
                            {
                                CollisionFound = true;
                                break;
                            }
                        }
                    }

                    if (CollisionFound)
                    {
                        switch (m_Type)
                        {
                            case Object_Definitions.Objects.Object.SuspendZoneType.Bomb:
                                Vector2 Direction = Object.PhysicsBody.Position - m_Body.Position;
                                // Skips bodies sitting almost exactly on the centre (within 0.01),
                                // where there is no usable direction to normalise.
                                if (Direction.LengthSquared() > 0.0001f)
                                {
                                    Direction.Normalize();
                                    float Impulse = kBombImpulse;

                                    if (PoweredUp)
                                        Impulse = kBombImpulseWithLanvaVik;
                                    // Multiplying by mass fixes the change in velocity at 350, or
                                    // 550 when powered up, whatever the object weighs.
                                    Object.PhysicsBody.ApplyImpulse(Direction * Impulse * Object.PhysicsBody.Mass);
                                }
                                break;
                            case Object_Definitions.Objects.Object.SuspendZoneType.Spring:
                                // This is the zone's local up axis. At rotation 0 it is (0,1); at
                                // rotation π/2 it is (-1,0).
                                Vector2 Up = new Vector2((float)Math.Sin(-m_Body.Rotation), (float)Math.Cos(-m_Body.Rotation));
                                float Force = kSpringForce;
                                if (PoweredUp)
                                    Force = kSpringForceWithLanvaVik;
                                // This is a force rather than an impulse, scaled by mass so every
                                // object gets the same acceleration from it.
                                Object.PhysicsBody.ApplyForce(Up * Force * Object.PhysicsBody.Mass);
                                break;
                        }

                        // Explosive objects are pushed and then removed on the next frame.
                        if (Object.IsExplosive)
                        {
                            Object.DestroyNextFrame();
                        }
                    }
                }
            }

            foreach (GameLevelEnemy Enemy in Level.Enemies)
            {
                bool CollisionFound = false;
                // Unlike objects and blocks, an enemy's body Tag holds a single geometry.
                Geom enemyGeometry = Enemy.PhysicsBody.Tag as Geom;

                if (SAT.Instance.Collide(enemyGeometry, m_Geometry))
                {
                    CollisionFound = true;
                }
                else
                {
                    // If the body does not overlap, the enemy's attack range is tried next, so an
                    // enemy reaching into the zone is caught too.
                    enemyGeometry = Enemy.AttackRangeGeometry;
                    if (enemyGeometry != null && SAT.Instance.Collide(enemyGeometry, m_Geometry))
                    {
                        CollisionFound = true;
                    }
                }

                if (CollisionFound)
                {
                    switch (m_Type)
                    {
                        case Object.SuspendZoneType.Bomb:
                            Vector2 Direction = Enemy.PhysicsBody.Position - m_Body.Position;
                            if (Direction.LengthSquared() > 0.0001f)
                            {
                                Direction.Normalize();
                                Enemy.PhysicsBody.ApplyImpulse(Direction * kBombImpulse * Enemy.PhysicsBody.Mass);
                            }
                            break;
                        case Object.SuspendZoneType.Spring:
                            Vector2 Up = new Vector2((float)Math.Sin(-m_Body.Rotation), (float)Math.Cos(-m_Body.Rotation));
                            // The force is applied at the zone's centre rather than the enemy's,
                            // so it can also spin the enemy.
                            Enemy.PhysicsBody.ApplyForceAtWorldPoint(Up * kSpringForce * Enemy.PhysicsBody.Mass, m_Geometry.Position);
                            break;
                    }

                    // Every enemy the zone catches is killed, whichever zone type it is.
                    Enemy.Kill(GameLevelEnemy.DeathMethod.Throw);
                }
            }

            foreach (GameLevelBlock Block in Level.Blocks)
            {
                // Only blocks that can break or explode are considered.
                if (Block.IsDestructable || Block.IsExplosive)
                {
                    bool CollisionFound = false;
                    List<Geom> blockGeometry = Block.PhysicsBody.Tag as List<Geom>;
                    // There is no early exit here, but the result matches the object loop: any
                    // overlapping geometry counts.
                    foreach (Geom blockGeom in blockGeometry)
                    {
                        if (SAT.Instance.Collide(blockGeom, m_Geometry))
                        {
                            CollisionFound = true;
                        }
                    }

                    if (CollisionFound)
                    {
                        // A block can be both destructible and explosive, in which case it is
                        // dislodged, destroyed and then still pushed.
                        if (Block.IsDestructable)
                            Block.Dislodge();
                        if (Block.IsExplosive)
                            Block.Destroy();

                        switch (m_Type)
                        {
                            case Object.SuspendZoneType.Bomb:
                                Vector2 Direction = Block.PhysicsBody.Position - m_Body.Position;
                                if (Direction.LengthSquared() > 0.0001f)
                                {
                                    Direction.Normalize();
                                    Block.PhysicsBody.ApplyImpulse(Direction * kBombImpulse * Block.PhysicsBody.Mass);
                                }
                                break;
                            case Object.SuspendZoneType.Spring:
                                Vector2 Up = new Vector2((float)Math.Sin(-m_Body.Rotation), (float)Math.Cos(-m_Body.Rotation));
                                Block.PhysicsBody.ApplyForceAtWorldPoint(Up * kSpringForce * Block.PhysicsBody.Mass, m_Geometry.Position);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callers check this before AddObject.
        /// </summary>
        public bool CanAddObject()
        {
            return (m_Objects.Count < m_MaxObjects);
        }
    }
}
