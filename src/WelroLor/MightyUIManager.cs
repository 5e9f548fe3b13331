/*
 * Base in-game UI controller. It turns game state changes into named messages for InGameUI, hands
 * fades to the global overlay, and routes pause, retry, home and revive buttons to the current
 * game singleton. Revive pricing takes the objective manager's death count minus one as the
 * revives used, uses it to index the story system's revive packs, and checks and spends hard
 * currency before reviving.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class MightyUIManager : MonoBehaviourExtended
    {
        /// <summary>
        /// Names sent through InGameUI.SendUIMessage; each Show, Start or Hide method below sends
        /// exactly one of them.
        /// </summary>
        const string UI_MSG_PAUSE = "Pause";
        const string UI_MSG_GAME = "Game";
        const string UI_MSG_REVIVE = "Revive";
        const string UI_MSG_DEFAULT = "Default";
        const string UI_MSG_FLOORINTRO = "FloorIntro";
        const string UI_MSG_VICTORY = "Victory";

        protected InGameUI m_gameUI;

        [SerializeField]
        Canvas m_screenSizeCanvas;
        [SerializeField]
        Canvas m_inWorldUICanvas;

        PauseUI m_pauseUI;

        /// <summary>
        /// The pause and revive UIs register themselves from outside and stay null until then,
        /// which is why StartPause and StartRevive check them.
        /// </summary>
        IReviveUI m_reviveUI;

        MenuAudio m_menuAudio;

        DungeonIntroGUI m_dungeonIntro;

        FadeOverlay m_fadeOverlay { get { return SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay; } }
        public Canvas ScreenSizeCanvas { get { return m_screenSizeCanvas; } }
        public Canvas InWorldCanvas { get { return m_inWorldUICanvas; } }

        public void RegisterPauseUI(PauseUI ui)
        {
            m_pauseUI = ui;
        }

        public void RegisterReviveUI(IReviveUI ui)
        {
            m_reviveUI = ui;
        }

        public MenuAudio GameMenuAudio { get { return m_menuAudio; } }

        protected virtual void Awake()
        {
            m_gameUI = GetComponentInChildren<InGameUI>();
            // Includes inactive children, so a disabled dungeon intro is still found; it can still
            // be null, which SetDungeonFloor and SetDungeonName check for.
            m_dungeonIntro = GetComponentInChildren<DungeonIntroGUI>(true);
        }

        protected virtual void Start()
        {
            m_menuAudio = SingletonMonoBehaviour<MenuAudio>.Instance;
        }

        public void Initialize()
        {
            m_gameUI.Initialize();
        }

        public override void ManualUpdate()
        {
            m_gameUI.ManualUpdate();
        }

        public void SetDungeonFloor(int floorIndex)
        {
            if (m_dungeonIntro != null)
            {
                m_dungeonIntro.SetDungeonFloor(floorIndex);
            }
        }

        public void SetDungeonName(string name)
        {
            if (m_dungeonIntro != null)
            {
                m_dungeonIntro.SetDungeonName(name);
            }
        }

        public void HideGameUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_DEFAULT);
        }

        public void ShowVictoryUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_VICTORY);
        }

        public void StartFloorIntro()
        {
            m_gameUI.SendUIMessage(UI_MSG_FLOORINTRO);
        }

        public void ShowGameUI()
        {
            m_gameUI.SendUIMessage(UI_MSG_GAME);
        }

        public void ResetGameUI()
        {
            m_gameUI.ResetGUI();
        }

        public virtual void StartRevive()
        {
            m_gameUI.SendUIMessage(UI_MSG_REVIVE);
            if (m_reviveUI != null)
            {
                m_reviveUI.NotifyReviveEnter();
            }
        }

        public void StartPause()
        {
            m_gameUI.SendUIMessage(UI_MSG_PAUSE);
            if (m_pauseUI != null)
            {
                m_pauseUI.NotifyPauseEnter();
            }
        }

        public void StartFade(FadeData fadeData)
        {
            m_fadeOverlay.StartFade(fadeData);
        }

        #region Pause Functions

        public void PauseButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.StartPauseScreen();
        }

        public void ResumeButtonPressed()
        {
            GameMenuAudio.PlayBackButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.StopPauseScreen();
        }

        public void RetryButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.RetryLevel();
        }

        public void HomeButtonPressed()
        {
            // Makes the pause UI non-interactable before leaving, so further presses during the
            // exit are blocked; this expects a pause UI to be registered.
            m_pauseUI.SetInteractable(false);
            GameMenuAudio.PlayButtonReleased();
            SingletonMonoBehaviour<MightyBaseGame>.Instance.LeaveGame();
        }

        #endregion

        #region Revive Functions

        public virtual int GetReviveCount()
        {
            WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
            if (gameSystem != null)
            {
                StoryObjectiveManager objectiveManager = gameSystem.ObjectiveManager;
                // Revives used is deaths minus one; for example, one recorded death gives 0, so
                // the first pack prices the next revive. With no game system the result is
                // int.MaxValue.
                float nbDeaths = objectiveManager.TrackedValues[StoryTrackedValueType.Death];
                return (int)nbDeaths - 1;
            }
            else
            {
                return int.MaxValue;
            }
        }

        public int GetReviveLeft()
        {
            if (GetRevivePacks() != null)
            {
                // For example, with 3 packs and 1 revive used, 2 are left; with no game system the
                // result is int.MaxValue.
                return GetRevivePacks().Count - GetReviveCount();
            }
            return int.MaxValue;
        }

        System.Collections.Generic.List<EmptyShopPack> GetRevivePacks()
        {
            WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
            if (gameSystem != null)
            {
                // Only a story game system sells revive packs; any other has none.
                MightyStoryGameSystem storyGameSystem = gameSystem as MightyStoryGameSystem;
                // A non-story system gives an empty list rather than null, so it counts as having
                // no packs instead of as having no system.
                return storyGameSystem != null ? storyGameSystem.Revives : new System.Collections.Generic.List<EmptyShopPack>();
            }
            else
            {
                return null;
            }
        }

        public ShopPack GetRevivePack()
        {
            int reviveCount = GetReviveCount();

            System.Collections.Generic.List<EmptyShopPack> revives = GetRevivePacks();
            if (revives == null)
            {
                return null;
            }

            // When more revives are used than there are packs, the last pack's price is reused;
            // for example, 3 packs and 5 revives give index 2.
            if (revives.Count <= reviveCount)
            {
                reviveCount = revives.Count - 1;
            }

            return revives[reviveCount];
        }

        public bool IsInStandAloneScene()
        {
            // Scenes outside the normal flow allow reviving regardless of packs or currency.
            return !SingletonMonoBehaviour<MainProcess>.Instance.IsNormalFlow;
        }

        public bool CanRevive()
        {
            if (IsInStandAloneScene())
            {
                return true;
            }

            MightyResourcesPack resources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;

            // Once the revives used reach the number of packs, no further revive is allowed.
            if (GetReviveCount() >= GetRevivePacks().Count)
            {
                return false;
            }
            else
            {
                // A null pack means the revive is free.
                ShopPack shoptPack = GetRevivePack();
                if (shoptPack == null)
                {
                    return true;
                }
                ShopPackPrice firstPrice = shoptPack.GetFirstPrice();
                // Only the first price is checked, and only against hard currency.
                if (resources.HasEnoughtCurrency(MightyCurrencyType.Hard, (uint)firstPrice.Amount))
                {
                    return true;
                }
                return false;
            }
        }

        public void ReviveButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            if (CanRevive())
            {
                ShopPack shopPack = GetRevivePack();
                // Currency is spent only for a pack whose first price is positive, and only after
                // CanRevive passes; the game then revives the player.
                if (shopPack != null && shopPack.GetFirstPrice().Amount > 0)
                {
                    MightyResourcesPack resources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
                    resources.SpendCurrency(MightyCurrencyType.Hard, (uint)shopPack.GetFirstPrice().Amount);
                }

                SingletonMonoBehaviour<MightyBaseGame>.Instance.RevivePlayer();
            }
        }

        #endregion

    }
}
