/*
 * Runs the game's top-level loop and holds the player's progress: which levels are complete, best
 * scores, the two volumes and the tutorial flag, all kept in one binary Save.dat file on a storage
 * device. Dialogs for storage, sign-in, errors and the marketplace are only started from Update
 * while the Guide is not visible. To make that work, the asynchronous callbacks and the storage
 * methods store the next step in m_OperationWhenGuideCloses instead of opening dialogs themselves.
 * This chains device selection, loading, overwrite prompts and error notices across frames.
 * Clearing m_StorageDevice turns storage off, after which LoadGame, SaveGame and TestForSave
 * return without doing anything.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Game
{
    public class NewtonGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Sizes the outer progress lists, but LoadGame reads a literal 4 locations, so the save
        /// format depends on this staying 4.
        /// </summary>
        public const int NumLocations = 4;
        /// <summary>
        /// Container name opened by LoadGame, SaveGame and TestForSave, each of which uses a file
        /// named Save.dat inside it, so changing this name means existing saves are no longer
        /// found.
        /// </summary>
        const string SaveDataName = "Newton Vs The Horde Save Data";

        /// <summary>
        /// Sizes each inner list. New-format loads read a literal 5 levels per location and
        /// old-format loads read only 4, which leaves the fifth level of each location false with
        /// score 0.
        /// </summary>
        public const int NumLevelsPerLocation = 5;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Device picked in the storage selector; while it is null, loading and saving are skipped.
        /// </summary>
        Microsoft.Xna.Framework.Storage.StorageDevice m_StorageDevice;
        /// <summary>
        /// Controller whose profile is used for every Guide dialog and for the signed-in check.
        /// </summary>
        PlayerIndex m_PlayerIndex;
        AudioComponent m_Audio;

        /// <summary>
        /// Set once a load has been tried, has failed or was given up on. StorageDeviceCallback
        /// uses it to load on the first device choice and to check for an existing save on later
        /// choices.
        /// </summary>
        bool m_HasTriedLoading;

        /// <summary>
        /// Written first in every save; LoadGame reads the tutorial flag only when the stored
        /// number is 3 or more.
        /// </summary>
        int m_SaveVersion;

        /// <summary>
        /// Step that Update starts on the next frame in which the Guide is not visible.
        /// </summary>
        enum OperationWhenGuideCloses
        {
            None,
            ShowStorageDeviceSelector,
            ShowNoStorageDeviceSelected,
            ShowStorageDeviceDisconnected,
            ShowErrorLoading,
            ShowSavingDisabled,
            ShowErrorSaving,
            ShowMarketPlace,
            NotSignedInForSave,
            ShowSignIn,
            CheckForSignedInGamer,
            PromptForOverwrite
        }

        /// <summary>
        /// Written by Update, the storage methods and the Guide callbacks. Update resets it after
        /// starting a step, so a queued step runs once unless it chains to another step.
        /// </summary>
        OperationWhenGuideCloses m_OperationWhenGuideCloses;

        /// <summary>
        /// Indexed [location][level], with NumLocations lists of NumLevelsPerLocation entries each.
        /// The constructor fills them, and the accessors below do no bounds checking.
        /// </summary>
        List<List<bool>> m_LevelsComplete = new List<List<bool>>();

        /// <summary>
        /// Best score per [location][level], in the same shape as m_LevelsComplete; CompleteLevel
        /// can only raise these values.
        /// </summary>
        List<List<int>> m_Scores = new List<List<int>>();

        /// <summary>
        /// Stored as raw integers for saving; SetVolumes divides them by 11 for the audio
        /// component, so the default 10 becomes about 0.909.
        /// </summary>
        int m_MusicVolume = 10;

        int m_SFXVolume = 10;

        bool m_TutorialsEnabled = true;
        public PlayerIndex ControllingPlayer
        {
            get { return m_PlayerIndex; }
            set { m_PlayerIndex = value; }
        }

        public int MusicVolume
        {
            get { return m_MusicVolume; }
        }

        public int SFXVolume
        {
            get { return m_SFXVolume; }
        }

        public AudioComponent Audio
        {
            get { return m_Audio; }
        }

        /// <summary>
        /// True once a load attempt has ended, whether by loading, by failing, or by the player
        /// giving up on storage.
        /// </summary>
        public bool HasTriedLoading
        {
            get { return m_HasTriedLoading; }
        }

        public bool TutorialsEnabled
        {
            get { return m_TutorialsEnabled; }
            set { m_TutorialsEnabled = value; }
        }

        /// <summary>
        /// Requests a 1280x720 back buffer, registers gamer services, the screen manager and audio
        /// as components, queues the intro screen, and fills the progress lists with 4 locations of
        /// 5 unfinished levels scored 0.
        /// </summary>
        public NewtonGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            // Off: where no multisampled GL visual exists (as under Xvfb) MonoGame fails to create
            // the device instead of falling back as XNA did.
            graphics.PreferMultiSampling = false;
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));

            ScreenManager ScreenManager = new ScreenManager(this);
            // Update order 1, ahead of the audio component's 2, so screens update before audio in
            // each frame.
            ScreenManager.UpdateOrder = 1;
            Components.Add(ScreenManager);

            AudioComponent AudioComponent = new AudioComponent(this);
            AudioComponent.UpdateOrder = 2;
            Components.Add(AudioComponent);
            m_Audio = AudioComponent;

            ScreenManager.AddScreen(new IntroScreen(true), null);

            // Both lists must be fully sized here because the accessors and LoadGame write by
            // index and never add entries.
            for (int i = 0; i < NumLocations; i++)
            {
                List<bool> StageList = new List<bool>();
                m_LevelsComplete.Add(StageList);

                List<int> ScoreList = new List<int>();
                m_Scores.Add(ScoreList);

                for (int j = 0; j < NumLevelsPerLocation; j++)
                {
                    StageList.Add(false);
                    ScoreList.Add(0);
                }
            }

            // SaveGame writes this number; the tutorial flag it appends at the end is read back
            // only for versions 3 and above.
            m_SaveVersion = 3;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Queued steps wait while any Guide UI is showing, so a dialog opened by the previous
            // step must close before the next step starts.
            if (!Guide.IsVisible)
            {
                try
                {
                    // Defaults to None so each queued step runs once; only ShowSignIn, and
                    // CheckForSignedInGamer through LoadGame, set a follow-up step.
                    OperationWhenGuideCloses NextOp = OperationWhenGuideCloses.None;
                    switch (m_OperationWhenGuideCloses)
                    {
                        case OperationWhenGuideCloses.ShowStorageDeviceSelector:
                            // The chosen device is delivered to StorageDeviceCallback.
                            Guide.BeginShowStorageDeviceSelector(m_PlayerIndex, StorageDeviceCallback, null);
                            break;
                        case OperationWhenGuideCloses.ShowNoStorageDeviceSelected:
                            // Button 0 is Yes. RespondToNoStorageDevice reopens the selector for
                            // Yes or a cancelled box; otherwise it marks loading as tried with no
                            // device.
                            Guide.BeginShowMessageBox(m_PlayerIndex, "No Storage Device Selected",
                                "No storage device selected. Do you want to select a storage device? If you do not, your progress will not be saved.",
                                new List<string>(new string[] { "Yes", "No" }), 0, MessageBoxIcon.Warning, RespondToNoStorageDevice, null);
                            break;
                        case OperationWhenGuideCloses.ShowStorageDeviceDisconnected:
                            Guide.BeginShowMessageBox(m_PlayerIndex, "No Storage Device",
                                "Your storage device has been disconnected. Saving has been disabled.",
                                new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, SaveDisabledCallback, null);
                            break;
                        case OperationWhenGuideCloses.ShowErrorLoading:
                            Guide.BeginShowMessageBox(m_PlayerIndex, "Error Loading",
                                "There was an error loading your game. Saving has been disabled.",
                                new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, ErrorLoadingCallback, null);
                            break;

                        case OperationWhenGuideCloses.ShowSavingDisabled:
                            Guide.BeginShowMessageBox(m_PlayerIndex, "Save Disabled",
                                "Saving has been disabled.",
                                new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, SaveDisabledCallback, null);
                            break;

                        case OperationWhenGuideCloses.ShowErrorSaving:
                            Guide.BeginShowMessageBox(m_PlayerIndex, "Error Saving",
                                "There was an error saving your game. Saving has been disabled.",
                                new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, ErrorSavingCallback, null);
                            break;

                        case OperationWhenGuideCloses.ShowMarketPlace:
                            try
                            {
                                Guide.ShowMarketplace(m_PlayerIndex);
                            }
                            catch (GamerPrivilegeException e)
                            {
                                // A privilege error is shown to the player; any other exception is
                                // ignored so the queue still clears.
                                Guide.BeginShowMessageBox(m_PlayerIndex, "Marketplace Not Allowed",
                                    e.Message,
                                    new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, null, null);
                            }
                            catch (Exception) { }
                            break;

                        case OperationWhenGuideCloses.NotSignedInForSave:
                            Guide.BeginShowMessageBox(m_PlayerIndex, "Not Signed In",
                                "You are not signed in with a valid profile. Saving has been disabled.",
                                new List<string>(new string[] { "OK" }), 0, MessageBoxIcon.Error, null, null);
                            break;
                        case OperationWhenGuideCloses.ShowSignIn:
                            // Once the sign-in UI closes, the next step checks whether the
                            // controlling player is now signed in.
                            Guide.ShowSignIn(1, false);
                            NextOp = OperationWhenGuideCloses.CheckForSignedInGamer;
                            break;
                        case OperationWhenGuideCloses.CheckForSignedInGamer:
                            {
                                bool GamerSignedIn = false;
                                foreach (SignedInGamer SignedIn in Gamer.SignedInGamers)
                                {
                                    if (SignedIn.PlayerIndex == ControllingPlayer)
                                    {
                                        GamerSignedIn = true;
                                        // Cleared before LoadGame so that any step LoadGame queues
                                        // is copied into NextOp rather than overwritten by the
                                        // assignment after the switch.
                                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.None;
                                        LoadGame();
                                        NextOp = m_OperationWhenGuideCloses;
                                    }
                                }

                                if (!GamerSignedIn)
                                {
                                    // SignInQuestionCallback returns to ShowSignIn on Yes or on a
                                    // cancelled box, and otherwise disables saving.
                                    Guide.BeginShowMessageBox(m_PlayerIndex, "Not Signed In",
                                        "You are not signed in with a valid profile on Controller " + ControllingPlayer + ". Saving will be disabled if you do not sign in. Do you want to sign in?",
                                        new List<string>(new string[] { "Yes", "No" }), 0, MessageBoxIcon.Warning, SignInQuestionCallback, null);
                                }
                                break;
                            }
                        case OperationWhenGuideCloses.PromptForOverwrite:
                            // The buttons are No then Yes, so index 0 and a cancelled box both
                            // mean keep the existing save and choose another device.
                            Guide.BeginShowMessageBox(m_PlayerIndex, "Save exists",
                                "A save game already exists on this storage device. Do you want to overwrite it?",
                                new List<string>(new string[] { "No", "Yes" }), 0, MessageBoxIcon.Alert, OverwriteCallback, null);
                            break;
                    }
                    // If a Guide call throws before this line, the field keeps its value and the
                    // same step is tried again on the next frame.
                    m_OperationWhenGuideCloses = NextOp;
                }
                catch (Exception) { }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// No bounds check: Location must be below NumLocations and Level below
        /// NumLevelsPerLocation, or the list indexer throws.
        /// </summary>
        internal bool IsLevelComplete(int Location, int Level)
        {
            return m_LevelsComplete[Location][Level];
        }

        internal int GetScoreForLevel(int Location, int Level)
        {
            return m_Scores[Location][Level];
        }

        /// <summary>
        /// Marks the level done and keeps the best score: with 1200 stored, a score of 900 leaves
        /// 1200 and 1500 replaces it. Nothing is written to disk here; SaveGame has to be called
        /// separately.
        /// </summary>
        internal void CompleteLevel(int Location, int Level, int Score)
        {
            m_LevelsComplete[Location][Level] = true;
            m_Scores[Location][Level] = Math.Max(m_Scores[Location][Level], Score);
        }

        /// <summary>
        /// Keeps the raw values for saving and passes them to audio divided by 11, so 10 becomes
        /// about 0.909 and 11 becomes 1.0.
        /// </summary>
        internal void SetVolumes(int Music, int Sound)
        {
            m_MusicVolume = Music;
            m_SFXVolume = Sound;
            m_Audio.SFXVolChanged(Sound / 11.0f);
            m_Audio.MusicVolChanged(Music / 11.0f);
        }

        /// <summary>
        /// Completes the selector opened by Update. The first chosen device triggers the startup
        /// load, and later choices trigger the existing-save check; no device queues the question
        /// asking whether to choose one.
        /// </summary>
        internal void StorageDeviceCallback(IAsyncResult ar)
        {
            Microsoft.Xna.Framework.Storage.StorageDevice Device = Guide.EndShowStorageDeviceSelector(ar);
            if (Device != null)
            {
                m_StorageDevice = Device;
                if (!m_HasTriedLoading)
                {
                    LoadGame();
                }
                else
                {
                    TestForSave();
                }
            }
            else
            {
                m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowNoStorageDeviceSelected;
            }
        }

        /// <summary>
        /// Runs when a device is chosen after loading is done. An existing Save.dat queues the
        /// overwrite prompt, a missing one is written at once, and a disconnected device sends the
        /// player back to the selector.
        /// </summary>
        private void TestForSave()
        {
            if (m_StorageDevice != null)
            {
                if (!m_StorageDevice.IsConnected)
                {
                    m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowStorageDeviceSelector;
                    m_StorageDevice = null;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Xna.Framework.Storage.StorageContainer Container = m_StorageDevice.OpenContainer(SaveDataName))
                        {
                            string fileName = System.IO.Path.Combine(Container.Path, "Save.dat");
                            if (System.IO.File.Exists(fileName))
                            {
                                m_OperationWhenGuideCloses = OperationWhenGuideCloses.PromptForOverwrite;
                            }
                            else
                            {
                                SaveGame();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Failing to open the container or check the file queues the save-error
                        // notice, whose callback turns storage off.
                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowErrorSaving;
                    }
                }
            }
        }

        /// <summary>
        /// Yes (index 0) or a cancelled box reopens the selector; No marks loading as tried with no
        /// device, so saving stays off.
        /// </summary>
        internal void RespondToNoStorageDevice(IAsyncResult ar)
        {
            int? Response = Guide.EndShowMessageBox(ar);
            if (Response == null || Response.Value == 0)
            {
                m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowStorageDeviceSelector;
            }
            else
            {
                m_HasTriedLoading = true;
            }
        }

        /// <summary>
        /// Reads Save.dat into progress, volumes and the tutorial flag. A missing file keeps the
        /// defaults and still marks loading as tried. A privilege error queues sign-in, which calls
        /// this again; any other error queues the load-error notice.
        /// </summary>
        private void LoadGame()
        {
            if (m_StorageDevice != null)
            {
                if (!m_StorageDevice.IsConnected)
                {
                    m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowErrorLoading;
                    m_StorageDevice = null;
                    m_HasTriedLoading = true;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Xna.Framework.Storage.StorageContainer Container = m_StorageDevice.OpenContainer(SaveDataName))
                        {
                            string fileName = System.IO.Path.Combine(Container.Path, "Save.dat");
                            if (System.IO.File.Exists(fileName))
                            {

                                using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
                                {
                                    using (System.IO.BinaryReader Reader = new System.IO.BinaryReader(stream))
                        {
                                        bool OldPlayerPrefsSave = false;
                                        // An 88-byte file is the old layout with no version: 16
                                        // entries of a 1-byte bool plus a 4-byte int give 80
                                        // bytes, and the two 4-byte volumes add 8.
                                        if (stream.Length == (4 * 22))
                                        {
                                            OldPlayerPrefsSave = true;
                                        }

                                        int SaveVersion = 0;
                                        if (OldPlayerPrefsSave)
                                        {
                                            // Old files hold only 4 levels per location, so the
                                            // fifth level of each location keeps its default.
                                            for (int i = 0; i < 4; i++)
                                            {
                                                for (int j = 0; j < 4; j++)
                                                {
                                                    m_LevelsComplete[i][j] = Reader.ReadBoolean();
                                                    m_Scores[i][j] = Reader.ReadInt32();
                                                }
                                            }
                                   }
                                        else
                                        {
                                            // The new layout is the version, then 4 locations by 5
                                            // levels of bool and int, the two volumes and, from
                                            // version 3, the tutorial flag, which makes 113 bytes
                                            // for a version 3 file.
                                            SaveVersion = Reader.ReadInt32();
                                            for (int i = 0; i < 4; i++)
                                            {
                                                for (int j = 0; j < 5; j++)
                                                {
                                                    m_LevelsComplete[i][j] = Reader.ReadBoolean();
                                                    m_Scores[i][j] = Reader.ReadInt32();
                                                }
                                            }
                                        }

                                        m_MusicVolume = Reader.ReadInt32();
                                        m_SFXVolume = Reader.ReadInt32();
                                        // Passes the loaded values on to the audio component as
                                        // fractions.
                                        SetVolumes(m_MusicVolume, m_SFXVolume);

                                        // SaveVersion stays 0 for old-layout files, so they keep
                                        // the default tutorial setting.
                                        if (SaveVersion >= 3)
                                        {
                                            m_TutorialsEnabled = Reader.ReadBoolean();
                                        }
                                    }
                                }
                            }

                            // Skipped when an exception is thrown; the sign-in path then calls
                            // LoadGame again, and the error path sets the flag in
                            // ErrorLoadingCallback.
                            m_HasTriedLoading = true;
                        }
                    }
                    catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                    {
                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowSignIn;
                    }
                    catch (Exception)
                    {
                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowErrorLoading;
                    }
                }
            }
        }

        /// <summary>
        /// Dismissing the load-error notice turns storage off and ends the load attempt.
        /// </summary>
        private void ErrorLoadingCallback(IAsyncResult ar)
        {
            m_StorageDevice = null;
            m_HasTriedLoading = true;
        }

        /// <summary>
        /// Answer to the overwrite prompt: Yes saves over the file, while No or a cancelled box
        /// drops the device and queues the selector so another can be chosen.
        /// </summary>
        private void OverwriteCallback(IAsyncResult ar)
        {
            int? response = Guide.EndShowMessageBox(ar);
            if (response == null || response.Value == 0)
            {
                m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowStorageDeviceSelector;
                m_StorageDevice = null;
            }
            else
            {
                SaveGame();
            }
        }

        /// <summary>
        /// Writes the full state in the layout LoadGame expects, and FileMode.Create replaces any
        /// existing Save.dat. These loops use the list sizes, while LoadGame uses a literal 4 and
        /// 5, so the two match only while the constants stay 4 and 5.
        /// </summary>
        public void SaveGame()
        {
            if (m_StorageDevice != null)
            {
                if (!m_StorageDevice.IsConnected)
                {
                    // A disconnected device turns saving off and queues the error notice.
                    m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowErrorSaving;
                    m_StorageDevice = null;
                    m_HasTriedLoading = true;
                }
                else
                {
                    try
                    {
                        using (Microsoft.Xna.Framework.Storage.StorageContainer Container = m_StorageDevice.OpenContainer(SaveDataName))
                        {
                            string fileName = System.IO.Path.Combine(Container.Path, "Save.dat");
                            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                            {
                                using (System.IO.BinaryWriter Writer = new System.IO.BinaryWriter(stream))
                                {
                                    Writer.Write(m_SaveVersion);
                                    for (int i = 0; i < m_LevelsComplete.Count; i++)
                                    {
                                        for (int j = 0; j < m_LevelsComplete[i].Count; j++)
                                        {
                                            Writer.Write(m_LevelsComplete[i][j]);
                                            Writer.Write(m_Scores[i][j]);
                                        }
                                    }

                                    Writer.Write(m_MusicVolume);
                                    Writer.Write(m_SFXVolume);

                                    Writer.Write(m_TutorialsEnabled);
                                }
                            }
                        }
                    }
                    catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                    {
                        // A privilege failure drops the device, ends loading and queues the
                        // not-signed-in notice.
                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.NotSignedInForSave;
                        m_StorageDevice = null;
                        m_HasTriedLoading = true;
                    }
                    catch (Exception)
                    {
                        // Other failures keep the device for now and queue the error notice; its
                        // callback clears the device afterwards.
                        m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowErrorSaving;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the disconnected-device and saving-disabled notices, and in both cases storage
        /// is switched off.
        /// </summary>
        private void SaveDisabledCallback(IAsyncResult ar)
        {
            Guide.EndShowMessageBox(ar);
            m_StorageDevice = null;
            m_HasTriedLoading = true;
        }

        private void ErrorSavingCallback(IAsyncResult ar)
        {
            m_StorageDevice = null;
            m_HasTriedLoading = true;
        }

        /// <summary>
        /// Only queues the request; Update opens the marketplace on the next frame in which the
        /// Guide is closed.
        /// </summary>
        internal void ShowMarketplace()
        {
            m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowMarketPlace;
        }

        /// <summary>
        /// Answer to the sign-in question: Yes or a cancelled box reopens sign-in, while No
        /// disables saving and queues a notice saying so.
        /// </summary>
        internal void SignInQuestionCallback(IAsyncResult ar)
        {
            int? response = Guide.EndShowMessageBox(ar);
            if (response == null || response.Value == 0)
            {
                m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowSignIn;
            }
            else
            {
                m_OperationWhenGuideCloses = OperationWhenGuideCloses.ShowSavingDisabled;
                m_StorageDevice = null;
                m_HasTriedLoading = true;
            }
        }
    }
}
