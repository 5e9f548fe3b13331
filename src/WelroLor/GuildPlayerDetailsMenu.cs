/*
 * Shows a read-only sheet of the target profile's name, score and editable properties. Start
 * builds one row per property name from a template. Update fills the values only while m_updated
 * is set, and OnEnable sets it on every reopening once the rows exist.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildPlayerDetailsListItem : MonoBehaviour
    {
        public string StatName;
        public string StatValue;
    }

    public class GuildPlayerDetailsMenu : MonoBehaviour
    {
        MightyOnlineProfile m_targetProfile;
        private bool m_updated = false;

        List<string> m_propertyNames = null;
        [SerializeField]
        GameObject m_statTemplate;
        [SerializeField]
        GameObject m_statsContainer;

        [SerializeField]
        Text m_playerNameText;

        [SerializeField]
        Text m_playerScoreText;

        Text[] m_statNames;
        Text[] m_statValues;

        /// <summary>
        /// The profile asked for is read on each opening and its values filled in again.
        /// </summary>
        void OnEnable()
        {
            m_targetProfile = OnlineMainProcess.Instance.TargetProfile;
            // Unity calls OnEnable before Start, so on first opening the names are still null and
            // this stays false until Start has built the rows. On later openings the rows exist,
            // and the next Update refreshes the values at once.
            m_updated = m_propertyNames != null;
        }

        // Use this for initialization
        void Start()
        {
            m_propertyNames = m_targetProfile.GetEditablePropertyNames();

            // Detaching and hiding the template keeps it out of the container, so only the copies
            // appear as rows.
            m_statTemplate.transform.SetParent(null);
            m_statTemplate.SetActive(false);

            m_statValues = new Text[m_propertyNames.Count];
            m_statNames = new Text[m_propertyNames.Count];

            for (int i = 0; i < m_propertyNames.Count; i++)
            {
                var instance = Instantiate(m_statTemplate, transform.position, transform.rotation);
                instance.transform.SetParent(m_statsContainer.transform, false);
                m_statValues[i] = instance.transform.Find("StatValue").GetComponent<Text>();
                m_statNames[i] = instance.transform.Find("StatName").GetComponent<Text>();

                var name = m_propertyNames[i];

                // An empty property name makes a blank row: no label here and, in Update, no
                // value.
                if (name != string.Empty)
                {
                    m_statNames[i].text = name + ":";
                }
                else
                {
                    m_statNames[i].text = string.Empty;
                }

                instance.transform.localScale = Vector3.one;
                instance.SetActive(true);
            }

            m_updated = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (m_updated && m_targetProfile != null)
            {
                // Cleared before filling, so the values are written once per opening rather than
                // every frame.
                m_updated = false;

                m_playerNameText.text = m_targetProfile.Name;
                m_playerScoreText.text = System.Convert.ToString(m_targetProfile.Score);

                for (int i = 0; i < m_propertyNames.Count; i++)
                {
                    var name = m_propertyNames[i];
                    if (name != string.Empty)
                    {
                        m_statValues[i].text = System.Convert.ToString(m_targetProfile[name]);
                    }
                    else
                    {
                        m_statValues[i].text = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the profile view for the same profile.
        /// </summary>
        public void OnBackButtonClicked()
        {
            var ols = WelroLor.OnlineMainProcess.Instance;
            ols.ViewProfile(m_targetProfile.ProfileId);
        }
    }
}
