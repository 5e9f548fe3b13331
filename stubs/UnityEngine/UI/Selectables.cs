// Stand-in for the Unity engine: UI Selectable, Button, Toggle, Slider, Dropdown and ColorBlock (values kept).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        private Color m_disabledColor;

        public Color disabledColor
        {
            get { return m_disabledColor; }
            set { m_disabledColor = value; }
        }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5f);
                return block;
            }
        }
    }

    // A control a pointer can select. It is interactable when its own flag and every CanvasGroup above it allow it.
    public class Selectable : UIBehaviour
    {
        private bool m_interactable = true;
        private ColorBlock m_colors = ColorBlock.defaultColorBlock;
        private Graphic m_targetGraphic;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_colors; }
            set { m_colors = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_targetGraphic; }
            set { m_targetGraphic = value; }
        }

        public Image image
        {
            get { return m_targetGraphic as Image; }
            set { m_targetGraphic = value; }
        }

        public virtual bool IsInteractable()
        {
            if (!m_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        // Makes this the current EventSystem's selected object.
        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null)
            {
                system.SetSelectedGameObject(gameObject);
            }
        }

        // As in the engine: a control without a target graphic takes the Graphic on its own object.
        private void Awake()
        {
            if (m_targetGraphic == null)
            {
                m_targetGraphic = GetComponent<Graphic>();
            }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        private bool m_isOn;

        // Setting a different value invokes onValueChanged.
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value)
                {
                    return;
                }
                m_isOn = value;
                onValueChanged.Invoke(m_isOn);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_maxValue = 1f;
        private float m_value;
        private SliderEvent m_onValueChanged = new SliderEvent();

        public float maxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; Set(m_value, false); }
        }

        // Clamped between 0 and maxValue; a change invokes onValueChanged.
        public float value
        {
            get { return m_value; }
            set { Set(value, true); }
        }

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, 0f, m_maxValue);
            if (m_value == clamped)
            {
                return;
            }
            m_value = clamped;
            if (sendCallback)
            {
                m_onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_options = new List<OptionData>();
        // The chosen option's text is shown here; the scene wires it (a test sets it by reflection).
        private Text m_captionText = null;
        private int m_value;
        private DropdownEvent m_onValueChanged = new DropdownEvent();

        // The items the scene gives the dropdown.
        public List<OptionData> options
        {
            get { return m_options; }
            set { m_options = value; RefreshShownValue(); }
        }

        // As in the engine: clamped to the options; ignored while there are none; a change invokes onValueChanged.
        public int value
        {
            get { return m_value; }
            set
            {
                if (value == m_value || m_options.Count == 0)
                {
                    return;
                }
                m_value = Mathf.Clamp(value, 0, m_options.Count - 1);
                RefreshShownValue();
                m_onValueChanged.Invoke(m_value);
            }
        }

        public void RefreshShownValue()
        {
            if (m_captionText == null)
            {
                return;
            }
            m_captionText.text = m_value >= 0 && m_value < m_options.Count ? m_options[m_value].text : string.Empty;
        }
    }
}
