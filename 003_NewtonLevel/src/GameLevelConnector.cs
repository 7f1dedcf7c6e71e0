/*
 * Wraps a physics Path, a chain of bodies joined end to end, as a connector between two game level
 * objects or blocks, and keeps those owners' connector lists in step with it. Assigning Path
 * registers the connector with whatever each end is attached to and records the starting
 * end-to-end distance as both rest and snap length. Every other member dereferences the path, so
 * Path must be set first. Connecting both ends activates the connector, which runs the connector
 * type's one-time setup and, for elastic connectors, adds a single linear spring. Each frame,
 * Update keeps the spring or the tagged pin joints slack while the ends are close,
 * CheckForSnapping breaks the connector once the ends drift past SnapLength, and Draw renders
 * stretched link sprites with a rivet at each end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Graphics;
using Object_Definitions.Connectors;
using SoundType = Object_Definitions.Sounds.SoundType;
using Object_Definitions;

namespace NewtonLevel
{
    public class GameLevelConnector
    {
        /// <summary>
        /// The chain of bodies and joints; ConnectedBody1 and ConnectedBody2 are the bodies outside
        /// the chain at each end, and either may be null.
        /// </summary>
        private Path m_Path;
        public Path Path
        {
            get { return m_Path; }
            set
            {
                m_Path = value;

                // One drawn link per gap between consecutive bodies, e.g. 6 bodies give 5 links.
                m_NumSegmentsToDraw = m_Path.Bodies.Count - 1;

                ///////////////////////////////////////////////////////////////////////
                ///////////////////////////////////////////////////////////////////////
                ///////////////////////////////////////////////////////////////////////
                // Figure out which game level object or block each end is attached to

                Body endBody = m_Path.ConnectedBody1;
                // Runs twice: endIndex 0 checks ConnectedBody1, and the increment step switches
                // endBody to ConnectedBody2 for endIndex 1.
                for (int endIndex = 0; endIndex < 2; endIndex++, endBody = m_Path.ConnectedBody2)
                {
                    // If there is a body...
                    if (endBody != null && endBody.Tag != null)
                    {
                        // An end body's Tag is expected to hold its geoms; the first geom tagged
                        // as an object or a block decides the owner, and the loop stops there.
                        List<Geom> geoms = endBody.Tag as List<Geom>;
                        // If the body holds a list of geoms
                        if (geoms != null)
                        {
                            foreach (var g in geoms)
                            {
                                // If the body is a level object
                                var obj = g.Tag as GameLevelObject;
                                if (obj != null)
                                {
                                    obj.AddConnector(this);
                                    break;
                                }

                                // If the body is a block
                                var block = g.Tag as GameLevelBlock;
                                if (block != null)
                                {
                                    // End 0 is the first chain body and end 1 the last; that body
                                    // is made static so the chain end stays fixed to the block
                                    // until ConnectedBlockDislodged releases it.
                                    var bodyIndex = 0;
                                    if (endIndex == 1)
                                        bodyIndex = m_Path.Bodies.Count - 1;

                                    block.Connectors.Add(this);
                                    m_Path.Bodies[bodyIndex].IsStatic = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                ///////////////////////////////////////////////////////////////////////
                ///////////////////////////////////////////////////////////////////////
                ///////////////////////////////////////////////////////////////////////

                m_RestLength = m_Length = Vector2.Distance(m_Path.Bodies[0].Position, m_Path.Bodies[m_Path.Bodies.Count - 1].Position);
                // Rest, current and snap length all start as the straight distance between the
                // first and last chain bodies, e.g. ends at (0,0) and (3,4) give 5, so the
                // connector snaps as soon as the ends are pulled any further apart.
                m_SnapLength = m_Length;
            }
        }

        /// <summary>
        /// Elastic connectors get a spring between the end bodies and are drawn as a straight line.
        /// </summary>
        private bool m_IsElastic;
        public bool IsElastic
        {
            get { return m_IsElastic; }
            set { m_IsElastic = value; }
        }

        /// <summary>
        /// Target end-to-end distance; it is set from the path, then from the spring in
        /// SetupElasticSpring, and Update uses it as the slack threshold.
        /// </summary>
        private float m_RestLength;
        public float RestLength
        {
            get { return m_RestLength; }
        }

        private float m_Length;
        public float Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        /// <summary>
        /// Distance between the first and last chain bodies beyond which CheckForSnapping snaps the
        /// connector.
        /// </summary>
        private float m_SnapLength;
        public float SnapLength
        {
            get { return m_SnapLength; }
            set { m_SnapLength = value; }
        }

        public Rectangle EndSpriteRect { get; set; }
        public Rectangle StretchSpriteRect { get; set; }

        public bool HasCentreSprite { get; set; }
        public Rectangle CentreSpriteRect { get; set; }

        public Texture2D SpriteTexture { get; set; }

        private PhysicsSimulator m_Simulator;

        /// <summary>
        /// Scales the explosion radius in Snap and the elastic rest length in SetupElasticSpring,
        /// and is passed to the connector type's activation setup.
        /// </summary>
        private float m_Power;
        public float Power
        {
            get { return m_Power; }
            set { m_Power = value; }
        }

        private bool m_Snapped;
        public bool Snapped
        {
            get { return m_Snapped; }
        }

        private bool m_IsExplosive;
        public bool IsExplosive
        {
            get { return m_IsExplosive; }
            set { m_IsExplosive = value; }
        }

        private int m_NumSegmentsToDraw;
        public int NumSegmentsToDraw
        {
            get { return m_NumSegmentsToDraw; }
            set { m_NumSegmentsToDraw = value; }
        }

        /// <summary>
        /// Passed unchanged to Level.CreateExplosion when an explosive connector snaps.
        /// </summary>
        private const float kMinExplosionPower = 0.25f;
        private const float kExplosionForce = 1000f;

        private Level m_Level;
        private Connector m_ConnectorType;
        /// <summary>
        /// False until Activate first runs; while it is false, Draw renders a straight line and
        /// Snap activates the connector before snapping.
        /// </summary>
        private bool m_Activated;

        public GameLevelConnector(Level Level, Connector ConnectorType)
        {
            m_Level = Level;
            m_ConnectorType = ConnectorType;
            m_Simulator = Level.PhysicsSimulator;            
        }

        /// <summary>
        /// Positions are scaled by DrawScale and Y is negated to get screen coordinates; Atan2 uses
        /// -Y for the same flip.
        /// </summary>
        internal void Draw(SpriteBatch SpriteBatch, float DrawScale)
        {
            Vector2 linkOrigin = new Vector2(0.5f * StretchSpriteRect.Width, 0.5f * StretchSpriteRect.Height);
            // Converts a physics length to the stretch sprite's X scale.
            float lengthToScaleX = DrawScale / StretchSpriteRect.Width;
            // The link's Y scale is 10 when DrawScale is 64 and scales in proportion.
            float linkThickness = DrawScale / 64f * 10f;

            ////////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////////
            // Create line down the centre of segments

            // Get world position of first end
            Vector2 end1 = m_Path.Bodies[0].Position;
            if(m_Path.ConnectedBody1 != null)
                end1 = m_Path.ConnectedBody1.GetWorldPosition(m_Path.ConnectedBody1Anchor);

            // Get world position of second end
            Vector2 end2 = m_Path.Bodies[m_Path.Bodies.Count - 1].Position;
            if (m_Path.ConnectedBody2 != null)
                end2 = m_Path.ConnectedBody2.GetWorldPosition(m_Path.ConnectedBody2Anchor);

            // Length to spread the links over. This is the straight end-to-end distance, or, for
            // an active rigid chain, the polyline through the chain bodies with its first and last
            // points replaced by the anchor positions.
            float connectorLength = 0f;
            if (m_IsElastic || !m_Activated)
            {
                // If the connector is elastic, it's much easier to draw as the distance
                // between the two ends
                connectorLength = Vector2.Distance(end1, end2);
            }
            else          
            {
                // Sum the lengths of all the links in the chain
                for (int i = 0; i < m_Path.Bodies.Count - 1; i++)
                {
                    Vector2 post = m_Path.Bodies[i + 1].Position;
                    if(i + 1 == m_Path.Bodies.Count - 1)
                        post = end2;

                    Vector2 prev = m_Path.Bodies[i].Position;
                    if(i == 0)
                        prev = end1;

                    connectorLength += (post - prev).Length();
                }
            }

            // Every drawn link covers the same arc length, e.g. a 5-unit chain drawn as 5 links
            // gives 1-unit links.
            float segmentLength = connectorLength / m_NumSegmentsToDraw;

            int bodyIndex = 1;

            Vector2 prevChainLinkPosition = end1;

            // Used only in straight-line mode; the guard skips normalising a near-zero vector when
            // both ends coincide.
            Vector2 direction = end2 - prevChainLinkPosition;
            if (direction.LengthSquared() > 0.00001f)
                direction.Normalize();

            // Each pass places the next link end one segment further along; Math.Min shortens the
            // last link so the total never exceeds connectorLength.
            for (float totalLength = 0; totalLength < connectorLength; totalLength += segmentLength)
            {
                Vector2 currentChainLinkPosition = prevChainLinkPosition;
                if (m_IsElastic || !m_Activated)
                {
                    // If it's elastic, just draw a straight line
                    float segLength = Math.Min(connectorLength - totalLength, segmentLength);

                    currentChainLinkPosition += segLength * direction;
                }
                else
                {
                    // Walks the polyline from segmentStart toward chain body bodyIndex, using up
                    // whole body-to-body pieces until the remaining length falls inside one.
                    // bodyIndex is not reset between links, so each link resumes where the
                    // previous one stopped.
                    float segLength = Math.Min(connectorLength - totalLength, segmentLength);

                    Vector2 segmentStart = prevChainLinkPosition;
                    while (segLength > 0)
                    {
                        Vector2 segmentDir = m_Path.Bodies[bodyIndex].Position - segmentStart;
                        if (bodyIndex == m_Path.Bodies.Count - 1)
                            segmentDir = end2 - segmentStart;

                        float dirLength = segmentDir.Length();

                        // Example: with 0.4 left and the next body 1.0 away, the link end lands
                        // 40% of the way there.
                        if (dirLength >= segLength)
                        {
                            currentChainLinkPosition = segmentStart + segLength / dirLength * segmentDir;
                            break;
                        }
                        else
                        {
                            segLength -= dirLength;
                            segmentStart = m_Path.Bodies[bodyIndex].Position;
                            if (bodyIndex == m_Path.Bodies.Count - 1)
                                segmentStart = end2;

                            bodyIndex++;
                            // Past the last body: the link ends at end2 and the outer loop is
                            // forced to finish.
                            if (bodyIndex >= m_Path.Bodies.Count)
                            {
                                currentChainLinkPosition = segmentStart;
                                totalLength = connectorLength;
                                break;
                            }
                        }
                    }
                }

                // Each link sprite is centred on the midpoint of its chord, rotated along it, and
                // stretched so its width equals the chord length in pixels, e.g. DrawScale 64 and
                // a 32-pixel-wide sprite give an X scale of 2 per world unit.
                Vector2 chainDir = currentChainLinkPosition - prevChainLinkPosition;

                // Find position and rotation of chain link
                Vector2 chainPosition = (prevChainLinkPosition + 0.5f * chainDir) * DrawScale;
                chainPosition.Y *= -1;
                float chainRotation = (float)Math.Atan2(-chainDir.Y, chainDir.X);

                Vector2 linkScale = new Vector2(chainDir.Length() * lengthToScaleX, linkThickness);

                SpriteBatch.Draw(SpriteTexture,
                    chainPosition,
                    StretchSpriteRect,
                    Color.White,
                    chainRotation,
                    linkOrigin,
                    linkScale,
                    SpriteEffects.None,
                    0f);

                prevChainLinkPosition = currentChainLinkPosition;
            }

            ////////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////////
            // Draw rivets

            Vector2 rivetOrigin = 0.5f * new Vector2(EndSpriteRect.Width, EndSpriteRect.Height);

            Vector2 rivet1Position = end1 * DrawScale;
            rivet1Position.Y *= -1;

            // Each rivet points along the first or last chain piece, turned a quarter turn; a
            // near-zero direction leaves it unrotated. This needs at least two bodies in the path.
            Vector2 rivet1Dir = m_Path.Bodies[1].Position - end1;
            float rivet1Angle = 0f;
            if(rivet1Dir.LengthSquared() > 0.0001f)
                rivet1Angle = (float)Math.Atan2(-rivet1Dir.Y, rivet1Dir.X) + (float)Math.PI / 2f;

            SpriteBatch.Draw(SpriteTexture,
                rivet1Position,
                EndSpriteRect,
                Color.White,
                rivet1Angle,
                rivetOrigin,
                10f * DrawScale / 64f,
                SpriteEffects.None,
                0f);

            Vector2 rivet2Position = end2 * DrawScale;
            rivet2Position.Y *= -1;

            Vector2 rivet2Dir = m_Path.Bodies[m_Path.Bodies.Count - 2].Position - end2;
            float rivet2Angle = 0f;
            if (rivet2Dir.LengthSquared() > 0.0001f)
                rivet2Angle = (float)Math.Atan2(-rivet2Dir.Y, rivet2Dir.X) + (float)Math.PI / 2f;

            SpriteBatch.Draw(SpriteTexture,
                rivet2Position,
                EndSpriteRect,
                Color.White,
                rivet2Angle,
                rivetOrigin,
                10f * DrawScale / 64f,
                SpriteEffects.None,
                0f);

            // The optional centre sprite sits halfway between the rivets in screen space and is
            // drawn unrotated at scale 1.
            if (HasCentreSprite)
            {
                Vector2 centreSpriteOrigin = 0.5f * new Vector2(CentreSpriteRect.Width, CentreSpriteRect.Height);
                Vector2 centreSpritePosition = 0.5f * (rivet1Position + rivet2Position);

                SpriteBatch.Draw(SpriteTexture,
                    centreSpritePosition,
                    CentreSpriteRect,
                    Color.White,
                    0f,
                    centreSpriteOrigin,
                    1f,
                    SpriteEffects.None,
                    0f);
            }
        }

        /// <summary>
        /// Detaches the end attached to Object. That end's connected body is cleared, so Snap skips
        /// it and only the other end's owner drops this connector. Disposed pin joints are pruned
        /// after the loop, so the list is not changed while it is being enumerated.
        /// </summary>
        internal void RemoveJoint(GameLevelObject Object)
        {
            if (m_Path.ConnectedBody1 == Object.PhysicsBody)
                m_Path.ConnectedBody1 = null;
            if (m_Path.ConnectedBody2 == Object.PhysicsBody)
                m_Path.ConnectedBody2 = null;

            foreach (var j in m_Path.Joints)
            {
                var pinJoint = j as PinJoint;
                if (pinJoint != null)
                {
                    if (pinJoint.Body1 == Object.PhysicsBody)
                        j.Dispose();
                    else if (pinJoint.Body2 == Object.PhysicsBody)
                        j.Dispose();
                }
            }
            m_Path.Joints.RemoveDisposed();

            Snap();
        }

        internal void CleanupPhysics()
        {
            m_Path.RemoveFromPhysicsSimulator(m_Simulator);
        }

        /// <summary>
        /// Runs once, and later calls do nothing. An unactivated connector is activated first, so
        /// the type's setup has run before the snap effect, the explosion and the detachment.
        /// </summary>
        public void Snap()
        {
            if (m_Snapped == false)
            {
                if(m_Activated == false)
                    Activate();

                m_Level.CreateConnectorSnapEffect(this);

                if (m_IsExplosive)
                {
                    // The explosion is centred between the end chain bodies, with a radius of half
                    // their distance times Power, e.g. ends 4 apart and Power 0.5 give radius 1.
                    Vector2 position = 0.5f * (m_Path.Bodies[0].Position + m_Path.Bodies[m_Path.Bodies.Count - 1].Position);
                    float radius = 0.5f * (m_Path.Bodies[0].Position - m_Path.Bodies[m_Path.Bodies.Count - 1].Position).Length();
                    radius *= m_Power;

                    m_Level.CreateExplosion(position, radius, kMinExplosionPower, kExplosionForce);
                }

                m_Snapped = true;
                
                Body endBody = m_Path.ConnectedBody1;
                for (int endIndex = 0; endIndex < 2; endIndex++, endBody = m_Path.ConnectedBody2)
                {
                    if (endBody != null)
                    {
                        // The owner is read from the first geom's tag, and this connector is
                        // removed from it.
                        List<Geom> geoms = endBody.Tag as List<Geom>;

                        var obj = geoms[0].Tag as GameLevelObject;
                        if (obj != null)
                            obj.RemoveConnector(this);

                        var block = geoms[0].Tag as GameLevelBlock;
                        if (block != null)
                            block.Connectors.Remove(this);
                    }
                }

                m_Level.PlaySound(SoundType.ConnectorSnap, 0.5f * (m_Path.Bodies[0].Position + m_Path.Bodies[m_Path.Bodies.Count - 1].Position));
            }
        }

        /// <summary>
        /// Links the first end to NewObject's body through Connector.LinkEndPoints, passing null
        /// for the second end. Once both ends have bodies, the connector is activated and, if
        /// elastic, given its spring. The other three Connect overloads follow the same steps for
        /// the other end or for blocks.
        /// </summary>
        public void ConnectBody1(GameLevelObject NewObject)
        {
            Connector.LinkEndPoints(m_Level.PhysicsSimulator, NewObject.PhysicsBody, null, m_Path);
            NewObject.AddConnector(this);

            if (m_Path.ConnectedBody1 != null && m_Path.ConnectedBody2 != null)
            {
                Activate();
                SetupElasticSpring();
            }
        }

        /// <summary>
        /// Block variant: registers directly in Block.Connectors instead of calling AddConnector.
        /// </summary>
        public void ConnectBody1(GameLevelBlock NewBlock)
        {
            Connector.LinkEndPoints(m_Level.PhysicsSimulator, NewBlock.PhysicsBody, null, m_Path);
            NewBlock.Connectors.Add(this);

            if (m_Path.ConnectedBody1 != null && m_Path.ConnectedBody2 != null)
            {
                Activate();
                SetupElasticSpring();
            }
        }

        public void ConnectBody2(GameLevelObject NewObject)
        {
            Connector.LinkEndPoints(m_Level.PhysicsSimulator, null, NewObject.PhysicsBody, m_Path);
            NewObject.AddConnector(this);

            if (m_Path.ConnectedBody1 != null && m_Path.ConnectedBody2 != null)
            {
                Activate();
                SetupElasticSpring();
            }
        }

        public void ConnectBody2(GameLevelBlock NewBlock)
        {
            Connector.LinkEndPoints(m_Level.PhysicsSimulator, null, NewBlock.PhysicsBody, m_Path);
            NewBlock.Connectors.Add(this);

            if (m_Path.ConnectedBody1 != null && m_Path.ConnectedBody2 != null)
            {
                Activate();
                SetupElasticSpring();
            }
        }

        /// <summary>
        /// Adds at most one spring, and only for an elastic connector with both ends attached and
        /// no spring yet, so the extra call after Activate in the Connect methods does nothing.
        /// </summary>
        private void SetupElasticSpring()
        {
            if (m_IsElastic
                && m_Path.ConnectedBody1 != null
                && m_Path.ConnectedBody2 != null
                && Path.Springs.Count == 0)
            {
                Vector2 pos0 = Path.Bodies[0].Position;
                Vector2 posEnd = Path.Bodies[Path.Bodies.Count - 1].Position;

                // The spring is attached where the first and last chain bodies currently sit, in
                // each end body's local frame, with three times the elastic spring constant and
                // one twentieth of its damping.
                var spring = FarseerGames.FarseerPhysics.Factories.SpringFactory.Instance.CreateLinearSpring(
                    m_Level.PhysicsSimulator,
                    Path.ConnectedBody1,
                    Path.ConnectedBody1.GetLocalPosition(pos0),
                    Path.ConnectedBody2,
                    Path.ConnectedBody2.GetLocalPosition(posEnd),
                    ElasticConnector.kSpringConstant * 3f,
                    ElasticConnector.kDampeningConstant * 0.05f);

                // Rest length shrinks with Power: the current end distance times Lerp(1,
                // kMaxPowerRestLength, Power), so Power 0 keeps the current distance. m_RestLength
                // follows, so Update caps the spring to it.
                m_RestLength = spring.RestLength = Vector2.Distance(pos0, posEnd) * MathHelper.Lerp(1f, ElasticConnector.kMaxPowerRestLength, m_Power);

                Path.Springs.Add(spring);
            }
        }

        /// <summary>
        /// Releases the end chain body that the Path setter made static when that end is on this
        /// block.
        /// </summary>
        internal void ConnectedBlockDislodged(GameLevelBlock Block)
        {
            if (Block.PhysicsBody == m_Path.ConnectedBody1)
            {
                m_Path.Bodies[0].IsStatic = false;
            }
            if (Block.PhysicsBody == m_Path.ConnectedBody2)
            {
                m_Path.Bodies[m_Path.Bodies.Count - 1].IsStatic = false;
            }
        }

        /// <summary>
        /// The spring check runs on every call, but the connector type's SetupAfterActivation runs
        /// only the first time.
        /// </summary>
        public void Activate()
        {
            SetupElasticSpring();

            if(m_Activated == false)
            {
                m_Activated = true;
                m_ConnectorType.SetupAfterActivation(m_Path, m_Power, m_Level.PhysicsSimulator);
            }
        }

        /// <summary>
        /// Compares the chain end bodies, not the anchor points; Snap ignores repeat calls, so
        /// calls after snapping have no effect.
        /// </summary>
        internal void CheckForSnapping()
        {
            float distance = Vector2.Distance(m_Path.Bodies[0].Position, m_Path.Bodies[m_Path.Bodies.Count - 1].Position);
            if (distance > m_SnapLength)
            {
                Snap();
            }
        }

        /// <summary>
        /// With a spring, its rest length becomes the current anchor distance clamped between 2 and
        /// m_RestLength, so it pulls only when stretched beyond m_RestLength and pushes only below
        /// 2. Example with m_RestLength 6: distance 4 gives 4, distance 1 gives 2, and distance 9
        /// gives 6.
        /// </summary>
        public void Update(float DeltaTime)
        {
            if (m_Path.Springs.Count > 0)
            {
                foreach (LinearSpring spring in m_Path.Springs)
                {
                    Vector2 pos1 = spring.Body1.GetWorldPosition(spring.AttachPoint1);
                    Vector2 pos2 = spring.Body2.GetWorldPosition(spring.AttachPoint2);

                    float restLength = Math.Min(Math.Max(2f, Vector2.Distance(pos1, pos2)), m_RestLength);

                    spring.RestLength = restLength;
                }
            }
            else
            {
                // Without a spring, pin joints tagged 2 act like a rope: they are disabled while
                // their anchors are closer than m_RestLength and enabled once they reach it.
                foreach (PinJoint pinJoint in m_Path.Joints)
                {
                    if (pinJoint.Tag != null && (int)pinJoint.Tag == 2)
                    {
                        Vector2 pos1 = pinJoint.Body1.GetWorldPosition(pinJoint.Anchor1);
                        Vector2 pos2 = pinJoint.Body2.GetWorldPosition(pinJoint.Anchor2);

                        float length = Vector2.Distance(pos1, pos2);
                        if (length < m_RestLength)
                        {
                            pinJoint.Enabled = false;
                        }
                        else
                        {
                            pinJoint.Enabled = true;
                        }
                    }
                }
            }
        }
    }
}
