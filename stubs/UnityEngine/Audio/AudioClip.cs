// Stand-in for Unity (UnityEngine): an audio clip is a named asset with a length in seconds; it holds no samples.
namespace UnityEngine
{
    /// <summary>
    /// A clip known by name; length (seconds, 0 unless the data sets it) is how long a
    /// non-looping play lasts.
    /// </summary>
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;
    }
}
