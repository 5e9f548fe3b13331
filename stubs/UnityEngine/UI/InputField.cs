// Stand-in for the Unity engine: UI InputField (text kept; editing ends on Return or is cancelled on Escape from Input).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // ActivateInputField focuses the field from the next frame. While focused, its Update reads Input: Escape
    // cancels (wasCanceled, the text goes back to what it was), Return ends the edit; both invoke onEndEdit.
    // A test types by setting text.
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_text = string.Empty;
        private string m_originalText = string.Empty;
        private bool m_wasCanceled;
        private bool m_shouldActivateNextUpdate;
        private bool m_isFocused;
        private SubmitEvent m_onEndEdit = new SubmitEvent();
        private OnChangeEvent m_onValueChanged = new OnChangeEvent();

        // Setting a different text invokes onValueChanged.
        public string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                {
                    return;
                }
                m_text = newText;
                m_onValueChanged.Invoke(m_text);
            }
        }

        public bool wasCanceled
        {
            get { return m_wasCanceled; }
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            m_shouldActivateNextUpdate = true;
        }

        // Ends the edit: onEndEdit gets the text.
        public void DeactivateInputField()
        {
            if (!m_isFocused)
            {
                return;
            }
            m_isFocused = false;
            m_onEndEdit.Invoke(m_text);
        }

        private void Update()
        {
            if (m_shouldActivateNextUpdate)
            {
                m_shouldActivateNextUpdate = false;
                m_isFocused = true;
                m_wasCanceled = false;
                m_originalText = m_text;
                return;
            }
            if (!m_isFocused)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_wasCanceled = true;
                text = m_originalText;
                DeactivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                DeactivateInputField();
            }
        }

        private void OnDisable()
        {
            m_shouldActivateNextUpdate = false;
            DeactivateInputField();
        }
    }
}
