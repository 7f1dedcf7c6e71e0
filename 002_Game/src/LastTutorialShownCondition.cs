using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    /// <summary>
    /// Satisfied once the given tutorial has been shown. The tutorial passed in must not be null,
    /// because IsSatisfied reads it on every check.
    /// </summary>
    class LastTutorialShownCondition : TutorialCondition
    {
        private Tutorial m_LastTutorial;

        /// <summary>
        /// Basic constructor
        /// </summary>
        public LastTutorialShownCondition(Tutorial LastTutorial)
        {
            m_LastTutorial = LastTutorial;
        }

        /// <summary>
        /// Function to determine if the condition has been satisified
        /// </summary>
        public override bool IsSatisfied()
        {
            return m_LastTutorial.Shown;
        }
    }
}
