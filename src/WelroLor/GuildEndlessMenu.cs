/*
 * Shows the endless-season page with a depth section and a war-effort section. Both are built from
 * templates under a content object each time the page is enabled and destroyed when it is
 * disabled. RefreshUI rewires the section buttons, shows the war-effort amount, and sets the
 * participate button's text and interactivity from the war-effort state. The depth button switches
 * the guild menu to the dungeon end page, and the participate button opens the war-effort view.
 * RefreshUI reads the section references created in OnEnable, so it has to run after OnEnable.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;


namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    [ExecuteInEditMode]
    public class GuildEndlessMenu : GuildTargetClanBaseMenu
    {
        [Header("Content")]
        [SerializeField] GuildEndlessDepth m_guildEndlessDepthTemplate = null;
        [SerializeField] GuildEndlessWarEffort m_guildEndlessWarEffortTemplate = null;
        [SerializeField] GameObject m_content = null;

        
        GuildEndlessDepth m_guildEndlessDepth = null;
        GuildEndlessWarEffort m_guildEndlessWarEffort = null;

        Dictionary<MightyCard, Gear> m_cardToStuff = new Dictionary<MightyCard, Gear>();

        public override void OnEnable()
        {
            base.OnEnable();
            
            // Clearing first keeps repeated enables from stacking extra copies of the sections.
            TransformHelper.DestroyChildren(m_content.transform);
            
            m_guildEndlessDepth = GuildBaseMenu.InstantiateInGameObject(m_content, m_guildEndlessDepthTemplate.gameObject).GetComponent<GuildEndlessDepth>(); 
            m_guildEndlessWarEffort = GuildBaseMenu.InstantiateInGameObject(m_content, m_guildEndlessWarEffortTemplate.gameObject).GetComponent<GuildEndlessWarEffort>(); 
        }


        public override void OnDisable()
        {
            base.OnDisable();
            // Removes the sections so the next OnEnable starts from an empty content object.
            TransformHelper.DestroyChildren(m_content.transform);
        }

        public void Start()
        {
            // Marks the shared season header as showing the endless page.
            GetComponentInChildren<GuildDefaultPage>().GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
        }


        public void OnGoToDepthButtonClick()
        {
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildEndlessDungeonEndMenu>();
        }

        public void OnParticipateButtonClick()
        {
            OnlineMainProcess.Instance.ViewWarEffort();
        }

        /// <summary>
        /// Wires the section buttons, then sets the participate button from the war-effort state;
        /// both sections show only while the endless season is active (so not before it is loaded).
        /// </summary>
        public override void RefreshUI()
        {
            base.RefreshUI();

            GuildService service = OnlineMainProcess.GuildService;
            SeasonInfo.EndlessInfoProxy endlessInfo = m_guild.SeasonInfo.Endless;

            // Removing before adding leaves exactly one registration of each handler however often
            // RefreshUI runs. Removing a listener that was never added does nothing.
            m_guildEndlessDepth.GoToDepthButton.onClick.RemoveListener(OnGoToDepthButtonClick);
            m_guildEndlessDepth.GoToDepthButton.onClick.AddListener(OnGoToDepthButtonClick);
            m_guildEndlessWarEffort.ParticipateButton.onClick.RemoveListener(OnParticipateButtonClick);
            m_guildEndlessWarEffort.ParticipateButton.onClick.AddListener(OnParticipateButtonClick);

            // The amount is written even while the season is inactive, when the section is hidden.
            m_guildEndlessWarEffort.GearToGiveText.text = endlessInfo.WarEffort.Amount.ToString();

            // Countdowns are end time minus this one snapshot; a BonusEnd 90 seconds ahead gives a
            // 1:30 span. The text changes only when RefreshUI runs again.
            DateTime now = DateTime.Now;
            m_guildEndlessDepth.gameObject.SetActive(endlessInfo.IsActive);
            m_guildEndlessWarEffort.gameObject.SetActive(endlessInfo.IsActive);
            if (endlessInfo.IsActive)
            {
                SeasonInfo.EndlessInfoProxy.WarEffortInfoProxy warEffort = endlessInfo.WarEffort;
                // Only InProgress makes the button clickable; the other known states disable it
                // and show a countdown or "Unavailable".
                switch (warEffort.State)
                {
                    case WarEffortState.InBonusPhase:
                        m_guildEndlessWarEffort.ParticipateButton.interactable = false;
                        m_guildEndlessWarEffort.ParticipateButton.GetComponentInChildren<Text>().text = "Bonus duration " + service.ConvertTimeTimeSpanToString(warEffort.BonusEnd - now);
                        break;
                    case WarEffortState.InCoolDown:
                        m_guildEndlessWarEffort.ParticipateButton.interactable = false;
                        m_guildEndlessWarEffort.ParticipateButton.GetComponentInChildren<Text>().text = "Colddown duration " + service.ConvertTimeTimeSpanToString(warEffort.CooldownEnd - now);
                        break;
                    case WarEffortState.InProgress:
                        m_guildEndlessWarEffort.ParticipateButton.interactable = true;
                        m_guildEndlessWarEffort.ParticipateButton.GetComponentInChildren<Text>().text = "Participate";
                        break;
                    case WarEffortState.Unavailable:
                        m_guildEndlessWarEffort.ParticipateButton.interactable = false;
                        m_guildEndlessWarEffort.ParticipateButton.GetComponentInChildren<Text>().text = "Unavailable";
                        break;
                    default:
                        // An unrecognized state only logs, leaving the button's text and
                        // interactivity as the previous refresh left them.
                        global::Debug.LogWarning("Unknown War effort state " + endlessInfo.WarEffort.State, null);
                        break;
                }
            }
        }
    }
}
