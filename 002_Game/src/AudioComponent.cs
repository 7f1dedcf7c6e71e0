/*
 * Plays the game's audio. Music and voice-over go through an XACT audio engine and its banks.
 * Sound effects are SoundEffect assets indexed by the SFX enum and played through a pool of at
 * most 300 reusable instances. Positional plays turn the listener-to-sound distance into a volume
 * falloff and the horizontal offset into a stereo pan. Callers either play an effect at once under
 * the component's lock or queue it for a worker thread, which Update wakes once per call after the
 * previous batch has finished. Update also advances the engine, fires completion callbacks, frees
 * finished pool slots and runs the music fade into the next track or silence; Initialize must run
 * before any play call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace Game
{
    /// <summary>
    /// The pool, the queue and the last game time are guarded by lock (this), which Update, the
    /// worker thread and the play and stop methods all take. A caller's SoundFinished runs inside
    /// that lock, and since C# locks are reentrant on one thread it may call PlayCue from there.
    /// </summary>
    public class AudioComponent : GameComponent
    {

        // Sound distance ranges for panning and falloff by distance
        private const float c_MinDistanceForSound = 130f;   // When to start fall off
        /// <summary>
        /// Between 130 and 520 the volume drops linearly: at 325 units the factor is (325 - 130) /
        /// 390 = 0.5, at 520 or more it is 0, and at 130 or less it is 1.
        /// </summary>
        private const float c_MaxDistanceForSound = 520f;   // When to end fall off
        private const float c_MinDistanceForPan = 60f; // When to start panning
        /// <summary>
        /// A horizontal offset of 60 or less gives a centred pan and 210 or more a full pan; an
        /// offset of 135 gives (135 - 60) / 150 = 0.5, negated when the sound is left of the
        /// listener.
        /// </summary>
        private const float c_MaxDistanceForPan = 210f;   // When pan maxes

        /// <summary>
        /// Length of the fade in seconds; Update counts the fade timer up to it.
        /// </summary>
        private const float c_MusicFadeoutTime = 1f;

        // The emitter update function and SFX max is CPU intensive
        private const int c_MaxPlayingSFX = 300;

        /// <summary>
        /// One pool slot: a SoundEffectInstance of one effect, plus the playback state that Update
        /// and GetCue read. Slots are never removed from the pool; once stopped and reset they are
        /// handed out again.
        /// </summary>
        public class PlayingAudioCue
        {
            public delegate Vector2 GetPositionDelegate();

            public SoundEffect Effect;
            public SoundEffectInstance PlayingCue;
            /// <summary>
            /// True from the moment GetCue hands the slot out until Update sees it stopped, fires
            /// the callback and calls Reset. While it is true, GetCue will not hand the slot out
            /// again, so each completion is reported before the slot is reused.
            /// </summary>
            public bool NeedsReset = false;
            public bool UpdatePosition;
            /// <summary>
            /// When set, Update takes Position; otherwise it asks GetPosition, and if that is null
            /// it leaves the emitter unchanged.
            /// </summary>
            public bool StaticPosition;
            public Vector2 Position;
            public GetPositionDelegate GetPosition;
            public ISoundDoneCallback SoundDoneCallback;
            /// <summary>
            /// The m_LastGameTime at which the slot was last handed out; GetCue compares it with
            /// the current value to spot a second start of the same effect within one Update.
            /// </summary>
            public TimeSpan PlayTime;
            

            /// <summary>
            /// Clears the per-play settings but keeps Effect and PlayingCue, so the slot can
            /// restart the same instance; GetCue resets volume and pan instead.
            /// </summary>
            internal void Reset()
            {
                NeedsReset = false;
                UpdatePosition = false;
                StaticPosition = false;
                Position.X = 0f;
                Position.Y = 0f;
                GetPosition = null;
                SoundDoneCallback = null;
                PlayTime = new TimeSpan();

            }
        }

        /// <summary>
        /// XACT engine used for the music and voice-over banks and the Music and Default
        /// categories; sound effects are not played through it.
        /// </summary>
        AudioEngine m_AudioEngine;
        WaveBank m_MusicWaveBank;
        SoundBank m_MusicSoundBank;

        /// <summary>
        /// Single listener. Its X and Y drive every falloff and pan computation, and the Position
        /// setter moves it.
        /// </summary>
        AudioListener m_AudioListener = new AudioListener();
        AudioEmitter m_UpdateEmitter = new AudioEmitter();
        AudioEmitter m_PlayCueEmitter = new AudioEmitter();

        /// <summary>
        /// Last voice-over cue. It stays referenced after it ends and is only cleared by
        /// StopVoiceOver while it is still active.
        /// </summary>
        Cue m_CurrentVO;

        /// <summary>
        /// The pool of slots; it grows up to c_MaxPlayingSFX and never shrinks.
        /// </summary>
        List<PlayingAudioCue> m_PlayingSFX = new List<PlayingAudioCue>(c_MaxPlayingSFX);

        // Loaded SFX
        public enum SFX : int
        {
            // --------- Sounds --------+
            Censored_01,
            /// <summary>
            /// Each enum value is an index into m_LoadedSFX, so its position here must match the
            /// order of loads in LoadSFX: Censored_01 is 0 and the first asset loaded, Connect is 1
            /// and the second.
            /// </summary>
            Connect,
            Explosion_01,
            Impact_01,
            Impact_02,
            Impact_03,
            Impact_04,
            Impact_05,
            Impact_06,
            Impact_07,
            Impact_08,
            Impact_09,
            Impact_11,
            Impact_12,
            Impact_13,
            Impact_14,
            Impact_15,
            Impact_16,
            Impact_17,
            Impact_Bear,
            Impact_Coconut,
            Impact_Crab,
            Impact_Ice,
            Impact_Log,
            Impact_Log2,
            Lift_Old,
            Lift,
            Monster_attack_01,
            Monster_attack_02,
            Monster_attack_03,
            Monster_flung_01,
            Monster_flung_02,
            Monster_Groan_01,
            Monster_Groan_02,
            Monster_Groan_03,
            Monster_Groan_04,
            Monster_OS_pop_01,
            Monster_portalpop_01,

            Monster_slice_01,
            Monster_slice_02,
            Monster_slice_03,
            Monster_slice_04,
            Monster_slice_05,
            Monster_squash_01,
            Monster_squash_02,
            Monster_squash_03,
            Monster_squash_04,
            Monster_squash_05,
            Monster_squash_06,
            Monster_squash_07,
            Moster_spawn,
            Lanvavik_machine_ambient,
            Spear_throw_01,
            Spear_throw_02,
            Spring,
            Button_click,
            Computer_use,
            Laser1,
            Laser2,
            LanvaVik_Impact,
            Hey,
            /// <summary>
            /// From here on the enum names differ from the asset names loaded for them; only their
            /// position ties the two together.
            /// </summary>
            BonusKill2,
            BonusKill3,
            BonusKill4,
            BonusKill5,
            HardKill,
            HighScore,

            // This MUST be the last one
            MaxSFX
        };

        /// <summary>
        /// LoadSFX fills this list in enum order; the capacity comes from MaxSFX, which equals the
        /// number of values before it.
        /// </summary>
        List<SoundEffect> m_LoadedSFX = new List<SoundEffect>((int)SFX.MaxSFX);

        /// <summary>
        /// Implemented by callers that want to know when a sound they started has ended. Update
        /// calls SoundFinished once, on the first Update that sees the handed-out instance stopped.
        /// </summary>
        public interface ISoundDoneCallback
        {
            void SoundFinished(SoundEffectInstance EffectInstance);
        }

        /// <summary>
        /// Worker that plays queued cues; the two events pass control back and forth with Update so
        /// that one batch runs per Update.
        /// </summary>
        Thread m_CueToPlayThread;
        /// <summary>
        /// Set by Update, and by Dispose, to wake the worker for one batch.
        /// </summary>
        AutoResetEvent m_CueToPlayThreadWait;
        /// <summary>
        /// Set by the worker after each batch.
        /// </summary>
        AutoResetEvent m_CueToPlayDone;
        /// <summary>
        /// Checked by the worker at the top of its loop and set by Dispose.
        /// </summary>
        bool m_ShutdownThread;

        // Somewhat expensive cue the audio on a thread
        struct CueToPlay
        {
            /// <summary>
            /// A play request queued by PlayCueNoReturn; Position only counts when UsePosition is
            /// true.
            /// </summary>
            public SFX SFX;
            public Vector2 Position;
            public bool UsePosition;
            public float Volume;
        }

        /// <summary>
        /// Requests waiting for the worker; emptied under the lock at the end of each batch.
        /// </summary>
        List<CueToPlay> m_CuesToPlay = new List<CueToPlay>();

        /// <summary>
        /// While true, Update adds elapsed seconds to m_FadeOutTimer, which MusicVolChanged uses as
        /// the lerp amount from m_MusicVolume down to silence.
        /// </summary>
        bool m_FadingMusicOut;
        float m_FadeOutTimer;
        /// <summary>
        /// Music volume before any fade; MusicVolChanged stores it and applies the faded value.
        /// </summary>
        float m_MusicVolume = 1f;
        /// <summary>
        /// Track that PlayMusic starts when the fade ends; null means stop instead.
        /// </summary>
        string m_NextMusicTrack;

        Cue m_MusicCue;
        /// <summary>
        /// Name of the current track, so PlayMusic can ignore a request for the same name.
        /// </summary>
        string m_CurrentMusic;

        /// <summary>
        /// Total game time at the last Update that got past the guide check. It stamps PlayTime and
        /// is how GetCue tells one Update from the next.
        /// </summary>
        TimeSpan m_LastGameTime = new TimeSpan();

        /// <summary>
        /// Write-only. Places the listener at a small fixed Z of 0.1; the distance math ignores Z
        /// because it reads only X and Y.
        /// </summary>
        internal Vector2 Position
        {
            set
            {
                m_AudioListener.Position = new Vector3(value, 0.1f);
            }
        }

        /// <summary>
        /// Points the listener down negative Z with Y up; the engine, banks and assets wait for
        /// Initialize.
        /// </summary>
        public AudioComponent(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            m_AudioListener.Forward = new Vector3(0, 0, -1);
            m_AudioListener.Up = new Vector3(0, 1, 0);
        }

        public override void Initialize()
        {
            // The engine comes first because the wave and sound banks are built on it.
            m_AudioEngine = new AudioEngine("Content\\Audio.xgs");
            // The four-argument constructor opens the music wave bank for streaming, at offset 0
            // with a packet size of 16.
            m_MusicWaveBank = new WaveBank(m_AudioEngine, "Content\\Music Wave Bank.xwb", 0, 16);

            if (m_MusicWaveBank != null)
            {
                m_MusicSoundBank = new SoundBank(m_AudioEngine, "Content\\Music Bank.xsb");
            }

            // Every effect is loaded before the worker starts, because the worker indexes
            // m_LoadedSFX.
            LoadSFX();

            // Queue the first update
            m_AudioEngine.Update();

            // Create thread to play cues
            m_CueToPlayThread = new Thread(new ThreadStart(CueToPlayThreadFunc));
            m_CueToPlayThreadWait = new AutoResetEvent(false);
            // Starts signalled so that the first Update's WaitOne returns at once.
            m_CueToPlayDone = new AutoResetEvent(true);

            // Start up the cue thread
            m_CueToPlayThread.Start();

            // Have to do this after the game component has loaded all of its content
            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before the wait handle is signalled so that the woken thread sees it
            // and leaves its loop. A batch it had already picked up still plays, so the thread is
            // waited for: no sound may start once the game has shut its audio down.
            m_ShutdownThread = true;
            m_CueToPlayThreadWait.Set();
            m_CueToPlayThread.Join();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the engine and the pool bookkeeping under the lock, then releases the worker for
        /// one batch. The handshake comes after the lock is released because the worker needs the
        /// lock to play.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            lock (this)
            {
                // Can't play audio when the guide is visible
                if (Guide.IsVisible)
                {
                    // Returning here skips the engine update, the callbacks, the fade and the
                    // worker handshake. Queued cues wait until the guide closes, and
                    // m_LastGameTime stays where it was.
                    return;
                }

                // Update the audio
                m_AudioEngine.Update();
                // Stamped before the pool is walked; every slot handed out from now until the next
                // Update gets this time.
                m_LastGameTime = gameTime.TotalGameTime;

                base.Update(gameTime);

                // Set forward / up vectors
                m_UpdateEmitter.Forward = new Vector3(0, 0, 1);
                m_UpdateEmitter.Up = new Vector3(0, 1, 0);

                // Update unfinished cues positions
                int SFXCount = m_PlayingSFX.Count;
                // The count is read once, so a slot added to the pool by a callback that plays a
                // new cue is not visited in this pass.
                for (int i = 0; i < SFXCount; i++)
                {
                    PlayingAudioCue CurrCue = m_PlayingSFX[i];
                    if (CurrCue.PlayingCue.State == SoundState.Playing)
                    {
                        // For a playing positional cue, the shared update emitter takes either the
                        // stored position or the one the delegate reports.
                        if (CurrCue.UpdatePosition)
                        {
                            if (CurrCue.StaticPosition)
                            {
                                m_UpdateEmitter.Position = new Vector3(CurrCue.Position, 0);
                            }
                            else if (CurrCue.GetPosition != null)
                            {
                                // The delegate is called on the game thread, inside the lock, on
                                // every Update while the cue plays.
                                m_UpdateEmitter.Position = new Vector3(CurrCue.GetPosition(), 0);
                            }
                        }
                    }
                    else if (CurrCue.PlayingCue.State == SoundState.Stopped && CurrCue.NeedsReset)
                    {
                        // A stopped slot still marked NeedsReset has finished since it was handed
                        // out. Its owner is told once, then Reset clears NeedsReset so GetCue may
                        // reuse the slot. A slot stopped by StopSound takes the same path.
                        if (CurrCue.SoundDoneCallback != null)
                        {
                            CurrCue.SoundDoneCallback.SoundFinished(CurrCue.PlayingCue);
                        }

                        CurrCue.Reset();
                    }
                }

                // Fade example: with m_MusicVolume at 0.8, after 0.25 s the Music category gets
                // Lerp(0.8, 0, 0.25) = 0.6; at 1 s the next track or silence takes over.
                if (m_FadingMusicOut)
                {
                    // Milliseconds is the millisecond part of the elapsed time, turned into
                    // seconds here; a 16 ms step adds 0.016.
                    m_FadeOutTimer += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                    // The fade lasts c_MusicFadeoutTime seconds. Because the timer is also the
                    // lerp amount in MusicVolChanged, the fade only reaches silence when this
                    // value is 1.
                    if (m_FadeOutTimer >= c_MusicFadeoutTime)
                    {
                        // The timer goes back to 0 before the next track starts or the music
                        // stops, so the MusicVolChanged call below restores the full stored
                        // volume.
                        m_FadeOutTimer = 0f;
                        m_FadingMusicOut = false;
                        if (m_NextMusicTrack != null)
                        {
                            // If the next track has the current track's name, PlayMusic does
                            // nothing and the current track carries on, back at full volume.
                            PlayMusic(m_NextMusicTrack);
                            m_NextMusicTrack = null;
                        }
                        else
                        {
                            StopMusic();
                        }
                    }

                    // Quickly adjust volume here
                    MusicVolChanged(m_MusicVolume);
                }
            }

            // We  need to block on once per update
            m_CueToPlayDone.WaitOne();
            // Waking the worker only after m_CueToPlayDone has been seen means each Update starts
            // at most one batch, and Update blocks while the previous batch is still running.
            m_CueToPlayThreadWait.Set();
        }

        /// <summary>
        /// Worker loop: sleeps until Update or Dispose signals, plays every queued request under
        /// the lock, empties the queue and signals completion. The shutdown flag is only checked
        /// after a batch, so a wake from Dispose still plays whatever is queued.
        /// </summary>
        void CueToPlayThreadFunc()
        {
            while (!m_ShutdownThread)
            {
                m_CueToPlayThreadWait.WaitOne();

                lock (this)
                {
                    int CuesToPlayCount = m_CuesToPlay.Count;
                    for (int i = 0; i < CuesToPlayCount; i++)
                    {
                        CueToPlay CTP = m_CuesToPlay[i];

                        // GetCue limits instances here, so requests for one effect queued in the
                        // same Update collapse to the first. Once that one is playing with this
                        // Update's time, the later ones get null and are dropped.
                        PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)CTP.SFX], true);
                        if (Cue != null)
                        {
                            if (!CTP.UsePosition)
                            {
                                Cue.UpdatePosition = false;
                                // Without a position only the requested volume is applied; the pan
                                // stays as GetCue left it.
                                Cue.PlayingCue.Volume = CTP.Volume;
                                Cue.PlayingCue.Play();
                            }
                            else
                            {
                                Cue.UpdatePosition = true;
                                Cue.StaticPosition = true;
                                Cue.Position = CTP.Position;

                                // Calculate volume based of distance
                                float fDistance;

                                // Falloff
                                fDistance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - CTP.Position).Length();
                                // Clamping to the falloff range keeps the factor below between 0
                                // and 1.
                                if (fDistance < c_MinDistanceForSound)
                                {
                                    fDistance = c_MinDistanceForSound;
                                }
                                if (fDistance > c_MaxDistanceForSound)
                                {
                                    fDistance = c_MaxDistanceForSound;
                                }

                                // Requested volume times the falloff factor: at Volume 0.8 and
                                // distance 325 the result is 0.8 * 0.5 = 0.4.
                                Cue.PlayingCue.Volume = CTP.Volume * (1f - ((fDistance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound)));

                                // Panning
                                fDistance = Math.Abs(m_AudioListener.Position.X - CTP.Position.X);
                                // The pan uses only the horizontal offset, clamped to the pan
                                // range; vertical distance has no effect on it.
                                if (fDistance < c_MinDistanceForPan)
                                {
                                    fDistance = c_MinDistanceForPan;
                                }

                                if (fDistance > c_MaxDistanceForPan)
                                {
                                    fDistance = c_MaxDistanceForPan;
                                }

                                // With the listener at X 100, a sound at X 235 gives 0.5, and one
                                // at X -35 gives the same magnitude flipped to -0.5.
                                Cue.PlayingCue.Pan = (fDistance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
                                if (CTP.Position.X < m_AudioListener.Position.X)
                                {
                                    Cue.PlayingCue.Pan *= -1;
                                }

                                Cue.PlayingCue.Play();
                            }
                        }
                    }

                    // Cleared even for requests that got no slot, so dropped sounds are not
                    // retried later.
                    m_CuesToPlay.Clear();
                }

                // Set outside the lock; it lets the next Update's WaitOne through.
                m_CueToPlayDone.Set();
            }
        }

        /// <summary>
        /// Stops every slot whose callback is Owner; their SoundFinished calls come from the next
        /// Update. A null Owner matches every slot that has no callback.
        /// </summary>
        public void StopSound(ISoundDoneCallback Owner)
        {
            lock (this)
            {
                int SFXCount = m_PlayingSFX.Count;
                for (int i = 0; i < SFXCount; i++)
                {
                    PlayingAudioCue CurrCue = m_PlayingSFX[i];
                    if (CurrCue.SoundDoneCallback == Owner)
                    {
                        CurrCue.PlayingCue.Stop();
                    }                    
                }
            }        
        }

        /// <summary>
        /// Stops the slot that holds this instance; its callback, if any, follows on the next
        /// Update.
        /// </summary>
        internal void StopSound(SoundEffectInstance Instance)
        {
            lock (this)
            {
                int SFXCount = m_PlayingSFX.Count;
                for (int i = 0; i < SFXCount; i++)
                {
                    PlayingAudioCue CurrCue = m_PlayingSFX[i];
                    if (CurrCue.PlayingCue == Instance)
                    {
                        CurrCue.PlayingCue.Stop();
                    }
                }
            }            
        }

        /// <summary>
        /// Plays at whatever volume the slot has (full on reuse) and leaves the pan alone. A second
        /// request for the same effect in one Update is ignored.
        /// </summary>
        public void PlayCue(SFX SFXType)
        {
            lock (this)
            {
                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], true);
                if (Cue != null)
                {
                    Cue.UpdatePosition = false;
                    Cue.PlayingCue.Play();
                }
            }
        }

        // Extra Play Sound Cue to return the sound so we can control it
        public SoundEffectInstance PlayCue(SFX SFXType, Vector2 Position)
        {
            // Returns null when GetCue gives no slot. The volume is just the falloff factor, so a
            // sound at the listener plays at 1 and one 520 or more units away plays at 0.
            SoundEffectInstance ReturnCue = null;

            lock (this)
            {
                m_PlayCueEmitter.Forward = new Vector3(0, 0, 1);
                m_PlayCueEmitter.Position = new Vector3(Position, 0);
                m_PlayCueEmitter.Up = new Vector3(0, 1, 0);

                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], true);
                if (Cue != null)
                {
                    Cue.UpdatePosition = true;
                    Cue.StaticPosition = true;
                    Cue.Position = Position;

                    // Calculate volume based of distance
                    float fDistance;

                    // Falloff
                    fDistance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - Position).Length();
                    if (fDistance < c_MinDistanceForSound)
                    {
                        fDistance = c_MinDistanceForSound;
                    }
                    if (fDistance > c_MaxDistanceForSound)
                    {
                        fDistance = c_MaxDistanceForSound;
                    }

                    Cue.PlayingCue.Volume = 1f - ((fDistance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound));

                    // Panning
                    fDistance = Math.Abs(m_AudioListener.Position.X - Position.X);
                    if (fDistance < c_MinDistanceForPan)
                    {
                        fDistance = c_MinDistanceForPan;
                    }

                    if (fDistance > c_MaxDistanceForPan)
                    {
                        fDistance = c_MaxDistanceForPan;
                    }

                    Cue.PlayingCue.Pan = (fDistance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
                    if (Position.X < m_AudioListener.Position.X)
                    {
                        Cue.PlayingCue.Pan *= -1;
                    }

                    // The instance stays in the pool. A caller holding it can move it with
                    // SetSFXPosition or stop it, but may see it reused for another play once it
                    // has stopped and been reset.
                    ReturnCue = Cue.PlayingCue;

                    Cue.PlayingCue.Play();
                }
            }

            return ReturnCue;
        }

        /// <summary>
        /// Plays at a fixed volume with no positional falloff, limited to one start of the effect
        /// per Update; returns null if the start was skipped.
        /// </summary>
        public SoundEffectInstance PlayCue(SFX SFXType, float Volume)
        {
            SoundEffectInstance ReturnCue = null;

            lock (this)
            {
                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], true);
                if (Cue != null)
                {
                    Cue.UpdatePosition = false;
                    Cue.PlayingCue.Volume = Volume;
                    Cue.PlayingCue.Play();
                    ReturnCue = Cue.PlayingCue;
                }
            }
            return ReturnCue;
        }

        // Play the sound but on another thread
        public void PlayCueNoReturn(SFX SFXType, float Volume)
        {
            // Only queues the request. The sound starts when the worker runs after the next
            // Update, so the queued volume is the only control the caller has.
            CueToPlay CurrCue = new CueToPlay();
            CurrCue.SFX = SFXType;
            CurrCue.Position = new Vector2();
            CurrCue.UsePosition = false;
            CurrCue.Volume = Volume;

            lock (this)
            {
                m_CuesToPlay.Add(CurrCue);
            }
        }

        // Returns cue that we can set a callback owner to keep track of when its done playing
        // Not limited to one start per frame, but the instance may be a stopped one reused from
        // the pool rather than a new cue.
        public SoundEffectInstance PlayCue(SFX SFXType, float Volume, ISoundDoneCallback Callback)
        {
            // GetCue runs without the per-Update limit. The slot carries Callback until Update
            // reports the end and resets it.
            SoundEffectInstance ReturnCue = null;

            lock (this)
            {
                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], false);
                if (Cue != null)
                {
                    Cue.UpdatePosition = false;
                    Cue.PlayingCue.Volume = Volume;
                    Cue.SoundDoneCallback = Callback;
                    ReturnCue = Cue.PlayingCue;
                    Cue.PlayingCue.Play();
                }
            }

            return ReturnCue;
        }

        // Updates emitter position to play sound
        public SoundEffectInstance PlayCue(SFX SFXType, Vector2 Position, float Volume)
        {
            // Same falloff and pan as the queued positional path, done at once on the calling
            // thread; the result is Volume times the falloff factor.
            SoundEffectInstance ReturnCue = null;

            lock (this)
            {
                // Set up emitter
                m_PlayCueEmitter.Forward = new Vector3(0, 0, 1);
                m_PlayCueEmitter.Position = new Vector3(Position, 0);
                m_PlayCueEmitter.Up = new Vector3(0, 1, 0);

                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], true);
                if (Cue != null)
                {
                    Cue.UpdatePosition = true;
                    Cue.StaticPosition = true;
                    Cue.Position = Position;

                    // Calculate volume based of distance
                    float Distance;

                    // Falloff
                    Distance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - Position).Length();
                    if (Distance < c_MinDistanceForSound)
                    {
                        Distance = c_MinDistanceForSound;
                    }
                    if (Distance > c_MaxDistanceForSound)
                    {
                        Distance = c_MaxDistanceForSound;
                    }

                    Cue.PlayingCue.Volume = Volume * (1f - ((Distance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound)));                    

                    // Panning
                    Distance = Math.Abs(m_AudioListener.Position.X - Position.X);
                    if (Distance < c_MinDistanceForPan)
                    {
                        Distance = c_MinDistanceForPan;
                    }

                    if (Distance > c_MaxDistanceForPan)
                    {
                        Distance = c_MaxDistanceForPan;
                    }

                    Cue.PlayingCue.Pan = (Distance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
                    if (Position.X < m_AudioListener.Position.X)
                    {
                        Cue.PlayingCue.Pan *= -1;
                    }

                    Cue.PlayingCue.Play();

                    ReturnCue = Cue.PlayingCue;
                }
            }

            return ReturnCue;
        }

        // Plays a sound on another thread
        public void PlayCueNoReturn(SFX SFXType, Vector2 Position, float Volume)
        {
            // Positional variant of the queued play. Falloff and pan use the listener position
            // when the worker plays the sound, not when it was queued.
            CueToPlay CurrCue = new CueToPlay();
            CurrCue.SFX = SFXType;
            CurrCue.Position = Position;
            CurrCue.UsePosition = true;
            CurrCue.Volume = Volume;

            lock (this)
            {
                m_CuesToPlay.Add(CurrCue);
            }
        }

        // Updates emitter position to play sound and gives a cue and callback back
        public SoundEffectInstance PlayCue(SFX SFXType, Vector2 Position, ISoundDoneCallback Callback)
        {
            // Not limited per Update; combines the unscaled falloff and pan with a completion
            // callback and returns the instance.
            SoundEffectInstance ReturnCue = null;
            lock (this)
            {
                // Set up emitter
                m_PlayCueEmitter.Forward = new Vector3(0, 0, 1);
                m_PlayCueEmitter.Position = new Vector3(Position, 0);
                m_PlayCueEmitter.Up = new Vector3(0, 1, 0);

                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], false);
                if (Cue != null)
                {
                    Cue.UpdatePosition = true;
                    Cue.StaticPosition = true;
                    Cue.Position = Position;
                    Cue.SoundDoneCallback = Callback;

                    // Calculate volume based of distance
                    float fDistance;

                    // Falloff
                    fDistance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - Position).Length();
                    if (fDistance < c_MinDistanceForSound)
                    {
                        fDistance = c_MinDistanceForSound;
                    }
                    if (fDistance > c_MaxDistanceForSound)
                    {
                        fDistance = c_MaxDistanceForSound;
                    }

                    Cue.PlayingCue.Volume = 1f - ((fDistance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound));

                    // Panning
                    fDistance = Math.Abs(m_AudioListener.Position.X - Position.X);
                    if (fDistance < c_MinDistanceForPan)
                    {
                        fDistance = c_MinDistanceForPan;
                    }

                    if (fDistance > c_MaxDistanceForPan)
                    {
                        fDistance = c_MaxDistanceForPan;
                    }

                    Cue.PlayingCue.Pan = (fDistance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
                    if (Position.X < m_AudioListener.Position.X)
                    {
                        Cue.PlayingCue.Pan *= -1;
                    }

                    ReturnCue = Cue.PlayingCue;
                    Cue.PlayingCue.Play();

                }
            }

            return ReturnCue;
        }

        // Does not return an instance
        public void PlayCue(SFX SFXType, Vector2 Position, float Volume, ISoundDoneCallback Callback)
        {
            // Scales the falloff by Volume and returns nothing, so the callback is the caller's
            // only link to the sound.
            lock (this)
            {

                // Set up emitter
                m_PlayCueEmitter.Forward = new Vector3(0, 0, 1);
                m_PlayCueEmitter.Position = new Vector3(Position, 0);
                m_PlayCueEmitter.Up = new Vector3(0, 1, 0);

                PlayingAudioCue Cue = GetCue(m_LoadedSFX[(int)SFXType], false);
                if (Cue != null)
                {
                    Cue.UpdatePosition = true;
                    Cue.StaticPosition = true;
                    Cue.Position = Position;
                    Cue.SoundDoneCallback = Callback;

                    // Calculate volume based of distance
                    float fDistance;

                    // Falloff
                    fDistance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - Position).Length();
                    if (fDistance < c_MinDistanceForSound)
                    {
                        fDistance = c_MinDistanceForSound;
                    }
                    if (fDistance > c_MaxDistanceForSound)
                    {
                        fDistance = c_MaxDistanceForSound;
                    }

                    Cue.PlayingCue.Volume = Volume * (1f - ((fDistance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound)));

                    // Panning
                    fDistance = Math.Abs(m_AudioListener.Position.X - Position.X);
                    if (fDistance < c_MinDistanceForPan)
                    {
                        fDistance = c_MinDistanceForPan;
                    }

                    if (fDistance > c_MaxDistanceForPan)
                    {
                        fDistance = c_MaxDistanceForPan;
                    }

                    Cue.PlayingCue.Pan = (fDistance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
                    if (Position.X < m_AudioListener.Position.X)
                    {
                        Cue.PlayingCue.Pan *= -1;
                    }

                    Cue.PlayingCue.Play();
                }
            }
        }

        // Returns an audio cue that is not playing and can be used
        PlayingAudioCue GetCue(SoundEffect soundEffect, bool LimitInstances)
        {
            // Picks a slot in three steps. When limiting, it refuses a duplicate start in this
            // Update. Next it reuses a stopped and reset slot of the same effect. Otherwise it
            // grows the pool, or at 300 slots rebuilds any stopped and reset slot for this effect.
            // Null means every slot is busy, and the sound is not played.
            int SFXCount = m_PlayingSFX.Count;

            // Dont play the same sound again if it was already started this frame
            if (LimitInstances)
            {
                // A match needs the same effect, still playing, stamped with this Update's time; a
                // sound started in an earlier Update never blocks a new start.
                for (int i = 0; i < SFXCount; i++)
                {
                    PlayingAudioCue CurrCue = m_PlayingSFX[i];

                    if (CurrCue.Effect == soundEffect &&
                        (CurrCue.PlayingCue.State == SoundState.Playing) &&
                        CurrCue.PlayTime == m_LastGameTime)
                    {
                        return null;
                    }
                }
            }

            // Find a cue thats not playing and the same effect
            for (int i = 0; i < SFXCount; i++)
            {
                PlayingAudioCue CurrCue = m_PlayingSFX[i];

                if (CurrCue.Effect == soundEffect &&
                    CurrCue.PlayingCue.State == SoundState.Stopped && !CurrCue.NeedsReset)
                {
                    // Reusing counts as a new play time, and the volume and pan a positional
                    // play left on the instance go back to full and centred.
                    CurrCue.PlayTime = m_LastGameTime;
                    CurrCue.PlayingCue.Volume = 1f;
                    CurrCue.PlayingCue.Pan = 0f;
                    // Marked so that no other request takes the slot before Update has seen this
                    // play finish.
                    CurrCue.NeedsReset = true;
                    return  CurrCue;
                }
            }

            // Create new cues
            if (SFXCount < c_MaxPlayingSFX)
            {
                // The pool only grows while below c_MaxPlayingSFX; each new slot gets a fresh
                // instance of the effect.
                PlayingAudioCue NewCue = new PlayingAudioCue();
                NewCue.Reset();
                NewCue.PlayTime = m_LastGameTime;
                NewCue.Effect = soundEffect;
                NewCue.PlayingCue = soundEffect.CreateInstance();
                m_PlayingSFX.Add(NewCue);
                NewCue.NeedsReset = true;
                return NewCue;
            }
            else
            {
                // Reuse an old cue
                for (int i = 0; i < SFXCount; i++)
                {
                    PlayingAudioCue CurrCue = m_PlayingSFX[i];

                    // At the cap, any stopped and reset slot is taken even if it held another
                    // effect; its old instance is disposed and a new one is made for this effect.
                    if (CurrCue.PlayingCue.State == SoundState.Stopped && !CurrCue.NeedsReset)
                    {
                        CurrCue.Effect = soundEffect;
                        CurrCue.PlayingCue.Dispose();
                        CurrCue.PlayingCue = soundEffect.CreateInstance();
                        CurrCue.NeedsReset = true;
                        CurrCue.PlayTime = m_LastGameTime;
                        return CurrCue;
                    }
                }
            }

            // Reached when the pool is full and no slot is free.
            return null;
        }

        /// <summary>
        /// Sets the global SoundEffect master volume, which applies to all SoundEffect playback;
        /// music goes through the Music category instead.
        /// </summary>
        public void SFXVolChanged(float Volume)
        {
            SoundEffect.MasterVolume = Volume;
        }

        /// <summary>
        /// Stores Volume as the base music volume, then sends the category the faded value. Outside
        /// a fade the timer is 0, so the two values are equal.
        /// </summary>
        public void MusicVolChanged(float Volume)
        {
            m_MusicVolume = Volume;

            Volume = MathHelper.Lerp(m_MusicVolume, 0f, m_FadeOutTimer);

            m_AudioEngine.GetCategory("Music").SetVolume(Volume);
        }

        /// <summary>
        /// Ignores the name of the track already playing. Otherwise it cancels any fade, stops
        /// every Music cue at once and starts the named cue from the music sound bank at the stored
        /// volume.
        /// </summary>
        public void PlayMusic(string Name)
        {
            if (m_CurrentMusic != Name)
            {
                m_FadingMusicOut = false;
                m_FadeOutTimer = 0f;
                m_NextMusicTrack = null;

                m_AudioEngine.GetCategory("Music").Stop(AudioStopOptions.Immediate);
                MusicVolChanged(m_MusicVolume);
                // Each call takes a new cue from the bank; the previous one was stopped along with
                // the category above.
                m_MusicCue = m_MusicSoundBank.GetCue(Name);
                m_MusicCue.Play();
                m_CurrentMusic = Name;
            }
        }

        /// <summary>
        /// Starts or retargets the fade without resetting the timer, so a second call mid-fade
        /// keeps the progress made so far; a null NextTrack ends in StopMusic.
        /// </summary>
        public void FadeMusicOut(string NextTrack)
        {
            m_FadingMusicOut = true;
            m_NextMusicTrack = NextTrack;
        }

        /// <summary>
        /// Applies the same falloff and pan to any instance without taking the lock, for callers
        /// moving a sound they got from PlayCue. The result is not scaled by a caller volume.
        /// </summary>
        public void SetSFXPosition(SoundEffectInstance Effect, Vector2 Pos)
        {
            // Calculate volume based of distance
            float fDistance;

            // Falloff
            fDistance = (new Vector2(m_AudioListener.Position.X, m_AudioListener.Position.Y) - Pos).Length();
            if (fDistance < c_MinDistanceForSound)
            {
                fDistance = c_MinDistanceForSound;
            }
            if (fDistance > c_MaxDistanceForSound)
            {
                fDistance = c_MaxDistanceForSound;
            }

            Effect.Volume = 1f - ((fDistance - c_MinDistanceForSound) / (c_MaxDistanceForSound - c_MinDistanceForSound));

            // Panning
            fDistance = Math.Abs(m_AudioListener.Position.X - Pos.X);
            if (fDistance < c_MinDistanceForPan)
            {
                fDistance = c_MinDistanceForPan;
            }

            if (fDistance > c_MaxDistanceForPan)
            {
                fDistance = c_MaxDistanceForPan;
            }

            float Pan = (fDistance - c_MinDistanceForPan) / (c_MaxDistanceForPan - c_MinDistanceForPan);
            if (Pos.X < m_AudioListener.Position.X)
            {
                Pan *= -1;
            }

            Effect.Pan = Pan;
        }

        /// <summary>
        /// Stops every cue in the Default category at once, then plays the named cue from the music
        /// sound bank and keeps it in m_CurrentVO.
        /// </summary>
        public void PlayVoiceOver(string Name)
        {
            m_AudioEngine.GetCategory("Default").Stop(AudioStopOptions.Immediate);
            m_CurrentVO = m_MusicSoundBank.GetCue(Name);
            m_CurrentVO.Play();
        }

        /// <summary>
        /// Stops all Music cues and clears the fade, the pending track and the current name, so
        /// PlayMusic will start any track next, even the same one.
        /// </summary>
        internal void StopMusic()
        {
            m_AudioEngine.GetCategory("Music").Stop(AudioStopOptions.Immediate);
            m_FadeOutTimer = 0f;
            m_FadingMusicOut = false;
            m_NextMusicTrack = null;
            m_CurrentMusic = null;
            m_MusicCue = null;
        }

        /// <summary>
        /// Only stops and drops a voice-over that is still active; a finished one stays referenced.
        /// </summary>
        internal void StopVoiceOver()
        {
            if (m_CurrentVO != null)
            {
                if (m_CurrentVO.IsPlaying || m_CurrentVO.IsPreparing || m_CurrentVO.IsPrepared)
                {
                    m_CurrentVO.Stop(AudioStopOptions.Immediate);
                    m_CurrentVO.Dispose();
                    m_CurrentVO = null;
                }
            }
        }

        /// <summary>
        /// A cue that is still preparing or prepared counts as playing.
        /// </summary>
        internal bool IsVoiceOverPlaying()
        {
            return m_CurrentVO != null && (m_CurrentVO.IsPlaying || m_CurrentVO.IsPreparing || m_CurrentVO.IsPrepared);
        }

        /// <summary>
        /// A cue that is still preparing or prepared counts as playing.
        /// </summary>
        internal bool IsMusicPlaying()
        {
            return m_MusicCue != null && (m_MusicCue.IsPlaying || m_MusicCue.IsPreparing || m_MusicCue.IsPrepared);
        }

        /// <summary>
        /// The order must match the SFX enum exactly, because the enum value is the list index.
        /// Adding a sound means adding its enum value and its load at the same position.
        /// </summary>
        private void LoadSFX()
        {
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Censored_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Connect"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Explosion_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_03"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_04"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_05"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_06"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_07"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_08"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_09"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_11"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_12"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_13"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_14"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_15"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_16"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_17"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_bear"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_Coconut"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_Crab"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_ice"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_log"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Impact_log_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Lift-old1"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Lift"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_attack_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_attack_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_attack_03"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_flung_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_flung_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_Groan_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_Groan_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_Groan_03"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_Groan_04"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_OS_pop_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_portalpop_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_slice_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_slice_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_slice_03"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_slice_04"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_slice_05"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_03"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_04"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_05"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_06"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Monster_squash_07"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Moster_spawn"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Lanvavik_machine_ambient"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Spear_throw_01"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Spear_throw_02"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Spring"));
            
            
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Button_click"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Computer_use"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Laser1"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Laser2"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\LanvaVik_Impact"));

            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Hey"));
            // These five assets sit at BonusKill2 through HardKill in the enum; their position,
            // not their names, binds them.
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Points_2_ouch"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Points_3_yeah"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Points_4_awsome"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Points_5_mantastic"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Points_hard_ooo"));
            m_LoadedSFX.Add(Game.Content.Load<SoundEffect>("Sounds\\Highscore"));

        }
    }
}
