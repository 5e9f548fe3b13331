/*
 * Hosts all guild pages as children of one object and switches between them. On enable it
 * registers with the menu system, clears its children, instantiates every non-null prefab from the
 * page, context menu and popup arrays, and then hides them all; on disable it destroys them again.
 * Pages are found by component type. ChangeSubstate hides every child before activating the first
 * one carrying that type, so at most one page shows after it. It also reacts to deleted Houston
 * messages by updating the matching parts of the menu system's UI.
 */
using System;
using System.Linq;
using UnityEngine;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
    public sealed class GuildMenu : GuildClanAndPlayerBaseMenu
    {
        [Header("Pages")]
        public GameObject[] Menus;
        public GameObject[] ContextMenus;
        public GameObject[] Popups;

        /// <summary>
        /// When false, pages are spawned only in play mode, so edit-mode scenes stay free of them.
        /// </summary>
        public bool SpawnPageInEditor = true;
                
        // Unity: Lifetime
        public override void OnEnable()
        {
            base.OnEnable();

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.RegisterGuildPage(this);
            
            // Clearing first stops repeated enables from producing duplicate pages.
            TransformHelper.DestroyChildren(transform);

            if (SpawnPageInEditor || Application.isPlaying)
            {
                foreach (GameObject it in from it in Menus where it != null select it)
                {
                    GuildBaseMenu.InstantiateInGameObject(gameObject, it);
                }

                foreach (GameObject it in from it in ContextMenus where it != null select it)
                {
                    GuildBaseMenu.InstantiateInGameObject(gameObject, it);
                }

                foreach (GameObject it in from it in Popups where it != null select it)
                {
                    GuildBaseMenu.InstantiateInGameObject(gameObject, it);
                }
            }

            // Pages start hidden; ShowMenu or ChangeSubstate decides which one appears.
            HideMenus();
        }


        public override void OnDisable()
        {
            base.OnDisable();

            TransformHelper.DestroyChildren(transform);
        }


        // Functions: Events
        public void ShowMenu()
        {
            Home();
        }

        public void HideMenus()
        {
            // Only active children are deactivated; inactive ones are skipped.
            var items = from it in TransformHelper.ToList(transform) where it != null && it.gameObject.activeSelf select it.gameObject;
            foreach (GameObject it in items)
            {
                it.SetActive(false);
            }
        }

        public void Home()
        {
            GuildService service = OnlineMainProcess.GuildService;

            // Guild members land on the chat page, and everyone else on the join page.
            if (true == service.IsPlayerGuildMember())
            {
                ChangeSubstate<GuildChatMenu>();
            }
            else
            {
                ChangeSubstate<GuildJoinMenu>();
            }
        }

        public GameObject GetPage<T>()
        {
            return GetPage(typeof(T));
        }
        
        public GameObject GetPage(Type t)
        {
            // Returns the first child, in TransformHelper.ToList order, whose object has a
            // component of type t, or null when none does.
            return (from it in TransformHelper.ToList(transform) where it != null && it.gameObject.GetComponent(t) != null select it.gameObject).FirstOrDefault();
        }
        
        public void ChangeSubstate<T>()
        {
            ChangeSubstate(typeof(T));
        }

        public void ChangeSubstate(Type t)
        {
            HideMenus();

            GameObject page = GetPage(t);
            // An unknown type leaves every page hidden, because HideMenus has already run.
            if (page != null)
            {
                page.gameObject.SetActive(true);
            }
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            MightyMenuSystem mainInfo = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            if(mainInfo != null) 
            {
                mainInfo.UpdateFromPlayerProfile();
                mainInfo.UpdateMailUI();
            }
        }
        
        public void OnHustonMessageDeleted(HoustonMessageReader reader)
        {
            MightyMenuSystem mainInfo = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            // Unity's bool conversion is false for a missing or destroyed menu system, so nothing
            // is updated in that case.
            if (!mainInfo) { return; }

            MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

            string messageType = reader.MessageType;
            var message = reader.Content["message"];

            // Reward types update only the part of the UI they affect; any other type triggers a
            // full ContentUpdated.
            switch (messageType)
            {
                // NOTE: this handler is a shallow refresh.
                // ie. They basically tell the client to refresh with the data they already have.
                case "reward_xp":
                    mainInfo.UpdateExperienceUI();
                    break;

				case "reward_currency":
                    mainInfo.UpdateCurrencyUI();
                    break;

				case "reward_gear":
                    mainInfo.UpdatePlayerEquipment();
                    break;

				case "reward_material":
                    mainInfo.UpdatePlayerEquipment();
                    break;

				case "reward_complete_story":
                    mainInfo.UpdateCastleUI();
                    break;

				case "reward_unlock_story":
                    mainInfo.UpdateCastleUI();
                    break;

                case "reward_popup":
                    GuildMessagePopup.Show(
                        GameObject.Find("/MenuUI"),
                        reader.Title, reader.Message,
                        GuildMessagePopup.Buttons.OK);
                    break;

                default:
                    ContentUpdated();
                    break;
            }

            // The mail UI is updated after every message, whichever branch ran.
            mainInfo.UpdateMailUI();
        }
    }
}
