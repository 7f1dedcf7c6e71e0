using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SafeArea
{
    /// <summary>
    /// Shades the parts of the viewport outside TitleSafeArea with semitransparent red.
    /// </summary>
    public class SafeAreaOverlay : Microsoft.Xna.Framework.DrawableGameComponent
    {

        private SpriteBatch spriteBatch;
        private Texture2D dummyTexture;


        public SafeAreaOverlay(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            // Ensure that the safe area overlay gets drawn last.
            this.DrawOrder = 1000;
        }


        protected override void LoadContent()
        {
            // Create a SpriteBatch for use by this component.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // To draw the safe area, we use Texture2D.SetData to 
            // turn a 1x1 solid color texture into whatever color we like.
            dummyTexture = new Texture2D(GraphicsDevice, 1, 1);

            // A white texel lets the colour passed to Draw become the final colour.
            dummyTexture.SetData(new Color[] { Color.White });
        }


        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;

            // Right and bottom edges are in screen coordinates, since the viewport can be offset.
            int viewportRight = viewport.X + viewport.Width;
            int viewportBottom = viewport.Y + viewport.Height;

            // Calculate the four border rectangles that lie outside the title safe area.
            Rectangle leftBorder = new Rectangle(viewport.X, viewport.Y, titleSafeArea.X - viewport.X, viewport.Height);
            // Left and right strips span the full height; top and bottom span only the safe width,
            // so the corners are shaded once, not twice.
            Rectangle rightBorder = new Rectangle(titleSafeArea.Right, viewport.Y, viewportRight - titleSafeArea.Right, viewport.Height);
            Rectangle topBorder = new Rectangle(titleSafeArea.Left, viewport.Y, titleSafeArea.Width, titleSafeArea.Top - viewport.Y);
            Rectangle bottomBorder = new Rectangle(titleSafeArea.Left, titleSafeArea.Bottom, titleSafeArea.Width, viewportBottom - titleSafeArea.Bottom);

            // Draw the borders as semitransparent red rectangles.
            Color color = new Color(Color.Red, 0.5f);

            // The default Begin alpha-blends, so the game shows through at half strength.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            spriteBatch.Draw(dummyTexture, leftBorder, color);
            spriteBatch.Draw(dummyTexture, rightBorder, color);
            spriteBatch.Draw(dummyTexture, topBorder, color);
            spriteBatch.Draw(dummyTexture, bottomBorder, color);

            spriteBatch.End();
        }
    }
}
