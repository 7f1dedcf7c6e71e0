using System;
using Microsoft.Xna.Framework;

namespace Game
{
    // This class is an abstract class representing conditions that have to be met before a tutorial box appears
    abstract class TutorialCondition : IDisposable
    {
        protected Tutorial m_Tutorial;

        /// <summary>
        /// The result IsSatisfied must give for the condition to count; defaults to true. False
        /// makes the tutorial wait until the condition stops holding.
        /// </summary>
        private bool m_TrueValue = true;

        /// <summary>
        /// Write-only so a condition can report back to the tutorial it gates.
        /// </summary>
        public Tutorial Tutorial 
        { 
            set 
            { 
                m_Tutorial = value;
            } 
        }

        public bool TrueValue
        {
            get
            {
                return m_TrueValue;
            }
            set
            {
                m_TrueValue = value;
            }
        }

        public abstract bool IsSatisfied();

        public virtual void Update(float DeltaTime)
        {

        }

        /// <summary>
        /// Does nothing by default; subclasses override it to release what they hold, and Tutorials
        /// calls it once a condition is no longer needed.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
