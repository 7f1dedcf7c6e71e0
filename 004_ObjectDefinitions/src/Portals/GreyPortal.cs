/*
 * Defines the grey portal kind, which differs from the black one only by reporting IsGrey as true
 * and by its render name.
 */
using Microsoft.Xna.Framework;

namespace Object_Definitions.Portals
{
    public class GreyPortal : Portal
    {
        private const float kWidth = 2.0f;
        private const float kHeight = 2.0f;

        public GreyPortal()
            : base("Grey Portal")
        {
           
        }

        public override bool IsGrey { get { return true; } }
     
        public override string GetRenderName()
        {
            return "GreyPortal";
        }

        public override bool HitTest(Vector2 ObjectSpacePos)
        {
            // Inclusive 2 by 2 box at a fixed ±1, matching the kWidth and kHeight values without
            // reading them.
            if (ObjectSpacePos.X < -1.0f) return false;
            if (ObjectSpacePos.X > 1.0f) return false;
            if (ObjectSpacePos.Y < -1.0f) return false;
            if (ObjectSpacePos.Y > 1.0f) return false;
            return true;
        }
    }
}
