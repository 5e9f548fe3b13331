/*
 * Lists countries for choosing a guild location. Awake creates one row per entry of the service's
 * country collection, with the popup itself as each row's listener. A row click is relayed to the
 * popup's own Listener, and then the popup hides. Show finds the popup among the guild menu's
 * pages, sets that Listener and activates it, so the caller's listener is in place before any row
 * is clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online.Guild;

namespace WelroLor
{
    public sealed class GuildLocationPopup : MonoBehaviour, ILocationSelectionListener
    {
        [SerializeField] GameObject m_menuItem = null;
        [SerializeField] GameObject m_scrollViewContent = null;

        public ILocationSelectionListener Listener { get; set; }

        void Awake()
        {
            GuildService service =OnlineMainProcess.GuildService;

            foreach (KeyValuePair<string, string> location in service.CountryService)
            {
                GameObject instance = Instantiate(m_menuItem, transform.position, transform.rotation);
                GuildLocationListItem item = instance.GetComponent<GuildLocationListItem>();
                item.CountryCode = location.Key;
                item.CountryName = location.Value;
                item.Listener = this;
                // Passing false keeps the row's local layout under the scroll content instead of
                // preserving its world placement; scale is then reset to one.
                instance.transform.SetParent(m_scrollViewContent.transform, false);
                instance.transform.localScale = Vector3.one;
                instance.SetActive(true);
            }
        }


        // Functions (GUI Events)
        public void OnCancelClicked()
        {
            gameObject.SetActive(false);
        }

        public void OnLocationSelected(string countryCode, string countryName)
        {
            // Forwards to the listener given in Show before hiding.
            Listener.OnLocationSelected(countryCode, countryName);
            gameObject.SetActive(false);
        }

        // Static
        public static void Show(GameObject parent, ILocationSelectionListener listener)
        {
            GameObject instance = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GuildMenu.GetPage<GuildLocationPopup>();
            GuildLocationPopup script = instance.GetComponent<GuildLocationPopup>();
            script.Listener = listener;

            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
        }
    }
}
