using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/*
    This file has classes that help determine what the player is allowed/expected to do during a tutorial
    popup. Some tutorials just expect the player to read it and press continue, others require the
    player to do something specific before they can finish the popup.
*/

namespace Game
{
    // This class is an abstract class, representing any other possible type of control they could be expected to exert
    abstract class PauseWait
    {
        /// <summary>
        /// Returns true once the player has done the required action, letting the paused tutorial
        /// finish.
        /// </summary>
        public abstract bool Update(float DeltaTime, InputState InputState);

        public TutorialPause TutorialPause { get; set; }

        /// <summary>
        /// By default nothing may be activated or connected during a pause, while placing, throwing
        /// and attaching are allowed; each subclass loosens or tightens just its own action.
        /// </summary>
        internal virtual bool CanActivateObject(NewtonLevel.GameLevelObject Object)
        {
            return false;
        }

        internal virtual bool CanActivateConnector(NewtonLevel.GameLevelConnector Connector)
        {
            return false;
        }

        internal virtual bool CanPlaceConnector(Vector2 Position)
        {
            return true;
        }

        internal virtual bool CanThrowLanvaVik(Vector2 Position)
        {
            return true;
        }

        internal virtual bool CanPlaceObject(NewtonLevel.GameLevelConnector ConnectorToAttachTo)
        {
            return true;
        }
    }

    // This class controls the popup that instructs the player to throw lanvavik
    class PauseWaitThrowLanvaVik : PauseWait
    {
        private GameplayScreen m_GameScreen;
        private NewtonLevel.Level m_Level;

        public PauseWaitThrowLanvaVik(NewtonLevel.Level Level, GameplayScreen GameScreen)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            Microsoft.Xna.Framework.PlayerIndex Player;
            // A press counts only for the controlling player and, when a highlight area is set,
            // only with the cursor inside it.
            if (InputState.IsNewButtonPress(Buttons.A, m_GameScreen.ControllingPlayer, out Player))
            {
                if (TutorialPause.Tutorial.HighlightArea != null)
                {
                    // Rectangle.Contains takes ints, so the world position is truncated before the
                    // test.
                    if (!TutorialPause.Tutorial.HighlightArea.Value.Contains((int)m_GameScreen.CursorPosInWorldSpace().X, (int)m_GameScreen.CursorPosInWorldSpace().Y))
                        return false;
                }
                // With no bottles left the press is ignored and the tutorial stays paused.
                if (m_Level.NumLanvaVikBottles > 0 && m_GameScreen.ForceThrowLanvaVik())
                    return true;
            }
            return false;
        }

        internal override bool CanThrowLanvaVik(Vector2 Position)
        {
            if (TutorialPause.Tutorial.HighlightArea != null)
            {
                if (!TutorialPause.Tutorial.HighlightArea.Value.Contains((int)Position.X, (int)Position.Y))
                    return false;
            }
            
            return true;
        }
    }

    // This class controls the popup that instructs the player to select an object for movement by the kinetic blaster
    class PauseWaitPushObject : PauseWait
    {
        private NewtonLevel.GameLevelObject m_ObjectToPush;
        private NewtonLevel.Level m_Level;
        private GameplayScreen m_GameScreen;

        public PauseWaitPushObject(NewtonLevel.Level Level, int ObjectIndex, GameplayScreen GameScreen)
        {
            m_Level = Level;
            // The object is fixed when this is built, so ObjectIndex must be valid in
            // Level.Objects at that moment.
            m_ObjectToPush = m_Level.Objects[ObjectIndex];
            m_GameScreen = GameScreen;
        }

        internal override bool CanActivateObject(NewtonLevel.GameLevelObject Object)
        {
            // Only the chosen object may be activated, compared by reference.
            return Object == m_ObjectToPush;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            if (InputState.KineticBlasterFired(m_GameScreen.ControllingPlayer))
            {
                Vector2 Target = m_GameScreen.CursorPosInWorldSpace();
                // The shot counts only inside the freshness zone and when FireKineticBlaster
                // reports success on the chosen object.
                if (m_Level.IsInFreshnessZone(Target) && 
                    m_Level.FireKineticBlaster(Target, m_ObjectToPush, null, true))
                {
                    m_GameScreen.PlayActivateAnim();
                    return true;
                }
            }
            return false;
        }
    }

    // This class controls th popup that instructs the player to attach an object via the attach beam
    class PauseWaitAttachObject : PauseWait
    {
        private GameplayScreen m_GameScreen;
        private NewtonLevel.Level m_Level;

        public PauseWaitAttachObject(GameplayScreen GameScreen, NewtonLevel.Level Level)
        {
            m_GameScreen = GameScreen;
            m_Level = Level;
        }

        public override bool Update(float DeltaTime, InputState InputState)
        {
            // Control rotation
            m_GameScreen.ObjectRotation += InputState.CurrentGamePadStates[(int)m_GameScreen.ControllingPlayer].Triggers.Right * DeltaTime * 1.5f;
            m_GameScreen.ObjectRotation -= InputState.CurrentGamePadStates[(int)m_GameScreen.ControllingPlayer].Triggers.Left * DeltaTime * 1.5f;

            Microsoft.Xna.Framework.PlayerIndex Player;
            if (InputState.IsNewButtonPress(Buttons.A, m_GameScreen.ControllingPlayer, out Player))
            {
                // The object must land under the last connector in the list, so that connector
                // must exist and be the one this tutorial aims at.
                if (m_Level.CanPlaceObject(m_GameScreen.CursorPosInWorldSpace()) &&
                    m_Level.ObjectWillBeUnderConnector(m_GameScreen.ObjectTypeToPlace.TypeID, m_GameScreen.CursorPosInWorldSpace(), m_GameScreen.ObjectRotation) == m_Level.Connectors[m_Level.Connectors.Count - 1])
                {
                    m_GameScreen.ForceCreateObject();
                    return true;
                }
            }
            return false;
        }

        internal override bool CanPlaceObject(NewtonLevel.GameLevelConnector ConnectorToAttachTo)
        {
            // Placement is limited to the newest connector; an empty list throws here.
            return ConnectorToAttachTo == m_Level.Connectors[m_Level.Connectors.Count - 1];
        }
    }
}
