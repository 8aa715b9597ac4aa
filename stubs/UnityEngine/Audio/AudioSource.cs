// Stand-in for Unity (UnityEngine): an audio source keeps its clip, volume and playing state; nothing is heard.
namespace UnityEngine
{
    /// <summary>
    /// Plays its clip: isPlaying turns true on Play and false on Stop, or once a non-looping
    /// clip's length has passed in real time.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        private bool playing;
        private float startedAt;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = System.Math.Clamp(value, 0f, 1f);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool isPlaying => playing && (m_Loop || (m_Clip != null && Time.realtimeSinceStartup - startedAt < m_Clip.length));

        public void Play()
        {
            playing = true;
            startedAt = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
