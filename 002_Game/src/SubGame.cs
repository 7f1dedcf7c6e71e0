namespace Game
{
    /// <summary>
    /// The parts of the game the level select steps through.
    /// </summary>
    static class SubGame
    {
        /// <summary>
        /// The four locations in play order. Max counts them; Last is the outro slot that follows
        /// them on the level select, at the same offset.
        /// </summary>
        public enum eSubGame
        {
            Denali,
            Matterhorn,
            Fiji,
            Cyprus,
            Max,
            Last = Max
        }

        /// <summary>
        /// The five stages of each location.
        /// </summary>
        public enum eLevel
        {
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
            Max
        }
    }
}
