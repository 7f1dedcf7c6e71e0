// Stand-in for the XNA "Sprite Sheet" sample's runtime class (SpriteSheetRuntime.SpriteSheet):
// one texture holding many named frames. Built by stubs/Pipeline's SpriteSheetProcessor, which
// keeps the frames in the order listed, so numbered frame runs have consecutive indices.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        Texture2D m_Texture;
        List<Rectangle> m_SpriteRectangles;
        Dictionary<string, int> m_SpriteNames;

        internal SpriteSheet(Texture2D Texture, List<Rectangle> SpriteRectangles, Dictionary<string, int> SpriteNames)
        {
            m_Texture = Texture;
            m_SpriteRectangles = SpriteRectangles;
            m_SpriteNames = SpriteNames;
        }

        /// <summary>
        /// The texture every frame is drawn from.
        /// </summary>
        public Texture2D Texture
        {
            get { return m_Texture; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name the sheet lacks.
        /// </summary>
        public Rectangle SourceRectangle(string SpriteName)
        {
            return m_SpriteRectangles[GetIndex(SpriteName)];
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException past the last frame.
        /// </summary>
        public Rectangle SourceRectangle(int SpriteIndex)
        {
            return m_SpriteRectangles[SpriteIndex];
        }

        public int GetIndex(string SpriteName)
        {
            return m_SpriteNames[SpriteName];
        }
    }
}
