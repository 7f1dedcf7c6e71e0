/*
 * Defines the black portal kind, registered under the hash of its name, with a fixed 2 by 2 hit
 * box.
 */
using Microsoft.Xna.Framework;

namespace Object_Definitions.Portals
{
    public class BlackPortal : Portal
    {
        private const float kWidth = 2.0f;
        private const float kHeight = 2.0f;

        public BlackPortal()
            : base("Black Portal")
        {
          
        }

        public override string GetRenderName()
        {
            return "BlackPortal";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Fixed ±1 bounds that are not read from kWidth or kHeight, though both span 2 units.
            if (ObjectSpacePos.X < -1.0f) return false;
            if (ObjectSpacePos.X > 1.0f) return false;
            if (ObjectSpacePos.Y < -1.0f) return false;
            if (ObjectSpacePos.Y > 1.0f) return false;
            return true;
        }
    }
}
