/*
 * Tutorial variant of the base game. Awake first resets and saves a tutorial profile, starts the
 * primary tutorial and queues the first tutorial dungeon, and only then runs base initialization.
 * The fade callbacks are rerouted so each fade-out reports a tutorial milestone before the intro
 * or floor starts. Pause setters and typed accessors let the tutorial UI and logic drive the game.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class MightyTutorialGame : MightyBaseGame
    {
        [Header("Tutorial params")]
        [SerializeField]
        GameObject m_tutorialProfileData;

        MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; } }

        /// <summary>
        /// Everything but the tutorial skill runs before base.Awake so the profile and level to load
        /// are ready when base initialization reads them.
        /// </summary>
        protected override void Awake()
        {
            MightyBaseGame currentGame1 = SingletonMonoBehaviour<MightyBaseGame>.Instance;
            currentGame1.GetInstanceID();

            MightyCardData currentGame2 = SingletonMonoBehaviour<MightyCardData>.Instance;
            currentGame2.GetInstanceID();

            var tutorialManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;

            // Init player data
            MightyGlobalData gData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
            // Replacing the profile with m_tutorialProfileData makes each tutorial run start from
            // the same data, and saving persists that state before the tutorial begins.
            gData.ResetPlayerProfile(m_tutorialProfileData);
            gData.PlayerProfile.TutorialProgression.m_areTutorialsAllowed = true;
            SaveManager.Instance.Save(gData.PlayerProfile);
            tutorialManager.StartPrimaryTutorial();

            // Configure level data
            MightyTutorialsData data = tutorialManager.TutorialsData;
            // Tutorial mode, with the castle and quest index of the first primary dungeon at
            // normal difficulty; the castle is also unlocked in the profile that was just reset.
            gData.SetLevelToLoad(new LevelDescriptor(GameModes.Tutorial, data.Primary_FirstDungeon.Castle, data.Primary_FirstDungeon.QuestIndex, StoryCastleDifficulty.NORMAL));
            gData.PlayerProfile.UnlockStoryCastle( data.Primary_FirstDungeon.Castle );
            base.Awake();

            // The skill needs the game system created there; the player, built from the profile at
            // Start, then holds it.
            (SingletonMonoBehaviour<WelroLorSystem>.Instance as MightyTutorialGameSystem).InitializeTutorialSkill();
        }

        protected override void InitializeFadeData()
        {
            base.InitializeFadeData();
            // The initial load's fade-out leads into the tutorial introduction, and each floor
            // load's fade-out leads into StartFloor; both report a milestone to the watcher first.
            m_initialLoadFadeData.startFadeOutCallback = StartTutorialIntroduction;
            m_loadFloorFadeData.startFadeOutCallback = StartFloor;
        }

        public void ResumeGame_Custom()
        {
            // Only flips the pause flag, with no pause screen, so tutorial steps can freeze and
            // resume the game behind their own overlays.
            m_isPaused = false;
        }

        public void PauseGame_Custom()
        {
            m_isPaused = true;
        }

        public void StartTutorialIntroduction()
        {
            // The milestone is reported first, and then the intro ends at once, moving on to the
            // initial floor intro.
            TutorialWatcherComponent.OnTutorialMilestoneReached();
            StopTutorialIntroduction();
        }

        public void StartFloor()
        {
            TutorialWatcherComponent.OnTutorialMilestoneReached();
            StartFloorIntro();
        }

        public void StopTutorialIntroduction()
        {
            StartInitialFloorIntro();
        }

        public void RefreshSkillButtons()
        {
            MightyTutorialUIManager.RefreshSkillButtons();
        }

        /// <summary>
        /// Both casts yield null when the UI or mode logic is not the tutorial type.
        /// </summary>
        public MightyTutorialUIManager MightyTutorialUIManager { get { return m_UI as MightyTutorialUIManager; } }

        public TutorialModeLogic TutorialModeLogic { get { return GameModeFSM as TutorialModeLogic; } }
    }
}
