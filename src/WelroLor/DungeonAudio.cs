/*
 * Drives in-level music and death sounds. A nested state machine crossfades between the main
 * intro, the main loop and boss music over half a second, and moves from the intro to the loop on
 * its own as the intro nears its end. Setup order matters: Awake builds the state machine and
 * audio component, SetPresetSoundData must come before Initialize and
 * RegisterAudioReverbComponent, and Initialize must run before any music is played. Each Update
 * advances the music state machine and then the registered reverb component.
 */
using Rendavio;
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
    public class DungeonAudio : MonoBehaviourExtended, ISoundPlayerProvider
    {
        /// <summary>
        /// Created in Awake on this transform; boss music is started through it.
        /// </summary>
        private AudioComponent m_AudioComponent;

        [SerializeField]
        private SoundData m_BossMusic;
        [SerializeField]
        private SoundData m_PlayerDeath;
        [SerializeField]
        private SoundData m_DefaultDeath;

        /// <summary>
        /// Set by SetPresetSoundData; Initialize and RegisterAudioReverbComponent both read it, so
        /// it must be set before either runs.
        /// </summary>
        private PresetSoundData m_PresetSoundData;
        /// <summary>
        /// Null until a reverb component registers itself; Update calls it every frame, so
        /// registration has to happen before the first Update.
        /// </summary>
        private DungeonAudioReverbComponent m_DungeonAudioReverbComponent;

        /// <summary>
        /// Long-lived intro and loop players built once in Initialize and reused for every play,
        /// which is why fades restore their volumes afterwards.
        /// </summary>
        private SoundPlayer m_PersistentPlayer_MusicIntro;
        private SoundPlayer m_PersistentPlayer_MusicLoop;

        /// <summary>
        /// Main intro and main loop are separate states because only the intro is watched for its
        /// end; Transition holds a fade whose target is kept in m_TransitionInState.
        /// </summary>
        protected enum DungeonMusicStates
        {
            None,
            PlayingMainIntro,
            PlayingMainLoop,
            PlayingBossLoop,
            Transition
        }
        protected DungeonMusicFSM FSM;
        /// <summary>
        /// Decides which player is audible and fades between them; outside calls arrive only
        /// through PlayMain and PlayBoss, and frames advance through DungeonAudio.Update calling
        /// ManualUpdate.
        /// </summary>
        protected sealed class DungeonMusicFSM : FlexibleFSM
        {
            private DungeonAudio m_DungeonAudio;

            /// <summary>
            /// Throws, so the machine cannot be built without the DungeonAudio whose players it
            /// controls.
            /// </summary>
            private DungeonMusicFSM()
            {
                throw new Exception("use the ctor with arguments instead!");
            }
            public DungeonMusicFSM(DungeonAudio dungeonAudio)
            {
                m_DungeonAudio = dungeonAudio;

                // States come from DungeonMusicStates, so the ints passed to SetState and read
                // from State are that enum's values.
                CreateStatesFromEnum(typeof(DungeonMusicStates));
                InitialState = (int)DungeonMusicStates.None;
            }

            /// <summary>
            /// m_Current is the one audible player outside a fade; during a fade it is null and the
            /// out/in pair below is used instead.
            /// </summary>
            private SoundPlayer m_Current;
            private SoundPlayer m_TransitionOut;
            private SoundPlayer m_TransitionIn;
            /// <summary>
            /// State entered when the running fade finishes, or None when no fade is pending.
            /// </summary>
            private DungeonMusicStates m_TransitionInState;

            /// <summary>
            /// Volumes the two players had when the fade began; the fade ramps toward them and
            /// OnLeaveTransition writes them back.
            /// </summary>
            private float m_TransitionOutVolumeBackup = 1.0f;
            private float m_TransitionInVolumeBackup = 1.0f;
            private float m_TransitionTimer;
            /// <summary>
            /// Length of every fade in seconds, and also how close to its end the intro must get
            /// before the loop takes over.
            /// </summary>
            private float m_TransitionDuration = 0.5f;

            public void PlayMain()
            {
                // Leaving an unfinished fade first lets OnLeaveTransition complete it at once, so
                // m_Current becomes the incoming player before the intro is started.
                if (State == (int)DungeonMusicStates.Transition)
                    SetState((int)m_TransitionInState);
                // First start: there is nothing to fade from, so the intro starts straight away at
                // full volume.
                if (m_Current == null)
                {
                    m_Current = m_DungeonAudio.m_PersistentPlayer_MusicIntro;
                    m_Current.Play();
                    m_Current.Volume = 1.0f;

                    SetState((int)DungeonMusicStates.PlayingMainIntro);
                }
                else
                {
                    // Otherwise fade from whatever is playing into a restarted intro.
                    m_TransitionOut = m_Current;
                    m_TransitionIn = m_DungeonAudio.m_PersistentPlayer_MusicIntro;
                    m_TransitionIn.Play();
                    m_TransitionInState = DungeonMusicStates.PlayingMainIntro;
                    SetState((int)DungeonMusicStates.Transition);
                }
            }
            public void PlayBoss()
            {
                if (State == (int)DungeonMusicStates.Transition)
                    SetState((int)m_TransitionInState);
                if (m_Current == null)
                {
                    // Nothing playing: boss music starts at full volume on this object's
                    // AudioComponent, with no fade.
                    m_Current = m_DungeonAudio.m_AudioComponent.Play(m_DungeonAudio.m_BossMusic);
                    m_Current.Volume = 1.0f;
                }
                else
                {
                    m_TransitionOut = m_Current;
                    m_TransitionIn = m_DungeonAudio.m_AudioComponent.Play(m_DungeonAudio.m_BossMusic);
                    // If this boss player is aborted, AbortBossMusic falls back to the main music.
                    m_TransitionIn.SetAbortionCallback(AbortBossMusic);
                    m_TransitionInState = DungeonMusicStates.PlayingBossLoop;
                    SetState((int)DungeonMusicStates.Transition);
                }
            }

            private bool IsMainPlaying()
            {
                return (State == (int)DungeonMusicStates.PlayingMainIntro || State == (int)DungeonMusicStates.PlayingMainLoop || // is playing...
                    m_TransitionInState == DungeonMusicStates.PlayingMainIntro || m_TransitionInState == DungeonMusicStates.PlayingMainLoop); // is about to...
            }
            private bool IsBossLoopPlaying()
            {
                return (State == (int)DungeonMusicStates.PlayingBossLoop || // is playing...
                    m_TransitionInState == DungeonMusicStates.PlayingBossLoop); // is about to...
            }

            /// <summary>
            /// Called with the aborted boss player. If boss music was still fading in, the fade is
            /// dropped into None; otherwise the boss music is current and is simply forgotten.
            /// Either way m_Current ends null, so PlayMain restarts the intro directly at full
            /// volume.
            /// </summary>
            private void AbortBossMusic(SoundPlayer soundPlayer)
            {
                if (m_TransitionInState == DungeonMusicStates.PlayingBossLoop)
                    AbortTransition();
                else
                    m_Current = null;

                PlayMain();
            }
            /// <summary>
            /// Clearing m_TransitionIn before leaving Transition makes OnLeaveTransition set
            /// m_Current to null and only restore and stop the outgoing player.
            /// </summary>
            private void AbortTransition()
            {
                if (State == (int)DungeonMusicStates.Transition)
                {
                    m_TransitionIn = null;
                    m_TransitionIn = null;

                    SetState((int)DungeonMusicStates.None);
                }
            }

            private void OnUpdatePlayingMainIntro()
            {
                // Example: a 30 s intro at 29.6 s has 0.4 s left, under the 0.5 s fade, so the
                // loop starts and fades in over the intro's last moments.
                if (m_Current.Duration - m_Current.Time < m_TransitionDuration)
                {
                    m_TransitionOut = m_Current;
                    m_TransitionIn = m_DungeonAudio.m_PersistentPlayer_MusicLoop;
                    m_TransitionIn.Play();
                    m_TransitionInState = DungeonMusicStates.PlayingMainLoop;
                    SetState((int)DungeonMusicStates.Transition);
                }
            }

            private void OnEnterTransition()
            {
                // m_Current stays null for the whole fade; OnLeaveTransition sets it to the
                // incoming player.
                m_Current = null;
                m_TransitionTimer = 0.0f;

                m_TransitionOutVolumeBackup = m_TransitionOut.Volume;
                m_TransitionInVolumeBackup = m_TransitionIn.Volume;
                // The incoming player starts silent, and its backed-up volume is the level it
                // fades up to.
                m_TransitionIn.Volume = 0.0f;
            }
            private void OnUpdateTransition()
            {
                // Clamping the timer to the duration makes progress land exactly on 1.0; with 0.2
                // s frames progress runs 0.4, 0.8, 1.0.
                m_TransitionTimer = Mathf.Min(m_TransitionDuration, m_TransitionTimer + TimeManager.GameDeltaTime);

                float progress = m_TransitionTimer / m_TransitionDuration;

                m_TransitionIn.Volume = Mathf.Lerp(0.0f, m_TransitionInVolumeBackup, progress);
                // Linear crossfade: at progress 0.25 the incoming player is at a quarter of its
                // backed-up volume and the outgoing one at three quarters.
                m_TransitionOut.Volume = Mathf.Lerp(0.0f, m_TransitionOutVolumeBackup, 1.0f - progress);
                // At full progress the machine moves to the stored target, which runs
                // OnLeaveTransition.
                if (ExtendedMath.FloatEquals(progress, 1.0f) && m_TransitionInState != DungeonMusicStates.Transition)
                    SetState((int)m_TransitionInState);
            }
            private void OnLeaveTransition()
            {
                m_Current = m_TransitionIn;
                // The checks cover AbortTransition, which clears the incoming player before
                // leaving.
                if (m_TransitionIn)
                    m_TransitionIn.Volume = m_TransitionInVolumeBackup;
                if (m_TransitionOut)
                {
                    // Restoring the volume before stopping means a persistent player starts at its
                    // normal level the next time it is played.
                    m_TransitionOut.Volume = m_TransitionOutVolumeBackup;
                    m_TransitionOut.Stop();
                }

                m_TransitionIn = null;
                m_TransitionOut = null;
                // Resetting the target keeps a stale value out of later PlayMain and
                // AbortBossMusic decisions.
                m_TransitionInState = DungeonMusicStates.None;
            }
        }

        /// <summary>
        /// Builds the state machine and AudioComponent before any other method here can use them.
        /// </summary>
        private void Awake()
        {
            FSM = new DungeonMusicFSM(this);
            m_AudioComponent = new AudioComponent(transform);
        }
        public void SetPresetSoundData(PresetSoundData presetSoundData)
        {
            m_PresetSoundData = presetSoundData;
        }
        public void Initialize()
        {
            MightyDataManager mightyDataManager = SingletonMonoBehaviour<MightyDataManager>.Instance;
            // Makes sure pools exist for the single and random sound player prefabs before the
            // persistent players are created.
            MightyPoolManager._CreatePoolIfNeeded(mightyDataManager.PoolableSoundPlayerSingle, null, PoolEmptyStrategy.Extend_Double, 10);
            MightyPoolManager._CreatePoolIfNeeded(mightyDataManager.PoolableSoundPlayerRandom, null, PoolEmptyStrategy.Extend_Double, 10);

            // Each persistent player is built from its SoundData's player settings, passing this
            // object, then attached to this transform.
            m_PersistentPlayer_MusicIntro = m_PresetSoundData.MusicIntro.m_SoundPlayerData.GetInstance(m_PresetSoundData.MusicIntro, this);
            m_PersistentPlayer_MusicIntro.Attach(transform);
            m_PersistentPlayer_MusicLoop = m_PresetSoundData.MusicLoop.m_SoundPlayerData.GetInstance(m_PresetSoundData.MusicLoop, this);
            m_PersistentPlayer_MusicLoop.Attach(transform);
        }
        public void RegisterAudioReverbComponent(DungeonAudioReverbComponent dungeonAudioReverbComponent)
        {
            m_DungeonAudioReverbComponent = dungeonAudioReverbComponent;
            // Hands the preset's room reverb table to the component, which stores it slot by slot.
            m_DungeonAudioReverbComponent.SetRoomAudioInfo(m_PresetSoundData.RoomAudioInfo);
        }

        public void PlayMainMusic() { FSM.PlayMain(); }
        public void PlayBossMusic() { FSM.PlayBoss(); }
        /// <summary>
        /// The sound is played through the dying character's own AudioComponent, not this object's.
        /// </summary>
        public void PlayPlayerDeath(HumanGamePlayer humanGamePlayer)
        {
            AudioComponent playerAudioComponent = humanGamePlayer.GetAudioComponent();
            playerAudioComponent.Play(m_PlayerDeath);
            playerAudioComponent.Detach(m_PlayerDeath);
        }
        public void PlayDefaultDeath(GameCharacter gameCharacter)
        {
            AudioComponent gameCharacterAudioComponent = gameCharacter.GetAudioComponent();
            gameCharacterAudioComponent.Play(m_DefaultDeath);
            gameCharacterAudioComponent.Detach(m_DefaultDeath);
        }

        /// <summary>
        /// Music runs before reverb each frame; the reverb call needs a registered component.
        /// </summary>
        private void Update()
        {
            FSM.ManualUpdate();
            m_DungeonAudioReverbComponent.ManualUpdate();
        }

        /// <summary>
        /// Every call instantiates a new copy of the single-sound prefab and returns its
        /// SoundPlayerSingle component, or null if the prefab has none.
        /// </summary>
        public SoundPlayerSingle GetSoundPlayerInstance_Single()
        {
            GameObject soundPlayerGO = GameObject.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.PoolableSoundPlayerSingle);
            SoundPlayerSingle soundComponent = soundPlayerGO.GetComponent<SoundPlayerSingle>();
            return soundComponent;
        }
        /// <summary>
        /// Same as above for the random-sound prefab and its SoundPlayerRandom component.
        /// </summary>
        public SoundPlayerRandom GetSoundPlayerInstance_Random()
        {
            GameObject soundPlayerGO = GameObject.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.PoolableSoundPlayerRandom);
            SoundPlayerRandom soundComponent = soundPlayerGO.GetComponent<SoundPlayerRandom>();
            return soundComponent;
        }
    }
}
