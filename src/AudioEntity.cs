/*
 * Plays named sound groups from an AudioPackage through MMSoundManager events, choosing a random
 * clip on each play and recording the ID it assigns, so plays can later be stopped by group name
 * or all together. Set-up runs once, either from Awake or from an outside call. It subscribes to
 * scene unloading so that everything stops, then plays the "OnAwake" group. Enabling and disabling
 * play their configured groups, except that a disable right after set-up stops everything instead.
 */
using Dorradex.Managers;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

public class AudioEntity : MonoBehaviour
{
    /// <summary>
    /// Pairs a group name with the ID generated for one play, so Stop can find every play of that
    /// group.
    /// </summary>
    private struct PooledAudioEntitySound
    {
        public string name;
        public int id;
    }

    private IEventBus eventBus;
    private AudioSource audioSource;
    private bool initialized = false;

    [Tooltip("Add an audio source here in case you want to use a specific one")]
    [Header("EVENT KEYS")]
    [SerializeField]
    private string onEnable = "OnEnable";
    [SerializeField]
    private string onDisable = "OnDisable";

    [SerializeField]
    private AudioPackage audioPackage;

    /// <summary>
    /// Grows by one entry per play; entries leave only through Stop and StopAll, not when a sound
    /// ends by itself.
    /// </summary>
    private List<PooledAudioEntitySound> pooledSounds;

    /// <summary>
    /// Level-relative time of set-up, compared in OnDisable.
    /// </summary>
    private float initializationTime;

    void Awake()
    {
        InitializeEntityAudioPackage();
    }

    public void InitializeEntityAudioPackage()
    {
        // The guard makes repeat calls harmless, so Awake and outside callers can both call this
        // without subscribing twice.
        if (initialized) return;

        initialized = true;

        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);

        // The source may stay null here; PlayRandom adds one when a group needs a local source.
        if (TryGetComponent<AudioSource>(out var asource))
        {
            audioSource = asource;
        }

        pooledSounds = new List<PooledAudioEntitySound>();

        initializationTime = Time.timeSinceLevelLoad;

        Play("OnAwake");
    }

    public void Play(string name, Vector3? location = null)
    {
        // Every group whose name matches is played, so duplicate names play several sounds, and an
        // unknown name plays nothing.
        for (int i = 0; i < audioPackage.sounds.Count; i++)
        {
            if (name == audioPackage.sounds[i].name)
            {
                PlayRandom(i, name, location);
            }
        }
    }

    private void PlayRandom(int index, string name, Vector3? location = null)
    {
        if (audioPackage.sounds[index].sounds.Count > 0)
        {
            // The integer Range excludes its upper bound, so the index falls in 0 to Count-1.
            int randomIndex = Random.Range(0, audioPackage.sounds[index].sounds.Count);

            MMSoundManagerPlayOptions options = audioPackage.sounds[index].sounds[randomIndex].options;
            options.MmSoundManagerTrack = audioPackage.trackType;

            // generate ID and save the name with the ID to identify it in the future
            options.ID = (Random.Range(1005, 999999)) + (Random.Range(0, 999999));

            PooledAudioEntitySound pAESoundToPlay = new PooledAudioEntitySound();
            pAESoundToPlay.name = name;
            pAESoundToPlay.id = options.ID;
            pooledSounds.Add(pAESoundToPlay);

            // set if we wanna play the sound with spatial sound (modify this value in the scriptable object of the SoundManager)
            if (audioPackage.trackType == MMSoundManager.MMSoundManagerTracks.Sfx)
            {
                // With no location given, the sound plays at the entity's position at the moment
                // of play.
                options.Location = location.HasValue ? location.Value : transform.position;
                // With forceSfxSpatialBlend set, the sound is fully 3D; otherwise the clip's own
                // blend is kept.
                options.SpatialBlend = audioPackage.sounds[index].forceSfxSpatialBlend ? 1.0f : options.SpatialBlend;
            }

            // if we are playing the sound using the Audio entity local audio source or playing it with a free one from the pool
            if (audioPackage.sounds[index].useLocalAudioSource)
            {
                if (!gameObject.GetComponent<AudioSource>())
                {
                    // if there should be an audio source attached but isn't, we add it
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
                // The source returned by the trigger is stored, so the next local play reuses it.
                options.RecycleAudioSource = audioSource;
                audioSource = MMSoundManagerSoundPlayEvent.Trigger(audioPackage.sounds[index].sounds[randomIndex].clip, options);
            }
            else
            {
                MMSoundManagerSoundPlayEvent.Trigger(audioPackage.sounds[index].sounds[randomIndex].clip, options);
            }

        }
    }

    public void Stop(string name)
    {
        // After RemoveAt the later entries shift down, and i-- keeps the next entry from being
        // skipped.
        for (int i = 0; i < pooledSounds.Count; i++)
        {
            if (pooledSounds[i].name == name)
            {
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Stop, pooledSounds[i].id, null);
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, pooledSounds[i].id, null);
                pooledSounds.RemoveAt(i);
                i--;
            }
        }
    }

    public void StopAll()
    {
        for (int i = 0; i < pooledSounds.Count; i++)
        {
            MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Stop, pooledSounds[i].id, null);
            MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, pooledSounds[i].id, null);
        }

        // The list is cleared only after the loop, since each entry's ID is needed for its Stop
        // and Free events.
        pooledSounds.Clear();
    }

    private void OnSceneStartedUnloading(OnSceneStartedUnloading eventData)
    {
        StopAll();
    }

    private void OnEnable()
    {
        Play(onEnable);
    }

    private void OnDisable()
    {
        // A disable within 0.01 s of set-up stops everything instead of playing the disable group.
        // For example, set-up at 2.000 s and a disable at 2.005 s gives 0.005, so StopAll runs.
        if (Time.timeSinceLevelLoad - initializationTime > 0.01f)
        {
            Play(onDisable);
            return;
        }
        StopAll();
    }

    public void OnDestroy()
    {
        // eventBus is assigned only during set-up.
        eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
    }
}
