// Stand-in for Unity (UnityEngine.EventSystems): the event system, which keeps the selected object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the UI selection. The first enabled event system is the current one, as in Unity.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] private bool m_sendNavigationEvents = true;

        private GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0)
                {
                    systems.RemoveAt(index);
                    systems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get => m_sendNavigationEvents;
            set => m_sendNavigationEvents = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        private void OnEnable()
        {
            systems.Add(this);
        }

        private void OnDisable()
        {
            systems.Remove(this);
        }

        internal static void ClearSystems()
        {
            systems.Clear();
        }
    }
}
