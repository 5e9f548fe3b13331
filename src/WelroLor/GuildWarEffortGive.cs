/*
 * Lets the player give unequipped stash gear to the guild's war effort. RefreshUI builds one
 * toggle card per eligible gear and records which gear each card shows. The selection is read back
 * from the toggles. The give button removes the selected gear from the stash, saves the profile,
 * reports the count to the guild service and rebuilds the list. Start marks Endless as the
 * header's current page.
 */
using System.Collections.Generic;
using System.Linq;
using Rendavio;
using Rendavio.Online.RendezVous;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildWarEffortGive : GuildTargetClanBaseMenu
    {
        [SerializeField]
        private GuildWarEffortProgressBar m_progressBar;

        [SerializeField]
        private GameObject m_scrollViewContent;

        [SerializeField]
        private GameObject m_cardTemplate;

        /// <summary>
        /// Filled only by RefreshUI and cleared before each rebuild; a selected card missing here
        /// makes the selected-gear lookup throw.
        /// </summary>
        private readonly Dictionary<MightyCard, Gear> m_cardToStuff = new Dictionary<MightyCard, Gear>();

        public void OnEscButtonClick()
        {
            OnlineMainProcess mainProcess = OnlineMainProcess.Instance;
            mainProcess.ViewEndless();
        }

        public void OnGiveSelectedGearButtonClick()
        {
            // Without a created global data singleton and a player profile, nothing is given.
            if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated() == false || SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile == null)
            {
                return;
            }
            MightyPlayerProfile player = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            MightyPlayerStash stash = player.Stash;

            // Every selected card's gear is removed from the stash and counted for the guild's war
            // effort; the selection is resolved before the list is rebuilt.
            List<Gear> given = SelectedGears.ToList();
            foreach (var item in given)
            {
                stash.RemoveStuffFromStash(item);
            }
            // The gift is kept with the local profile, like the mailbox's grants.
            OnlineMainProcess.Instance.SaveProfile();
            // The reported value is the gear count: giving 3 items sends Value 3, and an empty
            // selection still saves and sends 0.
            OnlineMainProcess.GuildService.FinishInstance(new List<DungeonFinishedDelta> { new DungeonFinishedDelta { Type = "war_effort", Parameters = "gear", Value = given.Count } });

            // The map is cleared before the rebuild, which refills it with the remaining gear.
            m_cardToStuff.Clear();
            RefreshUI();
        }

        private IEnumerable<MightyCard> SelectedCards
        {
            // The query is lazy and re-reads the toggles on each enumeration; every content child
            // needs a Toggle and a MightyCard below it.
            get
            {
                return from it in m_scrollViewContent.transform.ToList()
                       where it.GetComponent<Toggle>().isOn
                       select it.GetComponentInChildren<MightyCard>();
            }
        }

        private IEnumerable<Gear> SelectedGears
        {
            get
            {
                // Throws KeyNotFoundException for a selected card that RefreshUI did not register.
                return from x in SelectedCards select m_cardToStuff[x];
            }
        }

        private IEnumerable<Gear> PlayerProfileCompatibleGear
        {
            get
            {
                if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null)
                {
                    MightyPlayerProfile player = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
                    MightyPlayerStash stash = player.Stash;
                    // Depends on GearType declaration order: every type from Helmet up to, but not
                    // including, WarriorEquip is visited, skipping WEAPONS and Max.
                    for (GearType type = GearType.Helmet; type < GearType.WarriorEquip; type += 1)
                    {
                        if (type != GearType.WEAPONS && type != GearType.Max)
                        {
                            List<Gear> gears = stash.GetStashedGears(type);
                            // Only gear that is not equipped is offered.
                            foreach (Gear Gear in from Gear in gears where !Gear.IsEquipped select Gear)
                            {
                                yield return Gear;
                            }
                        }
                    }
                }
            }
        }

        public void OnGearSelected(bool newState)
        {
            RefreshWarEffortProgresBar();
        }

        private void RefreshWarEffortProgresBar()
        {
            var sel = SelectedCards;
            var selCount = sel.ToList().Count;
        }

        public override void RefreshUI()
        {
            base.RefreshUI();
            RefreshWarEffortProgresBar();

            m_scrollViewContent.transform.DestroyChildren();
            m_cardToStuff.Clear();
            foreach (Gear gear in PlayerProfileCompatibleGear)
            {
                var inventoryItemObj = InstantiateInGameObject(m_scrollViewContent, m_cardTemplate.gameObject);
                var inventoryItem = inventoryItemObj.GetComponentInChildren<MightyCard>();
                m_cardToStuff.Add(inventoryItem, gear);
                inventoryItem.SetCardData(gear, MightyCard.AdditionalFlag.None, CardType.Full);

                var toggle = inventoryItemObj.GetComponent<Toggle>();
                toggle.onValueChanged.AddListener(OnGearSelected);

                inventoryItemObj.SetActive(true);
            }
        }

        public void Start()
        {
            var page = gameObject.GetComponent<GuildDefaultPage>();
            page.GuildSeasonHeader.CurrentPage = GuildSeasonHeader.CurrentPageType.Endless;
        }
    }
}
