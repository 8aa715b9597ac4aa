// Stand-in for Unity (UnityEngine.EventSystems): the base of the UI components.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base class of the UI components, a MonoBehaviour as in Unity.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
