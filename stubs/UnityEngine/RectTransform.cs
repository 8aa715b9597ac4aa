// Stand-in for Unity (UnityEngine): the transform of a UI element; centred anchors and pivot, so anchoredPosition is the local x, y.
namespace UnityEngine
{
    /// <summary>
    /// A Transform with a size. Anchors sit at the parent's centre, so anchoredPosition is localPosition's x and y.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }
    }
}
