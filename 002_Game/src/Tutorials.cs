/*
 * Queues a level's pending tutorials in insertion order; each GetNextTutorialToShow call releases
 * at most one, the first whose IsReadyToShow passes, and Cleanup disposes the conditions of those
 * still queued.
 */
using System.Collections.Generic;

namespace Game
{
    // This class holds all the possible tutorials that can happen in this level
    class Tutorials
    {
        private List<Tutorial> m_Tutorials = new List<Tutorial>();

        public Tutorials()
        {
        }

        public void AddTutorial(Tutorial NewTutorial)
        {
            m_Tutorials.Add(NewTutorial);
        }

        public Tutorial GetNextTutorialToShow(float DeltaTime)
        {
            foreach(Tutorial Tut in m_Tutorials)
            {
                if (Tut.IsReadyToShow(DeltaTime))
                {
                    // Removing inside the foreach works only because the method returns right
                    // after, before the enumerator moves on; tutorials later in the list are not
                    // polled with this DeltaTime.
                    m_Tutorials.Remove(Tut);
                    Tut.DisposeConditions();
                    Tut.Shown = true;
                    return Tut;
                }
            }
            return null;
        }

        public void Cleanup()
        {
            foreach(Tutorial Tut in m_Tutorials)
            {
                Tut.DisposeConditions();
            }
            m_Tutorials.Clear();
        }

    }
}
