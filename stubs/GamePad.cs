// Stand-in for the Xbox 360 controller (Microsoft.Xna.Framework.Input.GamePad), which the game
// reads alone. A connected pad passes through; with none connected, player one's pad is read
// from the keyboard: arrows = left stick, I/J/K/L = right stick, A/B/X/Y = face buttons,
// Enter = Start, Escape = Back, Q/E = shoulders, Z/C = triggers. Tests may set a pad's state.
extern alias MonoGame;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        static readonly GamePadState?[] s_SetStates = new GamePadState?[4];

        /// <summary>
        /// Makes GetState return the given state for that player (null to stop).
        /// </summary>
        public static void SetState(PlayerIndex PlayerIndex, GamePadState? State)
        {
            s_SetStates[(int)PlayerIndex] = State;
        }

        public static GamePadState GetState(PlayerIndex PlayerIndex)
        {
            GamePadState? Set = s_SetStates[(int)PlayerIndex];
            if (Set.HasValue)
            {
                return Set.Value;
            }

            GamePadState Real = MonoGame::Microsoft.Xna.Framework.Input.GamePad.GetState(PlayerIndex);
            if (Real.IsConnected || PlayerIndex != PlayerIndex.One)
            {
                return Real;
            }
            return FromKeyboard(Keyboard.GetState());
        }

        static Vector2 Stick(KeyboardState Keys, Keys Left, Keys Right, Keys Up, Keys Down)
        {
            Vector2 Value = Vector2.Zero;
            if (Keys.IsKeyDown(Left)) { Value.X -= 1; }
            if (Keys.IsKeyDown(Right)) { Value.X += 1; }
            if (Keys.IsKeyDown(Up)) { Value.Y += 1; }
            if (Keys.IsKeyDown(Down)) { Value.Y -= 1; }
            return Value;
        }

        static GamePadState FromKeyboard(KeyboardState Keys)
        {
            Buttons Pressed = 0;
            if (Keys.IsKeyDown(Input.Keys.A)) { Pressed |= Buttons.A; }
            if (Keys.IsKeyDown(Input.Keys.B)) { Pressed |= Buttons.B; }
            if (Keys.IsKeyDown(Input.Keys.X)) { Pressed |= Buttons.X; }
            if (Keys.IsKeyDown(Input.Keys.Y)) { Pressed |= Buttons.Y; }
            if (Keys.IsKeyDown(Input.Keys.Enter)) { Pressed |= Buttons.Start; }
            if (Keys.IsKeyDown(Input.Keys.Escape)) { Pressed |= Buttons.Back; }
            if (Keys.IsKeyDown(Input.Keys.Q)) { Pressed |= Buttons.LeftShoulder; }
            if (Keys.IsKeyDown(Input.Keys.E)) { Pressed |= Buttons.RightShoulder; }

            return new GamePadState(
                new GamePadThumbSticks(Stick(Keys, Input.Keys.Left, Input.Keys.Right, Input.Keys.Up, Input.Keys.Down),
                                       Stick(Keys, Input.Keys.J, Input.Keys.L, Input.Keys.I, Input.Keys.K)),
                new GamePadTriggers(Keys.IsKeyDown(Input.Keys.Z) ? 1 : 0, Keys.IsKeyDown(Input.Keys.C) ? 1 : 0),
                new GamePadButtons(Pressed),
                new GamePadDPad());
        }
    }
}
