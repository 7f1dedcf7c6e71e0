/*
 * Holds one tutorial prompt: the speech lines it shows, an optional camera target and highlight
 * rectangle, pause flags, and a list of conditions that decide when it appears. Each added
 * condition and the assigned pause get a back-reference to this tutorial. IsReadyToShow steps the
 * conditions by the frame time and passes only when every condition's IsSatisfied result equals
 * its TrueValue.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NewtonLevelData;
using NewtonLevel;
using SpriteSheetRuntime;
using SkinnedModel;

namespace Game
{
    class Tutorial
    {
        private List<LevelData.SpeechLine> m_SpeechLines = new List<LevelData.SpeechLine>();
        private TutorialPause m_TutorialPause;

        public List<LevelData.SpeechLine> SpeechLines
        {
            get { return m_SpeechLines; }
        }

        public Vector2? CameraDestination { get; set; }
        public TutorialPause TutorialPause
        {
            get { return m_TutorialPause; }
            set
            {
                m_TutorialPause = value;
                m_TutorialPause.Tutorial = this;
            }
        }

        public bool PauseLevel { get; set; }
        public bool Shown { get; set; }

        public Rectangle? HighlightArea { get; set; }

        private List<TutorialCondition> m_Conditions = new List<TutorialCondition>();

        public Tutorial() { }

        public void AddSpeechLine(LevelData.SpeechLine Line)
        {
            m_SpeechLines.Add(Line);
        }

        public void AddCondition(TutorialCondition Condition)
        {
            Condition.Tutorial = this;
            m_Conditions.Add(Condition);
        }

        public bool IsReadyToShow(float DeltaTime)
        {
            foreach (TutorialCondition cond in m_Conditions)
            {
                cond.Update(DeltaTime);
                // The first mismatch returns at once, so the conditions after it get no Update
                // that frame. With no conditions the tutorial is ready immediately.
                if (cond.IsSatisfied() != cond.TrueValue) { return false; }
            }
            return true;
        }

        internal void DisposeConditions()
        {
            foreach (TutorialCondition cond in m_Conditions)
            {
                cond.Dispose();
            }
        }
    }
}
