// Stand-in for Unity (UnityEngine): a light keeps its intensity; nothing is lit.
namespace UnityEngine
{
    /// <summary>
    /// A light with its intensity.
    /// </summary>
    public class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;

        public float intensity
        {
            get => m_Intensity;
            set => m_Intensity = value;
        }
    }
}
