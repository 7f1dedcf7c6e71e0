// Stand-in for the Xbox LIVE Guide (Microsoft.Xna.Framework.GamerServices). There is no Guide
// here: each Begin* call is queued and its callback runs from GamerServicesComponent.Update, a
// message box answers with its focus button, and the storage selector hands back the local
// storage device. The game stays in trial mode: the marketplace sells nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        /// <summary>
        /// A finished Guide call: its caller's state and the answer End* returns.
        /// </summary>
        class GuideResult : IAsyncResult
        {
            public object AsyncState { get; set; }
            public object Answer;
            public AsyncCallback Callback;
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return true; } }
        }

        static readonly Queue<GuideResult> s_Pending = new Queue<GuideResult>();

        /// <summary>
        /// True while a Guide call waits for its callback.
        /// </summary>
        public static bool IsVisible
        {
            get { lock (s_Pending) { return s_Pending.Count > 0; } }
        }

        /// <summary>
        /// Nothing can be bought here, so the game stays a trial. Only tests set it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        static IAsyncResult Queue(object Answer, AsyncCallback Callback, object State)
        {
            GuideResult Result = new GuideResult { Answer = Answer, Callback = Callback, AsyncState = State };
            lock (s_Pending)
            {
                s_Pending.Enqueue(Result);
            }
            return Result;
        }

        /// <summary>
        /// Runs the callbacks of the calls queued so far; GamerServicesComponent calls it.
        /// </summary>
        internal static void RunPendingCallbacks()
        {
            while (true)
            {
                GuideResult Result;
                lock (s_Pending)
                {
                    if (s_Pending.Count == 0)
                    {
                        return;
                    }
                    Result = s_Pending.Dequeue();
                }
                if (Result.Callback != null)
                {
                    Result.Callback(Result);
                }
            }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex Player, AsyncCallback Callback, object State)
        {
            return Queue(new StorageDevice(), Callback, State);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult Result)
        {
            return ((GuideResult)Result).Answer as StorageDevice;
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex Player, string Title, string Text, IEnumerable<string> Buttons, int FocusButton, MessageBoxIcon Icon, AsyncCallback Callback, object State)
        {
            return Queue(FocusButton, Callback, State);
        }

        public static int? EndShowMessageBox(IAsyncResult Result)
        {
            return (int?)((GuideResult)Result).Answer;
        }

        /// <summary>
        /// The marketplace is not here: nothing is bought and the game stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex Player) { }

        /// <summary>
        /// Player one is always signed in, so there is nothing to show.
        /// </summary>
        public static void ShowSignIn(int PaneCount, bool OnlineOnly) { }
    }
}
