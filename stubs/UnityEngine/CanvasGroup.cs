// Stand-in for Unity (UnityEngine): a canvas group; keeps alpha, interactable and blocksRaycasts for its children.
namespace UnityEngine
{
    /// <summary>
    /// Fades and locks a UI subtree: alpha (0 to 1), interactable, blocksRaycasts.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = System.Math.Clamp(value, 0f, 1f);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }
    }
}
