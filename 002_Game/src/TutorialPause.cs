using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// This class is used to notify a tutorial when to pause itself
    /// and how to resume itself.
    /// </summary>
    class TutorialPause
    {
        /// <summary>
        /// This is the item the tutorial is pausing waiting for
        /// </summary>
        public PauseWait WaitCondition { get; set; }

        /// <summary>
        /// Indicates whether the input state should be reset
        /// when this pause finishes
        /// </summary>
        public bool ResetMode { get; set; }

        /// <summary>
        /// Indicates whether the game's simulation should be updated
        /// during this pause (before it finishes).
        /// </summary>
        public bool PauseLevelUpdate { get; private set; }

        /// <summary>
        /// This is the tutorial the pause is associated with;
        /// </summary>
        public Tutorial Tutorial { get; set; }

        /// <summary>
        /// Links the wait back to this pause, so Wait must not be null; Tutorial is not set here.
        /// </summary>
        public TutorialPause(PauseWait Wait, bool ResetInputMode, bool PauseLevelUpdate)
        {
            Wait.TutorialPause = this;
            WaitCondition = Wait;
            ResetMode = ResetInputMode;
            // this. is needed because the parameter has the same name as the property.
            this.PauseLevelUpdate = PauseLevelUpdate;
        }

        #region WaitCondition Helper Methods

        /// <summary>
        /// Each helper asks WaitCondition whether a player action is allowed while the tutorial is
        /// paused.
        /// </summary>
        internal bool CanActivateConnector(NewtonLevel.GameLevelConnector Connector)
        {
            return WaitCondition.CanActivateConnector(Connector);
        }

        internal bool CanActivateObject(NewtonLevel.GameLevelObject Object)
        {
            return WaitCondition.CanActivateObject(Object);
        }

        internal bool CanPlaceConnector(Vector2 Position)
        {
            return WaitCondition.CanPlaceConnector(Position);
        }

        internal bool CanThrowLanvaVik(Vector2 Position)
        {
            return WaitCondition.CanThrowLanvaVik(Position);
        }

        internal bool CanPlaceObject(NewtonLevel.GameLevelConnector ConnectorToAttachTo)
        {
            return WaitCondition.CanPlaceObject(ConnectorToAttachTo);
        }
        #endregion

    }
}
