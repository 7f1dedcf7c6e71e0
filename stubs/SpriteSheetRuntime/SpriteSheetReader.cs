// Stand-in for the XNA "Sprite Sheet" sample's content reader: reads what stubs/Pipeline's
// SpriteSheetWriter wrote (the texture, each frame's rectangle, then the name of each frame).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader Input, SpriteSheet ExistingInstance)
        {
            Texture2D texture = Input.ReadObject<Texture2D>();

            List<Rectangle> rectangles = new List<Rectangle>();
            int count = Input.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                rectangles.Add(new Rectangle(Input.ReadInt32(), Input.ReadInt32(), Input.ReadInt32(), Input.ReadInt32()));
            }

            Dictionary<string, int> names = new Dictionary<string, int>();
            count = Input.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                names.Add(Input.ReadString(), Input.ReadInt32());
            }

            return new SpriteSheet(texture, rectangles, names);
        }
    }
}
