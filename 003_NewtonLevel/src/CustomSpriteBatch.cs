using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
	/// <summary>
	/// A sprite batch that draws every sprite from one texture through the given effect. The level
	/// draws its distortion sprites with it.
	/// </summary>
	public class CustomSpriteBatch
	{
		private SpriteBatch m_SpriteBatch;
		private Effect m_Effect;
		private Texture2D m_Texture;

		public CustomSpriteBatch( GraphicsDevice Device, Effect Effect )
		{
			m_SpriteBatch = new SpriteBatch( Device );
			m_Effect = Effect;
		}

		/// <summary>
		/// Slot 0 is the texture the sprites are drawn from; other slots are bound on the device
		/// for the effect to sample.
		/// </summary>
		public void SetTexture( Texture2D Texture, int Slot )
		{
			if (Slot == 0)
			{
				m_Texture = Texture;
			}
			else
			{
				m_SpriteBatch.GraphicsDevice.Textures[Slot] = Texture;
			}
		}

		public void Begin()
		{
			m_SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, m_Effect );
		}

		/// <summary>
		/// Position is in screen pixels.
		/// </summary>
		public void Draw( Vector2 Position, Rectangle Source, Color Colour, float Rotation, Vector2 Origin, Vector2 Scale )
		{
			m_SpriteBatch.Draw( m_Texture, Position, Source, Colour, Rotation, Origin, Scale, SpriteEffects.None, 0 );
		}

		public void End()
		{
			m_SpriteBatch.End();
		}

		public void Dispose()
		{
			m_SpriteBatch.Dispose();
		}
	}
}
