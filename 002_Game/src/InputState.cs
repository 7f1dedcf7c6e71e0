using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game
{
    /// <summary>
    /// Reads the pads and keyboards once a frame and answers the screens' questions about them.
    /// A "new" press is a button that is down this frame and was up the last. A null controlling
    /// player accepts any pad, and the out parameter tells which one it was.
    /// </summary>
    public class InputState
    {
        #region Fields
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>
        /// Set once a pad has been seen connected, so that losing it can pause the game.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        #endregion

        #region Initialization
        public InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the latest state of every pad through GamePad, which stands in for the
        /// controller.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState();
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }
            }
        }

        /// <summary>
        /// True on the frame the button goes down, for the controlling player or, with null, for
        /// any player.
        /// </summary>
        public bool IsNewButtonPress(Buttons Button, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            if (ControllingPlayer.HasValue)
            {
                PlayerIndex = ControllingPlayer.Value;

                int i = (int)PlayerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(Button) &&
                        LastGamePadStates[i].IsButtonUp(Button));
            }

            // Any player: the first pad, in player order, that pressed it.
            return (IsNewButtonPress(Button, Microsoft.Xna.Framework.PlayerIndex.One, out PlayerIndex) ||
                    IsNewButtonPress(Button, Microsoft.Xna.Framework.PlayerIndex.Two, out PlayerIndex) ||
                    IsNewButtonPress(Button, Microsoft.Xna.Framework.PlayerIndex.Three, out PlayerIndex) ||
                    IsNewButtonPress(Button, Microsoft.Xna.Framework.PlayerIndex.Four, out PlayerIndex));
        }

        /// <summary>
        /// A or Start.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return IsNewButtonPress(Buttons.A, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(Buttons.Start, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// B or Back.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return IsNewButtonPress(Buttons.B, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(Buttons.Back, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// D-pad or left stick up.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? ControllingPlayer)
        {
            return IsNewDirection(Buttons.DPadUp, Buttons.LeftThumbstickUp, ControllingPlayer);
        }

        public bool IsMenuDown(PlayerIndex? ControllingPlayer)
        {
            return IsNewDirection(Buttons.DPadDown, Buttons.LeftThumbstickDown, ControllingPlayer);
        }

        /// <summary>
        /// D-pad or left stick left; lowers a menu entry's value.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickLeft, ControllingPlayer, out PlayerIndex);
        }

        public bool IsMenuRight(PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickRight, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// D-pad or left stick right: the next stage along the row of badges.
        /// </summary>
        public bool IsMenuNextStage(PlayerIndex? ControllingPlayer)
        {
            return IsNewDirection(Buttons.DPadRight, Buttons.LeftThumbstickRight, ControllingPlayer);
        }

        public bool IsMenuPrevStage(PlayerIndex? ControllingPlayer)
        {
            return IsNewDirection(Buttons.DPadLeft, Buttons.LeftThumbstickLeft, ControllingPlayer);
        }

        /// <summary>
        /// Right shoulder: the next location (the RB zone the level select draws).
        /// </summary>
        public bool IsMenuNextLocation(PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out PlayerIndex);
        }

        public bool IsMenuPrevLocation(PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// Start or Back.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(Buttons.Start, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(Buttons.Back, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// Right shoulder, the one button play leaves free, toggles the zoom.
        /// </summary>
        public bool IsControlZoom(PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out PlayerIndex);
        }

        /// <summary>
        /// A fires the kinetic blaster ("Press A to push objects").
        /// </summary>
        public bool KineticBlasterFired(PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(Buttons.A, ControllingPlayer, out PlayerIndex);
        }
        #endregion

        bool IsNewDirection(Buttons DPadButton, Buttons StickButton, PlayerIndex? ControllingPlayer)
        {
            PlayerIndex PlayerIndex;
            return IsNewButtonPress(DPadButton, ControllingPlayer, out PlayerIndex) ||
                   IsNewButtonPress(StickButton, ControllingPlayer, out PlayerIndex);
        }
    }
}
