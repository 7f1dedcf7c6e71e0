extern alias Program;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Game.Tests
{
    /// <summary>
    /// Runs the whole game a frame at a time, with the controller stand-in pressing player one's
    /// buttons, and saves into a folder of its own.
    /// </summary>
    sealed class GameDriver : IDisposable
    {
        /// <summary>
        /// Twenty seconds of frames at the game's fixed 60 a second.
        /// </summary>
        const int kMaxFrames = 1200;

        /// <summary>
        /// The platform's loop runs the work other threads queue for the graphics thread after
        /// each frame (the loading screen builds levels on a worker); RunOneFrame does not.
        /// </summary>
        static readonly MethodInfo s_RunQueuedGraphicsWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        static readonly FieldInfo s_SoundSystemState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);

        public NewtonGame Game { get; }
        public ScreenManager ScreenManager { get; }

        public GameDriver(string StorageRoot)
        {
            Environment.SetEnvironmentVariable("GAME_STORAGE_ROOT", StorageRoot);
            // Disposing a game shuts OpenAL down but leaves MonoGame's sound marked as started,
            // so a later game in the same process would have none: mark it unstarted again.
            s_SoundSystemState.SetValue(null, Enum.ToObject(s_SoundSystemState.FieldType, 0));
            Game = new NewtonGame();
            Frame();
            ScreenManager = Game.Components.OfType<ScreenManager>().Single();
        }

        public static string NewStorageRoot()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The game's clock, set before each frame so that it runs exactly one update of 1/60 s:
        /// left to itself, a slow frame is followed by catch-up updates and no two runs see the
        /// same frames. Each frame still takes 1/60 s of real time at least, as in the game's own
        /// loop, so that work on other threads (the loading screen's) gets as long as in play.
        /// </summary>
        static readonly FieldInfo s_AccumulatedTime = typeof(Microsoft.Xna.Framework.Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_PreviousTicks = typeof(Microsoft.Xna.Framework.Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_Timer = typeof(Microsoft.Xna.Framework.Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly Stopwatch m_FrameClock = Stopwatch.StartNew();

        public void Frame()
        {
            while (m_FrameClock.Elapsed < Game.TargetElapsedTime)
            {
                Thread.Sleep(1);
            }
            m_FrameClock.Restart();
            if (s_Timer.GetValue(Game) is Stopwatch Timer)
            {
                s_AccumulatedTime.SetValue(Game, TimeSpan.Zero);
                s_PreviousTicks.SetValue(Game, Timer.Elapsed.Ticks - Game.TargetElapsedTime.Ticks);
            }
            Game.RunOneFrame();
            s_RunQueuedGraphicsWork.Invoke(null, null);
        }

        /// <summary>
        /// Holds the button down for one frame, then lets go for one.
        /// </summary>
        public void Press(Buttons Button)
        {
            SetPad(Button);
            Frame();
            SetPad(0);
            Frame();
        }

        /// <summary>
        /// Player one's pad, connected, with only that button (or none) down.
        /// </summary>
        static void SetPad(Buttons Button)
        {
            Program::Microsoft.Xna.Framework.Input.GamePad.SetState(PlayerIndex.One, new GamePadState(
                new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Button),
                new GamePadDPad(DPad(Button, Buttons.DPadUp), DPad(Button, Buttons.DPadDown), DPad(Button, Buttons.DPadLeft), DPad(Button, Buttons.DPadRight))));
        }

        static ButtonState DPad(Buttons Button, Buttons Direction)
        {
            return Button == Direction ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>
        /// The topmost screen that is not on its way out.
        /// </summary>
        public GameScreen Top
        {
            get { return ScreenManager.GetScreens().Last(Screen => !Screen.IsExiting); }
        }

        /// <summary>
        /// Runs frames until a screen of type T is on top and fully on.
        /// </summary>
        public T WaitFor<T>() where T : GameScreen
        {
            for (int i = 0; i < kMaxFrames; i++)
            {
                if (Top is T Screen && Screen.ScreenState == ScreenState.Active)
                {
                    return Screen;
                }
                Frame();
            }
            throw new TimeoutException("No " + typeof(T).Name + " on top; the stack is " +
                string.Join(", ", ScreenManager.GetScreens().Select(Screen => Screen.GetType().Name)));
        }

        /// <summary>
        /// Skips the intro and presses start, which picks the storage device and loads progress.
        /// </summary>
        public MainMenuScreen StartToMainMenu()
        {
            WaitFor<IntroScreen>();
            Press(Buttons.A);
            WaitFor<PressStartScreen>();
            Press(Buttons.Start);
            return WaitFor<MainMenuScreen>();
        }

        public void Dispose()
        {
            Program::Microsoft.Xna.Framework.Input.GamePad.SetState(PlayerIndex.One, null);
            Game.Dispose();

        }
    }
}
