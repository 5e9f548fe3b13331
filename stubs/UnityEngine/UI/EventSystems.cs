// Stand-in for the Unity engine: UIBehaviour, BaseRaycaster and EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    // The first enabled EventSystem is current; it remembers the selected object (Select() sets it).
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

        /// <summary>
        /// Unlike Unity, no deselect or select events are sent to either object.
        /// </summary>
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
}
