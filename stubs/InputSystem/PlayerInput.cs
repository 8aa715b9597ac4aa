// Stand-in for Unity Input System (PlayerInput): the component holding the actions, current map and control scheme.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds the action asset. Setting the current map disables the previous one and enables the new one; the
    /// control scheme masks the asset's bindings to that group.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        private InputActionMap m_CurrentActionMap;

        public InputActionAsset actions
        {
            get => m_Actions;
            set => m_Actions = value;
        }

        public InputActionMap currentActionMap
        {
            get => m_CurrentActionMap;
            set
            {
                InputActionMap old = m_CurrentActionMap;
                m_CurrentActionMap = null;
                old?.Disable();
                m_CurrentActionMap = value;
                m_CurrentActionMap?.Enable();
            }
        }

        public string currentControlScheme { get; private set; }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            InputActionMap map = m_Actions?.FindActionMap(mapNameOrId);
            if (map == null)
            {
                Debug.LogError("Cannot find action map '" + mapNameOrId + "' in actions '" + m_Actions + "'");
                return;
            }
            currentActionMap = map;
        }

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            currentControlScheme = controlScheme;
            if (m_Actions != null) m_Actions.m_BindingGroup = controlScheme;
            return true;
        }
    }
}
