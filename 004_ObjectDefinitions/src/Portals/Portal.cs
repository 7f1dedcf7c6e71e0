/*
 * Base for portal kinds: each supplies a render name and a hit test, reports whether it is grey,
 * and is listed in a registry keyed by its name hash.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Object_Definitions.Portals
{
    public abstract class Portal : ObjectDefinition
    {
        public abstract string GetRenderName();
        public abstract bool HitTest(Vector2 ObjectSpacePos);

        public Portal(string Name) : base(Name) { }

        public virtual bool IsGrey { get { return false; } }

        public static Dictionary<int, Portal> GetPortalTypes()
        {
            Dictionary<int, Portal> PortalTypes = new Dictionary<int, Portal>();

            BlackPortal blackPortal = new BlackPortal();
            // The indexer replaces any entry with the same ID rather than throwing.
            PortalTypes[blackPortal.ID] = blackPortal;

            GreyPortal greyPortal = new GreyPortal();
            PortalTypes[greyPortal.ID] = greyPortal;

            return PortalTypes;
        }
    }
}
