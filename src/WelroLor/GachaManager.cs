/*
 * Turns a gacha definition into a reward pack the player can open. Awake prepares the drop manager
 * once. OpenGacha then loads the tables, rolls the drops, and rebuilds the one reward pack this
 * component owns. It stores the pack in the player profile, saves, hides the shop and starts the
 * drop-opening sequence.
 */
using System;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class GachaManager : MonoBehaviour
    {
        // Drop generation
        private GachaDropManager m_dropManager = new GachaDropManager ();
        private RewardPack m_rewardPack = new RewardPack ();

        //-------------------------------------------------------------------------
        // SERIALIZED
        // Drop generation
        [SerializeField, Header ("RewardSource")]
        private RewardSource m_rewardSource;

        //-------------------------------------------------------------------------
        // CALL BACKS
        private void Awake ()
        {
            m_dropManager.Initialize ();
        }

        public void OpenGacha (GachaData data)
        {
            // The tables must be loaded before GenerateDrops, because the roll reads them; a null
            // argument leaves the result target to the base DropManager.
            m_dropManager.LoadDropTables (data.DropDefinitions);
            m_dropManager.GenerateDrops (null);
            m_rewardPack.Clear ();
            m_rewardPack.Initialize (m_rewardSource);

            m_dropManager.FillRewardPack (m_rewardPack);
        
            // The profile is marked dirty and saved right away, so the new pack is stored before
            // the opening UI starts.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RewardPacks.Add (m_rewardPack);
            SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsDirty = true;
            SingletonMonoBehaviour<SaveManager>.Instance.SaveAll ();
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.HideShopUI();
            SingletonMonoBehaviour<MightyDropOpening>.Instance.TryStartDropOpening ();
        }
    }
}
