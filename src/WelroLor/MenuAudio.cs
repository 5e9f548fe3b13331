/*
 * Plays menu music and button sounds from AudioSources assigned in the inspector. Music runs
 * through a small state machine: PlayMainMusic enters a state that starts the intro or fades back
 * to it, the intro fades into the loop source half a second before it ends, and StopMainMusic
 * stops the current source and returns to None. Each fade is a linear half-second crossfade
 * advanced by Update. A button sound is not restarted while it is still playing.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public class MenuAudio : SingletonMonoBehaviour<MenuAudio>
    {
        public AudioSource IntroAudioSource { get { return m_IntroAudioSource; } }
        public AudioSource LoopAudioSource { get { return m_LoopAudioSource; } }
        [SerializeField]
        private AudioSource m_IntroAudioSource;
        [SerializeField]
        private AudioSource m_LoopAudioSource;
        [SerializeField]
        private AudioSource m_ButtonReleasedAudioSource;
        [SerializeField]
        private AudioSource m_ButtonReleasedDisabledAudioSource;
        [SerializeField]
        private AudioSource m_BackButtonReleasedAudioSource;

        /// <summary>
        /// PlayMain and StopMain act as triggers: their enter handlers switch to another state
        /// straight away.
        /// </summary>
        protected enum MenuMusicStates
        {
            None,
            PlayMain,
            PlayingMainIntro,
            Transition,
            StopMain
        }

        protected MenuMusicFSM FSM;
        /// <summary>
        /// Works like the dungeon music machine, but on AudioSources, and it starts the incoming
        /// source when the fade begins.
        /// </summary>
        protected sealed class MenuMusicFSM : FlexibleFSM
        {
            private MenuAudio m_MenuAudio;

            private MenuMusicFSM()
            {
                throw new System.Exception("use the ctor with arguments instead!");
            }
            public MenuMusicFSM(MenuAudio menuAudio)
            {
                m_MenuAudio = menuAudio;

                CreateStatesFromEnum(typeof(MenuMusicStates));
                InitialState = (int)MenuMusicStates.None;
            }

            /// <summary>
            /// Audible source outside fades; null during a fade and after a stop.
            /// </summary>
            private AudioSource m_Current;
            private AudioSource m_TransitionOut;
            private AudioSource m_TransitionIn;
            private float m_TransitionOutVolumeBackup = 1.0f;
            private float m_TransitionInVolumeBackup = 1.0f;
            private float m_TransitionTimer;
            private float m_TransitionDuration = 0.5f;

            /// <summary>
            /// Three cases: with nothing playing the intro starts at full volume, with the intro
            /// current it keeps running, and anything else fades back to a restarted intro.
            /// </summary>
            private void OnEnterPlayMain()
            {
                if (m_Current == null)
                {
                    m_Current = m_MenuAudio.IntroAudioSource;
                    m_Current.volume = 1.0f;
                    m_Current.Play();

                    SetState((int)MenuMusicStates.PlayingMainIntro);
                }
                else if (m_Current == m_MenuAudio.IntroAudioSource)
                {
                    // The intro is already playing, so it simply carries on.
                    SetState((int)MenuMusicStates.PlayingMainIntro);
                }
                else
                {
                    m_TransitionOut = m_Current;
                    m_TransitionIn = m_MenuAudio.IntroAudioSource;
                    SetState((int)MenuMusicStates.Transition);
                }
            }
            private void OnUpdatePlayingMainIntro()
            {
                // Uses clip length minus playback position; for a 20 s intro the fade to the loop
                // starts once time passes 19.5 s.
                if (m_Current.clip.length - m_Current.time < m_TransitionDuration)
                {
                    m_TransitionOut = m_Current;
                    m_TransitionIn = m_MenuAudio.LoopAudioSource;
                    SetState((int)MenuMusicStates.Transition);
                }
            }
            private void OnEnterTransition()
            {
                m_Current = null;
                m_TransitionTimer = 0.0f;

                m_TransitionOutVolumeBackup = m_TransitionOut.volume;
                m_TransitionInVolumeBackup = m_TransitionIn.volume;
                m_TransitionIn.volume = 0.0f;
                // Play restarts the incoming source from its beginning at zero volume, so it fades
                // in from the top.
                m_TransitionIn.Play();
            }
            private void OnUpdateTransition()
            {
                // The clamp lets progress reach exactly 1.0.
                m_TransitionTimer = Mathf.Min(m_TransitionDuration, m_TransitionTimer + TimeManager.GameDeltaTime);

                float progress = m_TransitionTimer / m_TransitionDuration;
                m_TransitionIn.volume = Mathf.Lerp(0.0f, m_TransitionInVolumeBackup, progress);
                m_TransitionOut.volume = Mathf.Lerp(0.0f, m_TransitionOutVolumeBackup, 1.0f - progress);
                // Only a fade to the intro leaves Transition; a fade to the loop stays in
                // Transition at full progress, with the loop playing and m_Current still null.
                if (ExtendedMath.FloatEquals(progress, 1.0f) && m_TransitionIn == m_MenuAudio.IntroAudioSource)
                    SetState((int)MenuMusicStates.PlayingMainIntro);
            }
            /// <summary>
            /// Restores both volumes so each source plays at its normal level next time, and stops
            /// the source that faded out.
            /// </summary>
            private void OnLeaveTransition()
            {
                m_Current = m_TransitionIn;
                m_TransitionIn.volume = m_TransitionInVolumeBackup;
                m_TransitionOut.volume = m_TransitionOutVolumeBackup;
                m_TransitionOut.Stop();

                m_TransitionIn = null;
                m_TransitionOut = null;
            }

            /// <summary>
            /// Stops only m_Current, then drops to None, so the state never stays StopMain.
            /// </summary>
            private void OnEnterStopMain()
            {
                if (m_Current != null)
                {
                    m_Current.Stop();
                    m_Current = null;
                }

                SetState((int)MenuMusicStates.None);
            }
        }

        private void Awake()
        {
            FSM = new MenuMusicFSM(this);
        }
        public void PlayMainMusic()
        {
            // OnEnterPlayMain decides which state the music actually ends up in.
            FSM.SetState((int)MenuMusicStates.PlayMain);
        }
        public void StopMainMusic()
        {
            FSM.SetState((int)MenuMusicStates.StopMain);
        }
        /// <summary>
        /// A disabled button has its own sound; either sound is ignored while still playing, so
        /// rapid presses do not restart it.
        /// </summary>
        public void PlayButtonReleased(bool isButtonDisabled = false)
        {
            AudioSource s = m_ButtonReleasedAudioSource;
            if (isButtonDisabled)
                s = m_ButtonReleasedDisabledAudioSource;

            if (s.isPlaying)
                return;
            s.Play();
        }

        public void PlayBackButtonReleased()
        {
            if (m_BackButtonReleasedAudioSource.isPlaying)
                return;
            m_BackButtonReleasedAudioSource.Play();
        }

        /// <summary>
        /// Advances fades and the intro-end check each frame.
        /// </summary>
        private void Update()
        {
            FSM.ManualUpdate();
        }
    }
}
