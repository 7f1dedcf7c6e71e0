using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// One line of a MenuScreen. Select, right and left on the highlighted entry raise its
    /// Selected, Increased and Decreased events.
    /// </summary>
    class MenuEntry
    {
        #region Constants
        /// <summary>
        /// The highlight takes a quarter of a second to fade in or out.
        /// </summary>
        const float kSelectionFadeSpeed = 4f;
        const float kSelectedScale = 0.1f;
        const float kPulseSpeed = 6f;
        #endregion

        #region Fields
        string m_Text;

        /// <summary>
        /// 0 while not highlighted, rising to 1 while highlighted.
        /// </summary>
        float m_SelectionFade;
        #endregion

        #region Events
        public event EventHandler<PlayerIndexEventArgs> Selected;
        public event EventHandler<PlayerIndexEventArgs> Increased;
        public event EventHandler<PlayerIndexEventArgs> Decreased;
        #endregion

        #region Properties
        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
        #endregion

        #region Initialization
        public MenuEntry(string Text)
        {
            m_Text = Text;
        }
        #endregion

        #region Event Raisers
        protected internal virtual void OnSelectEntry(PlayerIndex PlayerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(PlayerIndex));
        }

        protected internal virtual void OnIncreaseEntry(PlayerIndex PlayerIndex)
        {
            if (Increased != null)
                Increased(this, new PlayerIndexEventArgs(PlayerIndex));
        }

        protected internal virtual void OnDecreaseEntry(PlayerIndex PlayerIndex)
        {
            if (Decreased != null)
                Decreased(this, new PlayerIndexEventArgs(PlayerIndex));
        }
        #endregion

        #region Update and Draw
        public virtual void Update(MenuScreen Screen, bool IsSelected, GameTime GameTime)
        {
            float FadeSpeed = (float)GameTime.ElapsedGameTime.TotalSeconds * kSelectionFadeSpeed;

            if (IsSelected)
                m_SelectionFade = Math.Min(m_SelectionFade + FadeSpeed, 1);
            else
                m_SelectionFade = Math.Max(m_SelectionFade - FadeSpeed, 0);
        }

        /// <summary>
        /// Draws inside the menu's begun sprite batch. The highlighted entry is white and pulses;
        /// the others are grey. All fade with the screen's transition.
        /// </summary>
        public virtual void Draw(MenuScreen Screen, Vector2 Position, bool IsSelected, GameTime GameTime)
        {
            SpriteBatch SpriteBatch = Screen.ScreenManager.SpriteBatch;
            SpriteFont Font = Screen.ScreenManager.Font;

            double Time = GameTime.TotalGameTime.TotalSeconds;
            float Pulse = (float)Math.Sin(Time * kPulseSpeed) + 1;
            float Scale = 1 + Pulse * 0.5f * kSelectedScale * m_SelectionFade;

            int Grey = 160 + (int)(95 * m_SelectionFade);
            Color Colour = new Color(Grey, Grey, Grey, (int)Screen.TransitionAlpha);
            Color Shadow = new Color(0, 0, 0, (int)Screen.TransitionAlpha);

            // Scaled about the left end of the line, so the text grows to the right.
            Vector2 Origin = new Vector2(0, Font.LineSpacing / 2);
            Position.Y += Font.LineSpacing / 2;

            SpriteBatch.DrawString(Font, m_Text, Position + new Vector2(1, 1), Shadow, 0, Origin, Scale, SpriteEffects.None, 0);
            SpriteBatch.DrawString(Font, m_Text, Position, Colour, 0, Origin, Scale, SpriteEffects.None, 0);
        }

        public virtual int GetHeight(MenuScreen Screen)
        {
            return Screen.ScreenManager.Font.LineSpacing;
        }
        #endregion
    }
}
