/*
 * Drives the real menu screens with simulated controller presses and checks which screen ends up
 * on top, along with what the game stores. Each test runs inside GraphicsThread.RunWithoutGame and
 * disposes its GameDriver. Presses and WaitFor calls must follow the on-screen order, because each
 * press acts on whichever screen is on top at that moment. The save test reuses one storage root
 * across two drivers, so the second driver reads what the first one wrote.
 */
using System.Linq;
using Game;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The menu paths, walked through the game's own screens with the controller stand-in.
    /// </summary>
    public class ScreenFlowTests
    {
        [Fact]
        public void StartShowsIntroThenPressStartThenMainMenu()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                using (GameDriver Driver = new GameDriver(GameDriver.NewStorageRoot()))
                {
                    // The intro is the first screen on top before any input.
                    Assert.IsType<IntroScreen>(Driver.Top);

                    // Left alone, the intro's stand-in ends by itself.
                    Driver.WaitFor<PressStartScreen>();
                    // The background screen stays on the stack beneath the menus.
                    Assert.Contains(Driver.ScreenManager.GetScreens(), Screen => Screen is BackgroundScreen);

                    Driver.Press(Buttons.Start);
                    Driver.WaitFor<MainMenuScreen>();
                    // The loading attempt has happened by the time the main menu appears after
                    // Start.
                    Assert.True(Driver.Game.HasTriedLoading);
                }
            });
        }

        [Fact]
        public void OptionsAndProgressPersistThroughSaveAndLoad()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                string StorageRoot = GameDriver.NewStorageRoot();
                using (GameDriver Driver = new GameDriver(StorageRoot))
                {
                    Driver.StartToMainMenu();
                    // One step down from the first entry, then A, opens the options menu.
                    Driver.Press(Buttons.DPadDown);
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<OptionsMenuScreen>();

                    Driver.Press(Buttons.DPadRight);    // music 10 -> 11
                    Driver.Press(Buttons.DPadDown);
                    Driver.Press(Buttons.DPadLeft);     // effects 10 -> 9
                    Driver.Press(Buttons.DPadDown);
                    Driver.Press(Buttons.A);            // tutorials off
                    // Progress is recorded directly on the game before leaving options, so the
                    // save triggered by B writes the options and this score together.
                    Driver.Game.CompleteLevel(1, 2, 1234);
                    Driver.Press(Buttons.B);            // back saves
                    Driver.WaitFor<MainMenuScreen>();
                }

                using (GameDriver Driver = new GameDriver(StorageRoot))
                {
                    // A new driver on the same root has to load the saved data; these asserts read
                    // it back.
                    Driver.StartToMainMenu();

                    Assert.Equal(11, Driver.Game.MusicVolume);
                    Assert.Equal(9, Driver.Game.SFXVolume);
                    Assert.False(Driver.Game.TutorialsEnabled);
                    Assert.True(Driver.Game.IsLevelComplete(1, 2));
                    Assert.Equal(1234, Driver.Game.GetScoreForLevel(1, 2));
                    // Only the completed stage is marked, so (1, 1) stays incomplete.
                    Assert.False(Driver.Game.IsLevelComplete(1, 1));
                }
            });
        }

        /// <summary>
        /// From the main menu to the fourth stage of the first location, which has no tutorial.
        /// </summary>
        static void OpenFreeStage(GameDriver Driver)
        {
            // Three moves right from the first stage reach the fourth. Callers must already be on
            // the level select screen.
            Driver.Press(Buttons.DPadRight);
            Driver.Press(Buttons.DPadRight);
            Driver.Press(Buttons.DPadRight);
            Driver.Press(Buttons.A);
            Driver.WaitFor<LevelIntroScreen>();
            // The gameplay screen already sits under the level intro.
            Assert.Contains(Driver.ScreenManager.GetScreens(), Screen => Screen is GameplayScreen);
        }

        [Fact]
        public void LevelSelectRefusesTrialLockedStageAndOpensFreeOne()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                using (GameDriver Driver = new GameDriver(GameDriver.NewStorageRoot()))
                {
                    Driver.StartToMainMenu();
                    Driver.Press(Buttons.A);
                    LevelSelectScreen LevelSelect = Driver.WaitFor<LevelSelectScreen>();

                    // The third location is locked in the trial: the purchase box opens instead, and
                    // accepting it buys nothing.
                    Driver.Press(Buttons.RightShoulder);
                    Driver.Press(Buttons.RightShoulder);
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<MessageBoxScreen>();
                    Driver.Press(Buttons.A);
                    // After the purchase box closes, the same LevelSelectScreen instance is back
                    // on top rather than a new one, and trial mode is unchanged.
                    Assert.Same(LevelSelect, Driver.WaitFor<LevelSelectScreen>());
                    Assert.True(Guide.IsTrialMode);

                    // Two left shoulder presses return to the first location.
                    Driver.Press(Buttons.LeftShoulder);
                    Driver.Press(Buttons.LeftShoulder);
                    OpenFreeStage(Driver);
                }
            });
        }

        [Fact]
        public void PauseAndQuitReturnToLevelSelect()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                using (GameDriver Driver = new GameDriver(GameDriver.NewStorageRoot()))
                {
                    Driver.StartToMainMenu();
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<LevelSelectScreen>();
                    OpenFreeStage(Driver);
                    // A dismisses the level intro, leaving gameplay on top.
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<GameplayScreen>();

                    Driver.Press(Buttons.Start);
                    Driver.WaitFor<PauseMenuScreen>();
                    // From the first entry, up wraps to the last one.
                    Driver.Press(Buttons.DPadUp);       // wraps to QUIT GAME
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<MessageBoxScreen>();
                    Driver.Press(Buttons.A);
                    Driver.WaitFor<LevelSelectScreen>();

                    // Quitting removes the gameplay screen from the stack rather than hiding it.
                    Assert.DoesNotContain(Driver.ScreenManager.GetScreens(), Screen => Screen is GameplayScreen);
                }
            });
        }
    }
}
