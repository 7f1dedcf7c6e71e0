/*
 * Loads the built content through a fresh ContentManager inside GraphicsThread.Run and checks that
 * it behaves as the game needs. Every .xnb loads and all six asset kinds appear. The post-process
 * and distortion effects pass a sprite's colour through, and the skinned-model effect shades a
 * triangle grey plus glow. Model clips fire registered events at the expected frames, and sprite
 * sheets keep numbered frame runs at consecutive indices. The drawing checks read colours back
 * from a small render target.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The built placeholder content, loaded and used the way the game's screens do.
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public void EveryBuiltAssetLoadsAndTheEffectsDraw()
        {
            GraphicsThread.Run(Game =>
            {
                // Asset names use backslashes under .\\Content\\, the same form as names such as
                // Sprites\\WhiteSquare below.
                ContentManager content = new ContentManager(Game.Services, ".\\Content\\");
                string root = Path.Combine(AppContext.BaseDirectory, "Content");
                // Every .xnb under the output Content folder becomes an asset name: its relative
                // path, minus the four characters of .xnb, with slashes turned to backslashes, so
                // Sprites/WhiteSquare.xnb loads as Sprites\\WhiteSquare. Loading as object lets
                // each file's own reader pick the type, and any file that fails to load fails the
                // test.
                var loaded = Directory.GetFiles(root, "*.xnb", SearchOption.AllDirectories)
                    .Select(File => Path.GetRelativePath(root, File)[..^4].Replace('/', '\\'))
                    .Select(Name => content.Load<object>(Name)).ToList();
                // At least one loaded asset must be of each of these six kinds.
                foreach (Type type in new[] { typeof(Texture2D), typeof(SpriteSheet), typeof(SpriteFont), typeof(Effect), typeof(Model), typeof(SoundEffect) })
                {
                    Assert.Contains(loaded, Asset => type.IsInstanceOfType(Asset));
                }

                GraphicsDevice device = Game.GraphicsDevice;
                // A 4 by 4 target, drawn over whole each time, so the single pixel Pixel reads
                // stands for all of it.
                RenderTarget2D target = new RenderTarget2D(device, 4, 4);
                device.SetRenderTarget(target);
                Texture2D white = content.Load<Texture2D>("Sprites\\WhiteSquare");
                foreach (string name in new[] { "Shaders\\PostProcess", "Shaders\\DistortionSpriteBatch" })
                {
                    SpriteBatch batch = new SpriteBatch(device);
                    // Opaque blending with each effect in turn: a white square tinted red over the
                    // whole target must come out exactly red, so neither effect may change a plain
                    // sprite's colour.
                    batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, content.Load<Effect>(name));
                    batch.Draw(white, new Rectangle(0, 0, 4, 4), Color.Red);
                    batch.End();
                    Assert.Equal(Color.Red, Pixel(target));
                }

                // The model effect as GameplayScreen sets it up, with the bones of a meshless model
                // in its bind pose (identity skinning) from its Draw, then a triangle over the target.
                Effect model = content.Load<Effect>("Shaders\\SkinnedModel");
                // Identity View and Projection leave the triangle's positions in clip space
                // exactly as given.
                model.Parameters["View"].SetValue(Matrix.Identity);
                model.Parameters["Projection"].SetValue(Matrix.Identity);
                SkinnedModel.SkinnedModel zombie = new SkinnedModel.SkinnedModel(content.Load<Model>("Models\\Zombie"));
                // A red glow of 0.2 added to the model effect's flat 0.6 grey.
                zombie.Glow = new Vector4(0.2f, 0f, 0f, 0f);
                SkinnedModel.SkinnedModel.CurrentRenderState state = new SkinnedModel.SkinnedModel.CurrentRenderState();
                // Draw fills Bones and GlowColour. The triangle below applies no effect of its
                // own, so it is drawn with what this call left in place.
                zombie.Draw(model, model.Parameters["Bones"], model.Parameters["GlowColour"], device, ref state);
                Vector4 weight = new Vector4(1f, 0f, 0f, 0f);
                // The clip-space corners (-1, -1), (3, -1) and (-1, 3) make one triangle that
                // covers the whole square from -1 to 1, so every target pixel is drawn. Each
                // vertex is weighted fully to bone 0.
                Vector4[] triangle = { new Vector4(-1, -1, 0, 1), weight, new Vector4(3, -1, 0, 1), weight, new Vector4(-1, 3, 0, 1), weight };
                // No culling, so the triangle's winding does not matter.
                device.RasterizerState = RasterizerState.CullNone;
                device.DrawUserPrimitives(PrimitiveType.TriangleList, triangle, 0, 1, new VertexDeclaration(
                    new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),
                    new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0)));
                // Green and blue are 0.6 × 255 = 153. Red adds the 0.2 glow: 0.8 × 255 = 204.
                Assert.Equal(new Color(204, 153, 153), Pixel(target));
                device.SetRenderTarget(null);
            });
        }

        static Color Pixel(RenderTarget2D Target)
        {
            Color[] pixels = new Color[Target.Width * Target.Height];
            Target.GetData(pixels);
            // Index 5 of a 4-wide target is x = 1, y = 1, a pixel away from every edge.
            return pixels[5];
        }

        [Fact]
        public void ModelClipsFireTheEventsTheGameRegisters()
        {
            GraphicsThread.Run(Game =>
            {
                ContentManager content = new ContentManager(Game.Services, ".\\Content\\");

                // A hopper moves only when its Default loop fires Jump (GameLevelEnemy.OnJump).
                SkinnedModel.SkinnedModel hopper = new SkinnedModel.SkinnedModel(content.Load<Model>("Models\\Hopper"));
                hopper.PlayAnim("Default");
                int jumps = 0;
                hopper.AnimPlayer.RegisteredEvents["Jump"] = Name => jumps++;
                // 120 frames of 1/60 s make two seconds of the looping Default clip, which must
                // fire Jump exactly twice.
                Play(hopper, 120);
                Assert.Equal(2, jumps);

                // The scientist pushes the button, and its end event returns him to Idle
                // (GameplayScreen.ScientistPushButtonAnimDone).
                SkinnedModel.SkinnedModel scientist = new SkinnedModel.SkinnedModel(content.Load<Model>("Models\\Dr_Scientist"));
                var clips = scientist.AnimPlayer.SkinningData.AnimationClips;
                scientist.PlayAnim("Idle");
                // Placed at (27.5, 10, 0); the hand's world position checked below includes this
                // placement.
                scientist.WorldPosition = Matrix.CreateTranslation(27.5f, 10f, 0f);
                scientist.AnimPlayer.RegisteredEvents["ButtonPushFinished"] = Name => scientist.AnimPlayer.StartClip(clips["Idle"]);
                scientist.AnimPlayer.StartClip(clips["PushButton"]);
                // After 30 frames (0.5 s) the push clip is still playing. By frame 61 its
                // ButtonPushFinished event has fired, and the handler has restarted Idle.
                Play(scientist, 30);
                Assert.Same(clips["PushButton"], scientist.AnimPlayer.CurrentClip);
                Play(scientist, 31);
                Assert.Same(clips["Idle"], scientist.AnimPlayer.CurrentClip);

                // Bone 17 is the hand the charge sprite is drawn at, in world space.
                Assert.Equal("Hand_R", scientist.AnimPlayer.SkinningData.BoneNames[17]);
                // The hand ends at (30, 8, 0), 2.5 to the right of and 2 below the model's
                // placement.
                Assert.Equal(new Vector3(30f, 8f, 0f), scientist.AnimPlayer.GetWorldTransforms()[17].Translation);
            });
        }

        static void Play(SkinnedModel.SkinnedModel Model, int Frames)
        {
            for (int i = 0; i < Frames; ++i)
            {
                // A fixed step of 1/60 s, matching the level tests' frames.
                Model.Update(TimeSpan.FromSeconds(1.0 / 60.0));
            }
        }

        [Fact]
        public void SpriteSheetsKeepTheNumberedRunsTheGameWalksByIndex()
        {
            GraphicsThread.Run(Game =>
            {
                ContentManager content = new ContentManager(Game.Services, ".\\Content\\");
                SpriteSheet objects = content.Load<SpriteSheet>("Sprites\\ObjectSprites");
                SpriteSheet splash = content.Load<SpriteSheet>("Sprites\\SplashSprites");
                var runs = new[] { (objects, "lanvavik_machine", 30), (objects, "portal_die", 34), (objects, "boom", 30),
                    (objects, "spring_sprung", 30), (objects, "connect", 16), (splash, "FE_monster_dance", 20), (splash, "FE_monster_Squash", 5) };
                foreach ((SpriteSheet sheet, string run, int count) in runs)
                {
                    // Each run is named from _0001 upward with four digits. The frame found by
                    // name for i + 1 must have the same rectangle as index first + i; for example,
                    // boom_0030 is first + 29. Every frame must also fit inside the sheet's
                    // texture.
                    int first = sheet.GetIndex(run + "_0001");
                    for (int i = 0; i < count; ++i)
                    {
                        Assert.Equal(sheet.SourceRectangle(string.Format("{0}_{1:D4}", run, i + 1)), sheet.SourceRectangle(first + i));
                        Assert.True(sheet.Texture.Bounds.Contains(sheet.SourceRectangle(first + i)));
                    }
                }

                SpriteSheet piano = content.Load<SpriteSheet>("Sprites\\PianoSprites");
                // Frame 0 of the piano sheet is 448 by 256 at the texture's corner, and index 19
                // must lie inside the texture.
                Assert.Equal(new Rectangle(0, 0, 448, 256), piano.SourceRectangle(0));
                Assert.True(piano.Texture.Bounds.Contains(piano.SourceRectangle(19)));
            });
        }
    }
}
