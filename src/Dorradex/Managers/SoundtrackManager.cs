/*
 * Plays the game's music in response to bus events. Scene loads choose which named songs from the
 * music package start, combat rooms cross-fade between a world's ambience and combat tracks, and
 * pausing muffles the mixer through its exposed low-pass parameters. PlaySong starts a looping
 * song and records its ID (its index in songs) and its AudioSource. StopAllSongs fades out and
 * frees everything recorded, and SwitchTracksVolumes swaps which of the first two recorded IDs is
 * audible. currentWorld, set on scene load, picks the boss song and makes the tutorial skip the
 * swaps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using System.Linq;
using UnityEngine.Audio;

namespace Dorradex.Managers
{
    public class SoundtrackManager : MonoBehaviour
    {

        IEventBus eventBus;

        [SerializeField] AudioMixer audioMixer;
        [SerializeField] AudioPackage musicPackage;
        /// <summary>
        /// Indices into songs of the songs started since the last StopAllSongs, in start order;
        /// they double as the IDs used to fade them.
        /// </summary>
        [SerializeField] List<int> idsPlaying;
        /// <summary>
        /// Sources returned for those songs, checked by IsSongPlaying and freed by StopAllSongs;
        /// Start replaces it with an empty list.
        /// </summary>
        [SerializeField] List<AudioSource> audioSources;
        List<SoundGroup> songs;

        Scene prevScene = Scene.NULL_SCENE;
        /// <summary>
        /// Holds a Scene, not a World. It is set only for Tutorial and the world scenes, so it
        /// keeps the last world through Hub and RunHub loads.
        /// </summary>
        Scene currentWorld = Scene.NULL_SCENE;

        /// <summary>
        /// ID of the song in the ambience/combat pair that is currently faded up.
        /// </summary>
        int idPlaying;
        int currentAudioSource;
        void Start()
        {
            // we subscribe to our event
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnSceneLoaded>(OnSceneLoaded);
            eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Subscribe<OnGamePaused>(OnGamePaused);
            eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            InitializeSongs();

            audioSources = new List<AudioSource>();
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        }

        void OnDestroy()
        {
            // If Start never ran, eventBus is null and nothing was subscribed.
            if (eventBus == null) return;
            // we unsubscribe from our events
            eventBus.Unsubscribe<OnSceneLoaded>(OnSceneLoaded);
            eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
            eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        }

        public float GetTrackVolume(MMSoundManager.MMSoundManagerTracks track)
        {
            return MMSoundManager.Instance.settingsSo.GetTrackVolume(track);
        }

        public void SetTrackVolume(MMSoundManager.MMSoundManagerTracks track, float newVolume)
        {
            MMSoundManager.Instance.settingsSo.SetTrackVolume(track, newVolume);
        }

        void InitializeSongs()
        {
            songs = new List<SoundGroup>();

            // Without a package, songs stays empty and every PlaySong call finds nothing to play.
            if (!musicPackage)
            {
                Debug.Log("Songs cannot be found!");
                return;
            }

            foreach (SoundGroup soundGroup in musicPackage.sounds)
            {
                songs.Add(soundGroup);
            }
        }

        /// <summary>
        /// Starts the first clip of the first group with this name, looping and persistent on the
        /// package's track. volume is an int, so 1 starts the song audible and 0 starts it silent
        /// for a later fade-up.
        /// </summary>
        public void PlaySong(string name, float fade, int volume = 1)
        {
            for (int songIndex = 0; songIndex < songs.Count; songIndex++)
            {
                SoundGroup soundGroup = songs[songIndex];
                if (name == soundGroup.name && soundGroup.sounds.Count > 0)
                {
                    AudioSource audio;
                    MMSoundManagerPlayOptions options = soundGroup.sounds[0].options;

                    // A song that is already tracked is left alone, but the loop still stops at
                    // the first group whose name matches.
                    if (!IsSongPlaying(name))
                    {
                        options.MmSoundManagerTrack = musicPackage.trackType;
                        options.Persistent = true;
                        options.Loop = true;
                        options.Volume = volume;
                        options.ID = songIndex;
                        idsPlaying.Add(songIndex);
                        // Only an audible song becomes idPlaying. Loading World1 starts
                        // W1_Ambience at 1 and W1_Combat at 0, so if they are songs 3 and 4,
                        // idsPlaying is [3, 4] and idPlaying is 3.
                        if (volume > 0) idPlaying = songIndex;

                        // A fade of 0 starts the song at full volume at once, as the boss songs
                        // do.
                        if (fade > 0)
                        {
                            options.Fade = true;
                            options.FadeDuration = fade;
                        }

                        audio = MMSoundManagerSoundPlayEvent.Trigger(soundGroup.sounds[0].clip, options);
                        audioSources.Add(audio);
                        currentAudioSource = currentAudioSource == 0 ? 1 : 0;

                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Matches against each tracked source's clip name, so only sources started since the last
        /// StopAllSongs count.
        /// </summary>
        public bool IsSongPlaying(string newName)
        {
            for(int i = 0; i < audioSources.Count; i++)
            {
                if(newName == audioSources[i].clip.name)
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerator StopAllSongs(float fade)
        {
            List<int> tempIds = idsPlaying.Copy();
            List<AudioSource> tempAudios = audioSources.Copy();

            // StartCoroutine runs this method up to its first yield at once, so the lists are
            // already empty when PlayBossSong calls PlaySong next. Its new song is then neither
            // skipped as playing nor faded and freed with the old ones.
            idsPlaying.Clear();
            audioSources.Clear();

            foreach (int id in tempIds)
            {
                MMSoundManagerSoundFadeEvent.Trigger(id, fade, 0, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            }
            
            // The realtime wait keeps fade timing while paused or time-scaled, and sources are
            // freed only after their fades end.
            yield return new WaitForSecondsRealtime(fade);

            foreach (AudioSource audio in tempAudios)
            {
                MMSoundManagerSoundControlEvent.Trigger(MMSoundManagerSoundControlEventTypes.Free, default, audio);
            }

        }

        public void SwitchTracksVolumes(float fade)
        {
            // Picks the other of the first two recorded IDs. With idsPlaying [3, 4] and idPlaying
            // 3, song 3 fades to 0 and song 4 to 1, and idPlaying becomes 4; the next call
            // reverses this. It relies on two recorded songs, which the world scenes provide.
            int newId = idPlaying == idsPlaying[0] ? idsPlaying[1] : idsPlaying[0];

            MMSoundManagerSoundFadeEvent.Trigger(idPlaying, fade, 0, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            MMSoundManagerSoundFadeEvent.Trigger(newId, fade, 1, new MMTweenType(MMTween.MMTweenCurve.LinearTween));
            idPlaying = newId;

        }

        /// <summary>
        /// Fades out everything over 0.5 s, then starts the current world's boss song with no fade;
        /// for Tutorial and other scenes nothing new starts.
        /// </summary>
        public void PlayBossSong()
        {
            StartCoroutine(StopAllSongs(0.5f));

            switch (currentWorld)
            {
                case (Scene.World1):
                    PlaySong("W1_Boss", 0);
                    break;
                case (Scene.World2):
                    PlaySong("W2_Boss", 0);
                    break;
                case (Scene.World3):
                    PlaySong("W3_Boss", 0);
                    break;
                case (Scene.WorldFinal):
                    PlaySong("WF_Boss_PhaseOne", 0);
                    break;
                default:
                    break;
            }
        }

        #region EVENTS

        void OnWorldLoaded(OnWorldLoaded eventData)
        {
            // Restores both low-pass cutoffs to 22000, the same value unpausing sets.
            audioMixer.SetFloat("LowPassMusic", 22000);
            audioMixer.SetFloat("LowPassSfx", 22000);
        }


        void OnSceneLoaded(OnSceneLoaded eventdata)
        {
            // Menu, hub and tutorial scenes fade in one song over 2 s. Worlds 1 to 3 start their
            // ambience audible and their combat track silent for SwitchTracksVolumes. WorldFinal
            // starts no song here and only records the world for PlayBossSong.
            switch (eventdata.SceneLoaded)
            {
                case (Scene.Logo):
                    //fade out all songs fast
                    StartCoroutine(StopAllSongs(0.1f));
                    audioMixer.SetFloat("LowPassMusic", 22000);
                    audioMixer.SetFloat("LowPassSfx", 22000);
                    break;
                case (Scene.Start):
                    PlaySong("Menu", 2, 1);
                    break;
                case (Scene.Hub):
                    PlaySong("Hub", 2, 1);
                    break;
                case (Scene.Run):
                    // Subscribes again here after OnRunCompleted dropped these handlers. The bus
                    // stores each handler once, so those still attached from Start are not doubled.
                    eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
                    eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
                    eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
                    break;
                case (Scene.Tutorial):
                    PlaySong("Hub", 2, 1);
                    currentWorld = Scene.Tutorial;
                    break;
                case (Scene.RunHub):
                    PlaySong("Hub", 2, 1);
                    break;
                case (Scene.World1):
                    PlaySong("W1_Ambience", 2, 1);
                    PlaySong("W1_Combat", 2, 0);
                    currentWorld = Scene.World1;
                    break;
                case (Scene.World2):
                    PlaySong("W2_Ambience", 2, 1);
                    PlaySong("W2_Combat", 2, 0);
                    currentWorld = Scene.World2;
                    break;
                case (Scene.World3):
                    PlaySong("W3_Ambience", 2, 1);
                    PlaySong("W3_Combat", 2, 0);
                    currentWorld = Scene.World3;
                    break;
                case (Scene.WorldFinal):
                    currentWorld = Scene.WorldFinal;
                    break;
            }
        }

        void OnSceneStartedUnloading(OnSceneStartedUnloading eventdata)
        {
            // Only Start, Hub, Run, RunHub, World1 and World2 fade out their songs here; songs of
            // other scenes, such as World3, keep playing through the unload.
            prevScene = eventdata.SceneUnloaded;
            switch (eventdata.SceneUnloaded)
            {
                case (Scene.Start):
                case (Scene.Hub):
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case (Scene.Run):
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case (Scene.RunHub):
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case (Scene.World1):
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
                case (Scene.World2):
                    StartCoroutine(StopAllSongs(0.5f));
                    break;
            }
        }

        void OnRoomStarted(OnRoomStarted eventdata)
        {
            // The tutorial starts a single song, so there is no second ID to swap to.
            if (currentWorld == Scene.Tutorial) return;

            // Combat room types fade up the combat track, and OnWavesFinished swaps back to
            // ambience for the same types.
            if (eventdata.RoomType == RoomType.NORMAL_COMBAT || eventdata.RoomType == RoomType.CHALLENGE || eventdata.RoomType == RoomType.ELITE_COMBAT)
            {
                SwitchTracksVolumes(2f);
            }
        }

        void OnWavesFinished(OnWavesFinished eventdata)
        {
            if (currentWorld == Scene.Tutorial) return;

            if (eventdata.Room.GetRoomType() == RoomType.NORMAL_COMBAT || eventdata.Room.GetRoomType() == RoomType.CHALLENGE || eventdata.Room.GetRoomType() == RoomType.ELITE_COMBAT)
            {
                SwitchTracksVolumes(2f);
            }

            // A finished boss fight fades out all music, including the boss song.
            if (eventdata.Room.GetRoomType() == RoomType.BOSS)
            {
                StartCoroutine(StopAllSongs(0.5f));
            }
        }

        /// <summary>
        /// Drops the combat handlers until the Run scene loads again and OnSceneLoaded subscribes
        /// them anew.
        /// </summary>
        void OnRunCompleted(OnRunCompleted eventdata)
        {
            StartCoroutine(StopAllSongs(0.5f));
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        }

        void OnGamePaused(OnGamePaused eventdata)
        {
            // Pausing muffles the music with a lower cutoff and sets the effects cutoff to 0;
            // OnGameUnpaused restores 22000 for both.
            audioMixer.SetFloat("LowPassMusic", 239);
            audioMixer.SetFloat("LowPassSfx", 0);
        }

        void OnGameUnpaused(OnGameUnpaused eventdata)
        {
            audioMixer.SetFloat("LowPassMusic", 22000);
            audioMixer.SetFloat("LowPassSfx", 22000);
        }

        #endregion
    }
}
