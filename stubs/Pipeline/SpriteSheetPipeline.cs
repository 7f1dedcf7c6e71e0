// Stand-in for the XNA "Sprite Sheet" sample's content pipeline: imports a plain list of named
// frames (blank placeholders of one colour each), packs them into one texture, indexed in the
// order listed, and writes the SpriteSheetRuntime.SpriteSheet that the game loads.
//
// A .sheet file has one frame per line, "width height name" (the name may hold spaces), where
// "name_{0001..0030}" stands for a numbered run of frames; "colour RRGGBBAA" sets the colour of
// the frames after it; "#" starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Pipeline
{
    /// <summary>
    /// One frame of a sheet description: its name, size and colour.
    /// </summary>
    public class SpriteFrameDescription
    {
        public string Name;
        public int Width;
        public int Height;
        public Color Colour;
    }

    [ContentImporter(".sheet", DisplayName = "Sprite Sheet Description", DefaultProcessor = "SpriteSheetProcessor")]
    public class SpriteSheetImporter : ContentImporter<List<SpriteFrameDescription>>
    {
        public override List<SpriteFrameDescription> Import(string Filename, ContentImporterContext Context)
        {
            List<SpriteFrameDescription> frames = new List<SpriteFrameDescription>();
            Color colour = Color.White;

            foreach (string rawLine in File.ReadAllLines(Filename))
            {
                string line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                string[] words = line.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "colour")
                {
                    colour = ParseColour(words[1]);
                    continue;
                }

                int width = int.Parse(words[0], CultureInfo.InvariantCulture);
                int height = int.Parse(words[1], CultureInfo.InvariantCulture);
                foreach (string name in ExpandRun(words[2]))
                {
                    frames.Add(new SpriteFrameDescription { Name = name, Width = width, Height = height, Colour = colour });
                }
            }

            return frames;
        }

        static Color ParseColour(string Hex)
        {
            uint rgba = uint.Parse(Hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        }

        /// <summary>
        /// "boom_{0001..0030}" gives boom_0001 to boom_0030, padded to the first number's digits.
        /// </summary>
        static IEnumerable<string> ExpandRun(string Name)
        {
            int open = Name.IndexOf('{');
            if (open < 0)
            {
                yield return Name;
                yield break;
            }

            int close = Name.IndexOf('}', open);
            string[] range = Name.Substring(open + 1, close - open - 1).Split("..");
            int first = int.Parse(range[0], CultureInfo.InvariantCulture);
            int last = int.Parse(range[1], CultureInfo.InvariantCulture);
            for (int i = first; i <= last; ++i)
            {
                yield return Name.Substring(0, open) + i.ToString("D" + range[0].Length, CultureInfo.InvariantCulture) + Name.Substring(close + 1);
            }
        }
    }

    /// <summary>
    /// The built sheet: one texture, a rectangle per frame in input order, and the frame names.
    /// </summary>
    public class SpriteSheetContent
    {
        public Texture2DContent Texture = new Texture2DContent();
        public List<Rectangle> SpriteRectangles = new List<Rectangle>();
        public Dictionary<string, int> SpriteNames = new Dictionary<string, int>();
    }

    [ContentProcessor(DisplayName = "Sprite Sheet")]
    public class SpriteSheetProcessor : ContentProcessor<List<SpriteFrameDescription>, SpriteSheetContent>
    {
        const int kMaxWidth = 2048;
        const int kPadding = 1;

        /// <summary>
        /// Gives each frame its index in input order, so numbered runs stay consecutive, and
        /// places the frames on shelves, tallest first.
        /// </summary>
        public override SpriteSheetContent Process(List<SpriteFrameDescription> Input, ContentProcessorContext Context)
        {
            SpriteSheetContent sheet = new SpriteSheetContent();
            int x = 0, y = 0, shelfHeight = 0, width = 0;

            foreach (SpriteFrameDescription frame in Input)
            {
                sheet.SpriteNames.Add(frame.Name, sheet.SpriteRectangles.Count);
                sheet.SpriteRectangles.Add(new Rectangle(0, 0, frame.Width, frame.Height));
            }

            foreach (int index in Enumerable.Range(0, Input.Count).OrderByDescending(I => Input[I].Height))
            {
                Rectangle rect = sheet.SpriteRectangles[index];
                if (x + rect.Width > kMaxWidth)
                {
                    x = 0;
                    y += shelfHeight + kPadding;
                    shelfHeight = 0;
                }

                sheet.SpriteRectangles[index] = new Rectangle(x, y, rect.Width, rect.Height);
                x += rect.Width + kPadding;
                width = Math.Max(width, x);
                shelfHeight = Math.Max(shelfHeight, rect.Height);
            }

            int height = y + shelfHeight;
            if (height > kMaxWidth)
            {
                throw new InvalidContentException("The frames need a sheet taller than " + kMaxWidth + " pixels.");
            }

            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < Input.Count; ++i)
            {
                Rectangle rect = sheet.SpriteRectangles[i];
                Color colour = Input[i].Colour;
                for (int row = rect.Top; row < rect.Bottom; ++row)
                {
                    for (int column = rect.Left; column < rect.Right; ++column)
                    {
                        int at = (row * width + column) * 4;
                        pixels[at] = colour.R;
                        pixels[at + 1] = colour.G;
                        pixels[at + 2] = colour.B;
                        pixels[at + 3] = colour.A;
                    }
                }
            }

            PixelBitmapContent<Color> bitmap = new PixelBitmapContent<Color>(width, height);
            bitmap.SetPixelData(pixels);
            sheet.Texture.Mipmaps.Add(bitmap);
            return sheet;
        }
    }

    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter Output, SpriteSheetContent Value)
        {
            Output.WriteObject(Value.Texture);
            Output.Write(Value.SpriteRectangles.Count);
            foreach (Rectangle rect in Value.SpriteRectangles)
            {
                Output.Write(rect.X);
                Output.Write(rect.Y);
                Output.Write(rect.Width);
                Output.Write(rect.Height);
            }

            Output.Write(Value.SpriteNames.Count);
            foreach (KeyValuePair<string, int> name in Value.SpriteNames)
            {
                Output.Write(name.Key);
                Output.Write(name.Value);
            }
        }

        public override string GetRuntimeType(TargetPlatform TargetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, Game";
        }

        public override string GetRuntimeReader(TargetPlatform TargetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, Game";
        }
    }
}
