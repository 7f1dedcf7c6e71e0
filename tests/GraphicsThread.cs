using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Game.Tests
{
    /// <summary>
    /// MonoGame does all graphics work on the thread that first used it, so the tests hand theirs
    /// to one thread that owns a running game (under xvfb-run) with the built Content folder.
    /// </summary>
    static class GraphicsThread
    {
        static readonly BlockingCollection<Action> s_Work = new BlockingCollection<Action>();
        static Microsoft.Xna.Framework.Game s_Game;

        static GraphicsThread()
        {
            // Queued, not awaited: the thread can't read these fields until this constructor ends.
            s_Work.Add(StartGame);

            Thread thread = new Thread(() =>
            {
                foreach (Action work in s_Work.GetConsumingEnumerable())
                {
                    work();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        static void StartGame()
        {
            s_Game = new Microsoft.Xna.Framework.Game();
            new GraphicsDeviceManager(s_Game);
            s_Game.Content.RootDirectory = "Content";
            s_Game.RunOneFrame();
        }

        /// <summary>
        /// MonoGame shares shaders and sound between the games of a process, so only one game may
        /// run at a time: Work runs (on this thread) while the tests' own game is stopped, and it
        /// starts again afterwards.
        /// </summary>
        public static void RunWithoutGame(Action Work)
        {
            Run(Game =>
            {
                s_Game.Dispose();
                try
                {
                    Work();
                }
                finally
                {
                    StartGame();
                }
            });
        }

        /// <summary>
        /// The running game; read it only inside Run.
        /// </summary>
        public static Microsoft.Xna.Framework.Game Game
        {
            get { return s_Game; }
        }

        public static void Run(Action<Microsoft.Xna.Framework.Game> Work)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_Work.Add(() =>
                {
                    try
                    {
                        Work(s_Game);
                    }
                    catch (Exception e)
                    {
                        failure = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }
    }
}
