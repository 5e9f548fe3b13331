// Stand-in for the Unity engine: UIBehaviour, BaseRaycaster, EventSystem and the event data of a click.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    // The first enabled EventSystem is current; it remembers the selected object (a click or Select() sets it).
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        private GameObject m_currentSelected;

        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(system => !IsAlive(system) || !system.isActiveAndEnabled);
                return s_systems.Count > 0 ? s_systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_currentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_currentSelected = selected;
        }

        private void OnEnable()
        {
            if (!s_systems.Contains(this))
            {
                s_systems.Add(this);
            }
        }

        private void OnDisable()
        {
            s_systems.Remove(this);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; private set; }

        public GameObject selectedObject
        {
            get { return eventSystem != null ? eventSystem.currentSelectedGameObject : null; }
            set
            {
                if (eventSystem != null)
                {
                    eventSystem.SetSelectedGameObject(value);
                }
            }
        }
    }

    // What a test passes to Button/Toggle.OnPointerClick to click them as a pointer would.
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            button = InputButton.Left;
        }

        public InputButton button { get; set; }
    }
}
