/*
 * Lets the player edit the profile's editable properties as text fields. OnEnable rebuilds one
 * labelled input row per property name, in sorted order, and records each row by name in m_fields.
 * RefreshUI copies current values into the fields. The OK button parses them back by property
 * type, commits, and opens the profile view, while Cancel reverts the profile and opens the same
 * view.
 */
namespace WelroLor
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using Rendavio.Online;

    public class GuildPlayerEditMenu : GuildPlayerTargetClanBaseMenu
    {
        Dictionary<string, GameObject> m_fields;

        [SerializeField]
        GameObject m_scrollViewContent;

        [SerializeField]
        GameObject m_inputFieldTemplate;

        // Use this for initialization
        public override void Awake()
        {
            base.Awake();

            // Detached and hidden so the template never shows among the rows and is not caught by
            // the clearing in OnEnable, which destroys only children of m_scrollViewContent.
            m_inputFieldTemplate.transform.SetParent(null);
            m_inputFieldTemplate.SetActive(false);
        }

        public override void OnEnable()
        {
            base.OnEnable();

            // Destroy all old instances
            var destroyList = new List<GameObject>();

            // Every row left from an earlier opening is destroyed before new ones are made, so
            // reopening does not pile up duplicate rows.
            foreach (Transform child in m_scrollViewContent.transform)
            {
                destroyList.Add(child.gameObject);
            }

            destroyList.ForEach(child => Destroy(child));

            var editablePropertyNames = m_profile.GetEditablePropertyNames();
            // Sorting with the default string comparer fixes the row order. A name that appears
            // twice gets two rows, but m_fields keeps only the later one.
            editablePropertyNames.Sort();

            m_fields = new Dictionary<string, GameObject>(editablePropertyNames.Count);

            foreach (var name in editablePropertyNames)
            {
                var instance = GuildBaseMenu.InstantiateInGameObject(m_scrollViewContent, m_inputFieldTemplate);
                m_fields[name] = instance;
                instance.transform.Find("LabelText").GetComponent<Text>().text = name;
                instance.SetActive(true);
            }
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            if (m_profile != null)
            {
                foreach (var item in m_fields)
                {
                    var name = item.Key;
                    var val = m_profile[name];
                    var type = m_profile.GetPropertyType(name);

                    // Int, String and Float are all shown through Convert.ToString; any other
                    // content type leaves that field's text as it was.
                    if (type.ContentType == ContentType.Int)
                    {
                        item.Value.transform.Find("InputField").GetComponent<InputField>().text = System.Convert.ToString(val);
                    }
                    else if (type.ContentType == ContentType.String)
                    {
                        item.Value.transform.Find("InputField").GetComponent<InputField>().text = System.Convert.ToString(val);
                    }
                    else if (type.ContentType == ContentType.Float)
                    {
                        item.Value.transform.Find("InputField").GetComponent<InputField>().text = System.Convert.ToString(val);
                    }
                }
            }
        }

        public void OnFromPlayerProfileButtonClicked()
        {
            if (m_profile != null)
            {
                OnlineMainProcess.Instance.SaveProfile();
                ContentUpdated();
            }
        }

        public void OnOkButtonClicked()
        {
            if (m_profile != null)
            {
                foreach (var item in m_fields)
                {
                    var name = item.Key;
                    // Types other than Int, Float or String keep their current value.
                    object val = m_profile[name];
                    var type = m_profile.GetPropertyType(name);

                    if (type.ContentType == ContentType.Int)
                    {
                        // Convert.ToInt32 throws FormatException on text that is not a whole
                        // number, including an empty field. The exception leaves earlier fields
                        // already written to m_profile and skips Commit.
                        val = System.Convert.ToInt32(item.Value.transform.Find("InputField").GetComponent<InputField>().text);
                    }
                    else if (type.ContentType == ContentType.Float)
                    {
                        // Parsed as a double with the current culture, then narrowed to float; for
                        // example "2.5" becomes 2.5f where the culture uses a dot as decimal
                        // separator.
                        val = (float)System.Convert.ToDouble(item.Value.transform.Find("InputField").GetComponent<InputField>().text);
                    }
                    else if (type.ContentType == ContentType.String)
                    {
                        val = item.Value.transform.Find("InputField").GetComponent<InputField>().text;
                    }

                    m_profile[name] = val;
                }

                // Commit runs only after every field has been written back.
                m_profile.Commit();

                var ols = OnlineMainProcess.Instance;
                ols.ViewProfile(m_profile.ProfileId);
            }
        }

        public void OnCancelButtonClicked()
        {
            if (m_profile != null)
            {
                m_profile.Revert();

                var ols = OnlineMainProcess.Instance;
                ols.ViewProfile(m_profile.ProfileId);
            }

        }
    }
}
