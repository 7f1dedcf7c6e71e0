extern alias Program;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using NewtonLevel;
using NewtonLevelData;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipped levels, loaded from the built content as the game loads them, and the
    /// tutorials played on the first three.
    /// </summary>
    public class LevelContentTests
    {
        const float kDt = 1.0f / 60.0f;

        [Fact]
        public void EveryStageLoadsAndStartsPlay()
        {
            GraphicsThread.Run(Game =>
            {
                ContentManager Content = new ContentManager(Game.Services, "Content");
                for (int Location = 0; Location < 4; Location++)
                {
                    for (int Stage = 0; Stage < 5; Stage++)
                    {
                        string Name = string.Format("Level_{0}_{1}", Location + 1, Stage + 1);
                        LevelData Data = Content.Load<LevelData>("Levels\\" + Name);
                        Level Level = new Level();
                        Level.Load(Name, Content, Game.GraphicsDevice, (Level.LevelType)Location, Stage, Amount => { });

                        Assert.NotEmpty(Level.Portals);
                        Assert.Equal(Data.Portals.Count, Level.Portals.Count);
                        Assert.Equal(Data.Objects.Select(Object => Object.TypeID), Level.Objects.Select(Object => Object.ObjectDefinition.ID));
                        Assert.Equal(Data.Inventory.Values.Sum(Count => Count < 0 ? 1 : Count), Level.AvailableObjects.Count(Item => Item != null));
                        Assert.All(Level.Connectors, Rope => Assert.NotNull(Rope.Path.ConnectedBody2));
                        Assert.True(Level.GetProgress() < 1);

                        // The first enemy comes when the level says; meanwhile what was placed
                        // stays put and every rope holds.
                        float Time = 0;
                        while (Level.Enemies.Count == 0 && Time < Data.DelayBeforeSpawning + 1)
                        {
                            Level.Update(kDt, false);
                            Time += kDt;
                        }
                        Assert.NotEmpty(Level.Enemies);
                        Assert.Equal(Data.Objects.Count, Level.Objects.Count);
                        Assert.Equal(Data.Connectors.Count, Level.Connectors.Count);
                        Assert.False(Level.LevelCompleted || Level.LevelFailed, Name);
                        Level.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// The scripted tutorials of the first three Denali stages, played through the game's
        /// screens: each step comes up once its conditions hold, in the script's order, and what
        /// it asks for can be done there. The third stage is then won as its last step says.
        /// </summary>
        [Fact]
        public void TutorialStepsComeInOrderAsTheirConditionsAreMet()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                using (GameDriver Driver = new GameDriver(GameDriver.NewStorageRoot()))
                {
                    Driver.StartToMainMenu();

                    // Stage 1: a spring, a push from a ledge, a rope to snap, a log to push.
                    GameplayScreen Screen = Open(Driver, 0);
                    Level Level = LevelOf(Screen);
                    GameLevelObject Spring = Level.Objects[0], Log = Level.Objects[3], Fishbox = Level.Objects[4];
                    GameLevelConnector Rope0 = Level.Connectors[0], Rope1 = Level.Connectors[1];
                    int Spawned = 0;
                    Level.OnEnemySpawned += Enemy => Spawned++;
                    Popup(Driver);
                    Bring(Driver, Level, Spring.PhysicsBody.Position.X + 14);
                    Popup(Driver);
                    Popup(Driver, () => Spawned >= 2);
                    PressAt(Driver, Screen, Fishbox.PhysicsBody.Position, Buttons.A);
                    Assert.True(Fishbox.PhysicsBody.LinearVelocity.X > 30);
                    Bring(Driver, Level, 199);
                    Popup(Driver, () => !Rope0.Snapped && !Rope1.Snapped);
                    PressAt(Driver, Screen, 0.5f * (Rope1.Path.Bodies[0].Position + Rope1.Path.Bodies.Last().Position), Buttons.A);
                    Assert.True(Rope1.Snapped);
                    Bring(Driver, Level, 129);
                    Popup(Driver, () => !Log.IsDestroyed);
                    PressAt(Driver, Screen, Log.PhysicsBody.Position, Buttons.A);
                    Assert.True(Log.PhysicsBody.LinearVelocity.X > 30);
                    Until(Driver, () => Log.IsDestroyed);
                    Bring(Driver, Level, 129);
                    Popup(Driver);
                    Quit(Driver);

                    // Stage 2: a rope from the high block, a tree on it, a second rope pinned.
                    Screen = Open(Driver, 1);
                    Level = LevelOf(Screen);
                    Popup(Driver);
                    Popup(Driver);
                    Driver.Press(Buttons.B);
                    Popup(Driver);
                    PressAt(Driver, Screen, new Vector2(340, 105), Buttons.A);
                    Popup(Driver);
                    PressAt(Driver, Screen, new Vector2(340, 30), Buttons.A);
                    GameLevelConnector Rope = Assert.Single(Level.Connectors);
                    Popup(Driver);
                    Driver.Press(Buttons.X);
                    Popup(Driver);
                    PressAt(Driver, Screen, Rope.Path.Bodies.Last().Position, Buttons.A);
                    GameLevelObject Tree = Level.Objects.Last();
                    Assert.Same(Tree.PhysicsBody, Rope.Path.ConnectedBody2);
                    Popup(Driver);
                    Driver.Press(Buttons.B);
                    PressAt(Driver, Screen, Tree.PhysicsBody.Position, Buttons.A);
                    Popup(Driver);
                    PressAt(Driver, Screen, new Vector2(295, 30), Buttons.A);
                    Popup(Driver);
                    PressAt(Driver, Screen, new Vector2(245, 85), Buttons.A);
                    GameLevelConnector Pinned = Level.Connectors.Last();
                    Popup(Driver);
                    // The pinned rope holds the tree up.
                    for (int i = 0; i < 120; i++)
                    {
                        Driver.Frame();
                    }
                    Assert.False(Pinned.Snapped);
                    Assert.True(Tree.PhysicsBody.Position.Y > 15);
                    Quit(Driver);

                    // Stage 3: bottles at a zombie, at the shielded portal and to the left; the
                    // spring there; then the bomb opens the portal to a last bottle.
                    Screen = Open(Driver, 2);
                    Level = LevelOf(Screen);
                    Spring = Level.Objects[0];
                    GameLevelObject Bomb = Level.Objects[1];
                    Popup(Driver);
                    Driver.Press(Buttons.Y);
                    PressAt(Driver, Screen, new Vector2(355, 10), Buttons.A);
                    Popup(Driver);
                    Driver.Press(Buttons.Y);
                    PressAt(Driver, Screen, new Vector2(365, 45), Buttons.A);
                    Popup(Driver, () => Level.Portals.Count == 1);
                    Driver.Press(Buttons.Y);
                    PressAt(Driver, Screen, new Vector2(-165, 15), Buttons.A);
                    Popup(Driver, () => Level.IsInFreshnessZone(Spring.PhysicsBody.Position) && !Level.CanPlaceObject(Spring.PhysicsBody.Position));
                    PressAt(Driver, Screen, Spring.PhysicsBody.Position, Buttons.A);
                    Assert.True(Spring.IsDestroyed);
                    Popup(Driver);
                    Throw(Driver, Screen, new Vector2(383, 68));
                    Until(Driver, () => Level.IsInFreshnessZone(Bomb.PhysicsBody.Position));
                    PressAt(Driver, Screen, Bomb.PhysicsBody.Position, Buttons.A);
                    // Aimed above its middle, clear of the controls along the screen's foot.
                    Throw(Driver, Screen, Level.Portals[0].Position + new Vector2(0, 12));
                    Driver.WaitFor<LevelCompleteScreen>();
                }
            });
        }

        [Fact]
        public void EnemyComingOutOfAPortalPlaysTheSpawnSound()
        {
            GraphicsThread.RunWithoutGame(() =>
            {
                using (GameDriver Driver = new GameDriver(GameDriver.NewStorageRoot()))
                {
                    Driver.StartToMainMenu();
                    Level Level = LevelOf(Open(Driver, 3));
                    Assert.False(HasPlayed(Driver.Game.Audio, AudioComponent.SFX.Moster_spawn));
                    Until(Driver, () => Level.Enemies.Count > 0);
                    // The audio component's thread plays the sounds queued in a frame, and its
                    // next update waits till it has.
                    Driver.Frame();
                    Assert.True(HasPlayed(Driver.Game.Audio, AudioComponent.SFX.Moster_spawn));

                    // A sound's free instance, last played far to the left, plays centred at full
                    // volume when played plain, and at the volume asked when given one.
                    AudioComponent Audio = Driver.Game.Audio;
                    foreach (float Volume in new[] { 1f, 0.5f })
                    {
                        SoundEffectInstance Cue = Audio.PlayCue(AudioComponent.SFX.Censored_01, new Vector2(-10000, 0));
                        Assert.Equal(-1f, Cue.Pan);
                        Until(Driver, () => Cue.State == SoundState.Stopped);
                        Driver.Frame();
                        if (Volume == 1f) Audio.PlayCue(AudioComponent.SFX.Censored_01);
                        else Assert.Same(Cue, Audio.PlayCue(AudioComponent.SFX.Censored_01, Volume));
                        Assert.Equal(Volume, Cue.Volume);
                        Assert.Equal(0f, Cue.Pan);
                        Until(Driver, () => Cue.State == SoundState.Stopped);
                        Driver.Frame();
                    }
                }
            });
        }

        static readonly FieldInfo s_LoadedSFX = typeof(AudioComponent).GetField("m_LoadedSFX", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_PlayingSFX = typeof(AudioComponent).GetField("m_PlayingSFX", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Whether the audio component has started that sound; it keeps a cue for each one it has.
        /// </summary>
        static bool HasPlayed(AudioComponent Audio, AudioComponent.SFX Sound)
        {
            SoundEffect Effect = ((List<SoundEffect>)s_LoadedSFX.GetValue(Audio))[(int)Sound];
            return ((List<AudioComponent.PlayingAudioCue>)s_PlayingSFX.GetValue(Audio)).Any(Cue => Cue.Effect == Effect);
        }

        static readonly FieldInfo s_Level = typeof(GameplayScreen).GetField("m_Level", BindingFlags.NonPublic | BindingFlags.Instance);

        static Level LevelOf(GameplayScreen Screen)
        {
            return (Level)s_Level.GetValue(Screen);
        }

        /// <summary>
        /// From the main menu into a Denali stage, past its intro.
        /// </summary>
        static GameplayScreen Open(GameDriver Driver, int Stage)
        {
            Driver.Press(Buttons.A);
            Driver.WaitFor<LevelSelectScreen>();
            for (int i = 0; i < Stage; i++)
            {
                Driver.Press(Buttons.DPadRight);
            }
            Driver.Press(Buttons.A);
            Driver.WaitFor<LevelIntroScreen>();
            Driver.Press(Buttons.A);
            return Driver.WaitFor<GameplayScreen>();
        }

        /// <summary>
        /// Back to the main menu through the pause menu.
        /// </summary>
        static void Quit(GameDriver Driver)
        {
            Driver.Press(Buttons.Start);
            Driver.WaitFor<PauseMenuScreen>();
            Driver.Press(Buttons.DPadUp);
            Driver.Press(Buttons.A);
            Driver.WaitFor<MessageBoxScreen>();
            Driver.Press(Buttons.A);
            Driver.WaitFor<LevelSelectScreen>();
            Driver.Press(Buttons.B);
            Driver.WaitFor<MainMenuScreen>();
        }

        /// <summary>
        /// Puts a live enemy on the path at X, once one has come; till then the next step waits.
        /// </summary>
        static void Bring(GameDriver Driver, Level Level, float X)
        {
            Until(Driver, () => Level.Enemies.Count > 0);
            Assert.IsType<GameplayScreen>(Driver.Top);
            Level.Enemies[0].PhysicsBody.Position = new Vector2(X, 10);
        }

        static void Until(GameDriver Driver, Func<bool> Condition)
        {
            for (int i = 0; i < 6000 && !Condition(); i++)
            {
                Driver.Frame();
            }
            Assert.True(Condition());
        }

        /// <summary>
        /// Plays on until the next tutorial step speaks, checks what it waited for, and reads it
        /// away.
        /// </summary>
        static void Popup(GameDriver Driver, Func<bool> WaitedFor = null)
        {
            Until(Driver, () => Driver.Top is TutorialPopup);
            Assert.True(WaitedFor == null || WaitedFor());
            while (Driver.Top is TutorialPopup)
            {
                Driver.Press(Buttons.A);
            }
        }

        /// <summary>
        /// Steers the cursor onto a world point with the left stick, then presses the button there.
        /// </summary>
        static void PressAt(GameDriver Driver, GameplayScreen Screen, Vector2 Target, Buttons Button)
        {
            Vector2 Offset;
            for (int i = 0; i < 600 && (Offset = Target - Screen.CursorPosInWorldSpace()).Length() > 0.5f; i++)
            {
                // Full stick moves the cursor about four world units a frame.
                SetPad(new Vector2(Steer(Offset.X), Steer(Offset.Y)), 0);
                Driver.Frame();
            }
            SetPad(Vector2.Zero, Button);
            Driver.Frame();
            SetPad(Vector2.Zero, 0);
            Driver.Frame();
        }

        /// <summary>
        /// Slows down near the point, and stays past the screen's dead zone of 0.1 till there.
        /// </summary>
        static float Steer(float Offset)
        {
            return Math.Abs(Offset) < 0.3f ? 0 : MathHelper.Clamp(Offset / 4, -1, 1) + Math.Sign(Offset) * 0.11f;
        }

        static void Throw(GameDriver Driver, GameplayScreen Screen, Vector2 Target)
        {
            Until(Driver, () => LevelOf(Screen).NumLanvaVikBottles > 0);
            Driver.Press(Buttons.Y);
            PressAt(Driver, Screen, Target, Buttons.A);
        }

        static void SetPad(Vector2 LeftStick, Buttons Button)
        {
            Program::Microsoft.Xna.Framework.Input.GamePad.SetState(PlayerIndex.One, new GamePadState(
                new GamePadThumbSticks(LeftStick, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(Button), new GamePadDPad()));
        }
    }
}
