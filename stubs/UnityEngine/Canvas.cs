// Stand-in for Unity (UnityEngine): the UI canvas; keeps its scale factor, draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Root of a UI; scaleFactor is the size of one canvas unit in screen pixels.
    /// </summary>
    public class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value;
        }
    }
}
