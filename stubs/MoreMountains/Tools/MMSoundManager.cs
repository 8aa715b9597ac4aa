// Stand-in for Feel (MoreMountains.Tools): the sound manager, which records what plays on which track and keeps volumes; nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// How to play a sound.
    /// </summary>
    [Serializable]
    public struct MMSoundManagerPlayOptions
    {
        public MMSoundManager.MMSoundManagerTracks MmSoundManagerTrack;
        public Vector3 Location;
        public bool Loop;
        public float Volume;
        public int ID;
        public bool Fade;
        public float FadeDuration;
        public bool Persistent;
        public AudioSource RecycleAudioSource;
        public float SpatialBlend;

        public static MMSoundManagerPlayOptions Default => new MMSoundManagerPlayOptions { MmSoundManagerTrack = MMSoundManager.MMSoundManagerTracks.Sfx, Volume = 1f };
    }

    /// <summary>
    /// One sound the manager played: its ID, track, clip and the source playing it.
    /// </summary>
    public class MMSoundManagerSound
    {
        public int ID;
        public MMSoundManager.MMSoundManagerTracks Track;
        public AudioClip Clip;
        public AudioSource Source;
        public bool Persistent;
    }

    /// <summary>
    /// The manager's settings: one volume per track, 1 by default.
    /// </summary>
    public class MMSoundManagerSettingsSO : ScriptableObject
    {
        [SerializeField] private float[] trackVolumes = { 1f, 1f, 1f };

        public float GetTrackVolume(MMSoundManager.MMSoundManagerTracks track) => trackVolumes[(int)track];

        public void SetTrackVolume(MMSoundManager.MMSoundManagerTracks track, float volume) => trackVolumes[(int)track] = volume;
    }

    /// <summary>
    /// Plays clips on pooled sources of its own (or a source handed to it) and records each play.
    /// Sounds holds those still playing or kept (looping ones until freed); History every play.
    /// Fades run on unscaled time. The first use of Instance finds one or creates one that survives
    /// scene loads.
    /// </summary>
    public class MMSoundManager : MonoBehaviour
    {
        public enum MMSoundManagerTracks
        {
            Sfx,
            Music,
            Master
        }

        private class SoundFade
        {
            public AudioSource Source;
            public float From, To, Duration, Elapsed;
        }

        private static MMSoundManager instance;

        public MMSoundManagerSettingsSO settingsSo;
        public readonly List<MMSoundManagerSound> Sounds = new List<MMSoundManagerSound>();
        public readonly List<MMSoundManagerSound> History = new List<MMSoundManagerSound>();
        private readonly List<AudioSource> pool = new List<AudioSource>();
        private readonly List<SoundFade> fades = new List<SoundFade>();

        public static MMSoundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<MMSoundManager>();
                }
                if (instance == null)
                {
                    new GameObject("MMSoundManager").AddComponent<MMSoundManager>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            if (settingsSo == null)
            {
                settingsSo = ScriptableObject.CreateInstance<MMSoundManagerSettingsSO>();
            }
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Update()
        {
            Sounds.RemoveAll(s => s.Source == null || !s.Source.isPlaying);
            for (int i = fades.Count - 1; i >= 0; i--)
            {
                SoundFade fade = fades[i];
                fade.Elapsed += Time.unscaledDeltaTime;
                float t = fade.Duration <= 0f ? 1f : Math.Min(1f, fade.Elapsed / fade.Duration);
                if (fade.Source != null)
                {
                    fade.Source.volume = fade.From + (fade.To - fade.From) * t;
                }
                if (t >= 1f || fade.Source == null)
                {
                    fades.RemoveAt(i);
                }
            }
        }

        internal AudioSource PlaySound(AudioClip clip, MMSoundManagerPlayOptions options)
        {
            Sounds.RemoveAll(s => s.Source == null || !s.Source.isPlaying);
            AudioSource source = options.RecycleAudioSource != null ? options.RecycleAudioSource : FreeSource();
            source.transform.position = options.Location;
            source.clip = clip;
            source.loop = options.Loop;
            source.volume = options.Volume;
            source.Play();
            fades.RemoveAll(f => f.Source == source);
            Sounds.RemoveAll(s => s.Source == source);
            if (options.Fade)
            {
                source.volume = 0f;
                fades.Add(new SoundFade { Source = source, From = 0f, To = options.Volume, Duration = options.FadeDuration });
            }

            MMSoundManagerSound sound = new MMSoundManagerSound { ID = options.ID, Track = options.MmSoundManagerTrack, Clip = clip, Source = source, Persistent = options.Persistent };
            Sounds.Add(sound);
            History.Add(sound);
            return source;
        }

        internal void FadeSound(int soundID, float duration, float finalVolume)
        {
            MMSoundManagerSound sound = Sounds.Find(s => s.ID == soundID);
            if (sound == null) return;
            fades.RemoveAll(f => f.Source == sound.Source);
            fades.Add(new SoundFade { Source = sound.Source, From = sound.Source.volume, To = finalVolume, Duration = duration });
        }

        /// <summary>
        /// Acts on the given source, or when none is given on the first sound with the ID. Free
        /// stops the sound and gives its source back.
        /// </summary>
        internal void ControlSound(MMSoundManagerSoundControlEventTypes eventType, int soundID, AudioSource source)
        {
            MMSoundManagerSound sound = source != null ? Sounds.Find(s => s.Source == source) : Sounds.Find(s => s.ID == soundID);
            AudioSource target = source != null ? source : sound?.Source;
            if (target == null) return;
            target.Stop();
            if (eventType == MMSoundManagerSoundControlEventTypes.Free)
            {
                fades.RemoveAll(f => f.Source == target);
                Sounds.RemoveAll(s => s.Source == target);
            }
        }

        private AudioSource FreeSource()
        {
            foreach (AudioSource pooled in pool)
            {
                if (pooled != null && !Sounds.Exists(s => s.Source == pooled))
                {
                    return pooled;
                }
            }
            GameObject holder = new GameObject("MMAudioSourcePool_" + pool.Count);
            holder.transform.SetParent(transform);
            AudioSource created = holder.AddComponent<AudioSource>();
            pool.Add(created);
            return created;
        }

        internal static void ResetStatic()
        {
            instance = null;
        }
    }

    /// <summary>
    /// What a sound control event does.
    /// </summary>
    public enum MMSoundManagerSoundControlEventTypes
    {
        Stop,
        Free
    }

    /// <summary>
    /// Asks the sound manager to play a clip; answers the source that plays it.
    /// </summary>
    public static class MMSoundManagerSoundPlayEvent
    {
        public static AudioSource Trigger(AudioClip clip, MMSoundManagerPlayOptions options) => MMSoundManager.Instance.PlaySound(clip, options);
    }

    /// <summary>
    /// Asks the sound manager to fade a sound, found by ID, to a volume.
    /// </summary>
    public static class MMSoundManagerSoundFadeEvent
    {
        public static void Trigger(int soundID, float fadeDuration, float finalVolume, MMTweenType fadeTween) => MMSoundManager.Instance.FadeSound(soundID, fadeDuration, finalVolume);
    }

    /// <summary>
    /// Asks the sound manager to stop or free a sound, given by source or by ID.
    /// </summary>
    public static class MMSoundManagerSoundControlEvent
    {
        public static void Trigger(MMSoundManagerSoundControlEventTypes eventType, int soundID, AudioSource source) => MMSoundManager.Instance.ControlSound(eventType, soundID, source);
    }
}
