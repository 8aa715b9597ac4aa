// Stand-in for Unity Input System (InputActionReference): an asset that points at one action.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Points at an action of an asset; the host makes one with Create. Converts to its action.
    /// </summary>
    public class InputActionReference : ScriptableObject
    {
        private InputAction m_Action;

        public InputAction action => m_Action;

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.m_Action = action;
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }
}
