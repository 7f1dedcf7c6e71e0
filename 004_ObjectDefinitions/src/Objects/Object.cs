/*
 * Defines the shared behaviour of placeable physics objects and a registry of object kinds keyed
 * by name-hash ID. Each kind first builds template collision geoms through SetupGeomTemplates,
 * either in a subclass or from a content asset. Instantiate then makes a body sized from kXSize
 * and kYSize, copies those templates onto it and keeps the copies in the body's Tag. Subclass
 * constructors set sizes, shape and flags, and each subclass supplies a location, render name, hit
 * test and impact sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using Object_Definitions.Objects;

namespace Object_Definitions.Objects
{
    public abstract class Object : ObjectDefinition
    {
        /// <summary>
        /// Collision asset coordinates are divided by this to get physics units, so 64 becomes 10.
        /// </summary>
        protected const float kUnitSize = 6.4f;
        private const float kFrictionCoefficient = 0.1f;

        // Random number generator.
        protected static Random Rand = new Random();

        /// <summary>
        /// Marked as flags so one value can combine locations; All sets the four location bits,
        /// value 15.
        /// </summary>
        [Flags]
        public enum Location
        {
            None = 0,
            Matterhorn = 1 << 0,
            Denali = 1 << 1,
            Fiji = 1 << 2,
            Cyprus = 1 << 3,
            All = Matterhorn | Denali | Fiji | Cyprus,
        }

        public enum SuspendZoneType
        {
            None,
            Spring,
            Bomb,
        }

        public enum DestroyedType
        {
            Normal,
            Spring,
            Bomb,
        }

        /// <summary>
        /// Chooses the body Instantiate builds; Square is the zero value, so kinds that never set
        /// m_BodyShape get a rectangle body.
        /// </summary>
        protected enum BodyShape
        {
            Square,
            Circle,
            Elipse,
        }

        protected float kMassMultiplier = 6.0f;
        /// <summary>
        /// Lower bound on each scaled dimension in the mass formula, so a 1.5625-wide stick counts
        /// as 0.5 rather than 0.15625.
        /// </summary>
        protected float kMinSizeForMass = 0.5f;

        /// <summary>
        /// Full width and height in physics units, set by subclass constructors after the base
        /// constructor has already hashed the name.
        /// </summary>
        protected float kXSize = 1.0f;
        protected float kYSize = 1.0f;

        /// <summary>
        /// The zero values Normal and None apply to kinds whose constructors never set these
        /// fields.
        /// </summary>
        protected DestroyedType m_DestroyedType;
        protected SuspendZoneType m_SuspendZone;

        // Collision geoms.
        protected BodyShape m_BodyShape;
        /// <summary>
        /// Null until SetupGeomTemplates runs; Instantiate reads its Count, so calling Instantiate
        /// first throws NullReferenceException.
        /// </summary>
        protected List<Geom> m_TemplateGeoms;

        public Object(string Name)
            : base(Name)
        {
        }

        // Gets all of the object types.
        public static Dictionary<int, Object> GetObjectTypes()
        {
            Dictionary<int, Object> Objects = new Dictionary<int, Object>();

            RegisterObject(Objects, new Object_Bomb());
            RegisterObject(Objects, new Object_Spring());

            RegisterObject(Objects, new Blade_Shell1());
            RegisterObject(Objects, new Blade_Sword1());
            RegisterObject(Objects, new Blade_Sword2());
            RegisterObject(Objects, new Blade_Sword3());

            RegisterObject(Objects, new Block_Bear());
            RegisterObject(Objects, new Block_Boat1());
            RegisterObject(Objects, new Block_Bones1());
            RegisterObject(Objects, new Block_Boulder1());
            RegisterObject(Objects, new Block_Brick1());
            RegisterObject(Objects, new Block_Brick2());
            RegisterObject(Objects, new Block_Chest1());
            RegisterObject(Objects, new Block_Coconut1());
            RegisterObject(Objects, new Block_Coconut2());
            RegisterObject(Objects, new Block_Crab1());
            RegisterObject(Objects, new Block_Figi1());
            RegisterObject(Objects, new Block_Fish1());
            RegisterObject(Objects, new Block_Fishbox1());
            RegisterObject(Objects, new Block_Head1());
            RegisterObject(Objects, new Block_Ice1());
            RegisterObject(Objects, new Block_Ice2());
            RegisterObject(Objects, new Block_Ice3());
            RegisterObject(Objects, new Block_Lime1());
            RegisterObject(Objects, new Block_Octofroze1());
            RegisterObject(Objects, new Block_Pillar1());
            RegisterObject(Objects, new Block_Pillar2());
            RegisterObject(Objects, new Block_Pillar3());
            RegisterObject(Objects, new Block_Sculp1());
            RegisterObject(Objects, new Block_Sculp2());
            RegisterObject(Objects, new Block_Sculp3());
            RegisterObject(Objects, new Block_Shield1());
            RegisterObject(Objects, new Block_Skull1());
            RegisterObject(Objects, new Block_Snowball1());
            RegisterObject(Objects, new Block_Snowball2());
            RegisterObject(Objects, new Block_Starfish1());
            RegisterObject(Objects, new Block_Treecross1());
            RegisterObject(Objects, new Block_Treetrunk1());
            RegisterObject(Objects, new Block_Treetrunk2());
            RegisterObject(Objects, new Block_Treetrunk3());

            RegisterObject(Objects, new Spear_Fishrod1());
            RegisterObject(Objects, new Spear_Ski1());
            RegisterObject(Objects, new Spear_Ski2());
            RegisterObject(Objects, new Spear_Spear1());
            RegisterObject(Objects, new Spear_Spear2());
            RegisterObject(Objects, new Spear_Spear3());
            RegisterObject(Objects, new Spear_Stick1());

            RegisterObject(Objects, new Block_Dr_01());
            RegisterObject(Objects, new Block_Dr_02());

            return Objects;
        }

        // Registers an object.
        private static void RegisterObject(Dictionary<int, Object> Objects, Object NewObject)
        {
            // The indexer replaces an existing entry instead of throwing, so of two kinds whose
            // names hash to the same ID, only the later one stays.
            Objects[NewObject.ID] = NewObject;
        }

        /// <summary>
        /// Objects wider or taller than 2 units get 5.0 and others get 1.0, so the 1 by 1 cube gets
        /// 1.0.
        /// </summary>
        public float MaxIdleTime { get { if ((kXSize > 2.0f) || (kYSize > 2.0f)) return 5.0f; else return 1.0f; } }
        
        public DestroyedType DestroyObject { get { return m_DestroyedType; } }

        public SuspendZoneType SuspendZone { get { return m_SuspendZone; } }

        public abstract Location AvailableLocation();
        public abstract string GetRenderName();

        public List<Geom> TemplateGeometries { get { return m_TemplateGeoms; } }

        public abstract bool HitTest(Vector2 ObjectSpacePos);

        // Sets up the template geometry.
        public virtual void SetupGeomTemplates(ContentManager Content)
        {
            Body TempBody = new Body();
            // The asset is looked up under Collision Objects by render name, which need not equal
            // Name.
            ObjectGeomSetup ObjInfo = Content.Load<ObjectGeomSetup>(String.Format("Collision Objects\\{0}", GetRenderName()));

            m_TemplateGeoms = new List<Geom>();

            foreach (ObjectGeomSetup.GeomInfo Info in ObjInfo.GeomList)
            {
                Vertices NewVerts = new Vertices(Info.Vertices);

                for (int i = 0; i < NewVerts.Count; i++)
                {
                    // Divides by kUnitSize and flips Y, so asset point (64, 32) becomes (10, -5).
                    NewVerts[i] = new Vector2(NewVerts[i].X / kUnitSize, NewVerts[i].Y / -kUnitSize);
                }

                // Generate the geometry.
                int MaxPolyVertices = Int32.MaxValue;
                // One outline can yield several geoms, and Int32.MaxValue puts no cap on vertices
                // per geom.
                List<Geom> TempGeom = GeomFactory.Instance.CreateSATPolygonGeomNoCentroid(TempBody, NewVerts, MaxPolyVertices);
                foreach (Geom TheGeom in TempGeom)
                {
                    // Instantiate copies this tag onto each body geom, so each live geom still
                    // points at its asset entry.
                    TheGeom.Tag = Info;
                }

                m_TemplateGeoms.AddRange(TempGeom);
            }
        }

        // Instantiates an object of this type.
        public virtual Body Instantiate(PhysicsSimulator Simulator)
        {
            Body NewBody;

            float Mass;
            // Sizes are scaled down by ten and clamped at 0.5 for the mass only, while body and
            // geoms use the unscaled sizes; 9.375 by 23.4375 gives 6 * 0.9375 * 2.34375 * 10 =
            // 131.8359375.
            float XSize = kXSize / 10.0f;
            XSize = Math.Max(XSize, kMinSizeForMass);

            float YSize = kYSize / 10.0f;
            YSize = Math.Max(YSize, kMinSizeForMass);

            Mass = kMassMultiplier * (XSize * YSize) * 10.0f;

            // Circle uses only kXSize as its diameter, while Ellipse halves both sizes into radii.
            switch (m_BodyShape)
            {
                case BodyShape.Square:
                    NewBody = BodyFactory.Instance.CreateRectangleBody(Simulator, kXSize, kYSize, Mass);
                    break;

                case BodyShape.Circle:
                    NewBody = BodyFactory.Instance.CreateCircleBody(Simulator, 0.5f * kXSize, Mass);
                    break;

                case BodyShape.Elipse:
                    NewBody = BodyFactory.Instance.CreateEllipseBody(Simulator, 0.5f * kXSize, 0.5f * kYSize, Mass);
                    break;

                default:
                    // Reached only for a BodyShape value outside the three named ones; the mass is
                    // then 1 instead of the computed value.
                    NewBody = BodyFactory.Instance.CreateRectangleBody(Simulator, kXSize, kYSize, 1.0f);
                    break;
            }

            // Generate the geometry.
            List<Geom> NewGeoms = new List<Geom>(m_TemplateGeoms.Count);
            foreach (Geom TemplateGeom in m_TemplateGeoms)
            {
                // Each template is copied onto the new body at zero offset and rotation, so
                // template coordinates must already be body-relative.
                Geom NewGeom = GeomFactory.Instance.CreateGeom(Simulator, NewBody, TemplateGeom, new Vector2(0.0f, 0.0f), 0.0f);
                NewGeom.Tag = TemplateGeom.Tag;
                NewGeom.FrictionCoefficient = kFrictionCoefficient;
                NewGeoms.Add(NewGeom);
            }

            // Tag holds the created geoms, one per template, in template order.
            NewBody.Tag = NewGeoms;

            return NewBody;
        }

        public virtual string GetInHandRenderName()
        {
            return GetRenderName();
        }

        public virtual string GetPushCursorName()
        {
            return "Cursor_Push";
        }
        public virtual string GetPushCursorNameLeft()
        {
            return "Cursor_PushL";
        }

        /// <summary>
        /// With a single entry, Rand.Next(1) is always 0, so the default always returns Impact_13;
        /// subclasses use the same pattern with longer lists.
        /// </summary>
        public virtual Sounds.SoundType GetImpactSound()
        {
            Sounds.SoundType[] SoundList = new Sounds.SoundType[] { Sounds.SoundType.Impact_13 };
            return SoundList[Rand.Next(SoundList.Count())];
        }

        public virtual Sounds.SoundType GetImpactBlockSound()
        {
            return GetImpactSound();
        }

        public bool IsExplosive { get { return m_IsExplosive; } }
        /// <summary>
        /// False unless a subclass constructor sets it, as the bomb does.
        /// </summary>
        protected bool m_IsExplosive;
    }
}
