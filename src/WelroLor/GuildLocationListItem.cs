/*
 * One country row in the location popup. It keeps the country code, stores the display name
 * directly in its text component, and on click passes both to its listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildLocationListItem : MonoBehaviour
    {
        [SerializeField] Text m_countryNameText=null;

        public string CountryCode { get; set; }
        
        public string CountryName
        {
            set { m_countryNameText.text = value; }
            get { return m_countryNameText.text; }
        }
        
        /// <summary>
        /// Must be set before the row is clicked; the popup sets it to itself.
        /// </summary>
        public ILocationSelectionListener Listener;
        
        public void OnButtonClicked()
        {
            Listener.OnLocationSelected(CountryCode, CountryName);
        }
    }
}
