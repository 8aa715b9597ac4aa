/*
 * Runs the game's app-wide controller: a single MonoBehaviour that survives scene loads, collects
 * its child managers, applies fixed display settings, and drives every scene transition. A
 * transition can replace the main scene or swap the one tracked additive scene on top of it. Each
 * one fades a black screen in, shows the loading screen, unloads any current additive scene,
 * publishes unload, load and world events through the event manager, and fades back unless it is
 * hidden. FadeToBlack records the target alpha and wait time that the load coroutines read, so the
 * last fade request decides whether a load fades in or out and how long it waits. It also stores
 * the selected character, spawns that character's skin prefab, and hands out character and NPC
 * data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dorradex.Managers
{
    public class AppController : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// The main scene, replaced in Start from the active build index, so the Scene enum values
        /// must match build indices.
        /// </summary>
        private Scene currScene = Scene.Start;
        /// <summary>
        /// The one additive scene currently tracked; NULL_SCENE means none. A new additive load
        /// unloads this one first.
        /// </summary>
        private Scene currAddScene = Scene.NULL_SCENE;

        public GameObject selectedElement;

        private static AppController _Instance;
        /// <summary>
        /// Before Awake has run, this logs a warning but still returns null, so callers must handle
        /// null.
        /// </summary>
        public static AppController Instance
        {
            get
            {
                if(_Instance == null) Debug.LogWarning("Attempting to access AppController before it's been created.");
                
                return _Instance;
            }
        }

        #region Managers
        private ProgressionManager progressionManager;
        private SoundtrackManager audioManager;
        private StatsManager statsManager;
        private EventManager eventManager;
        private InputManager inputManager;
        private TimeManager timeManager;
        private DevKeys devKeys;
        #endregion

        #region Characters
        [Header("CHARACTERS")]
        [SerializeField] private CharacterData eradicatorData;
        [SerializeField] private CharacterData slasherData;
        [SerializeField] private CharacterData gunslingerData;
        [SerializeField] private CharacterData sparkData;
            
        public CharacterType characterType;
        public CharacterVariant characterVariant;
        public int characterSkin;
        #endregion

        #region NPCs
        [Header("NPCS")]
        [SerializeField] private List<NPCData> npcsData;
        #endregion

        #region Scene Control
        [Header("SCENE CONTROL")]
        [SerializeField] private float fadeToBlackDuration;
        [SerializeField] private CanvasGroup loadingScreen;
        [SerializeField] private bool vSyncEnabled;

        [Header("FADES")]
        private float targetFadeValue;
        [SerializeField] private CanvasGroup blackScreen;
        [SerializeField] private List<Transform> shutters;

        private AsyncOperation asyncOperation;

        /// <summary>
        /// Fade duration plus delay of the last FadeToBlack call; the load coroutines wait this
        /// long in real time.
        /// </summary>
        private float currFadeToBlackDuration;

        #endregion

        #region Experiment
        [Header("BUILD")]
        [SerializeField] private bool releaseBuild;

        [SerializeField] private GameType gameType;
        private bool isExperiment;
        #endregion


        #endregion

        private void Awake()
        {
            // A second copy created by a later scene load destroys itself, so the first instance
            // and its managers stay.
            if(_Instance != null && _Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }

            _Instance = this;
            DontDestroyOnLoad(this.gameObject);

            // Managers must sit on this object or its children. ProgressionManager is initialized
            // at once, so a missing one throws here.
            progressionManager = GetComponentInChildren<ProgressionManager>();
            audioManager = GetComponentInChildren<SoundtrackManager>();
            statsManager = GetComponentInChildren<StatsManager>();
            eventManager = GetComponentInChildren<EventManager>();
            inputManager = GetComponentInChildren<InputManager>();
            timeManager = GetComponentInChildren<TimeManager>();
            devKeys = GetComponentInChildren<DevKeys>();

            progressionManager.InitializeManager();

            // Screen and quality settings are set here without reading any field. vSync is turned
            // off, with the refresh rate requested as 60.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
            QualitySettings.SetQualityLevel(5);
            QualitySettings.antiAliasing = 3;
            QualitySettings.vSyncCount = 0;

            // Any game type other than None makes this an experiment build.
            if(gameType != GameType.None)
            {
                isExperiment = true;
            }
        }

        private void Start()
        {
            // Start runs after every Awake, so the build index of whatever scene the game opened
            // in replaces the default Start.
            currScene = (Scene) SceneManager.GetActiveScene().buildIndex;
            InitAppcontroller();
        }

        public void InitAppcontroller()
        {
            // Experiment builds force Eradicator with skin 1 and replace the inspector values; the
            // variant is left as set.
            if(isExperiment)
            {
                characterType = CharacterType.Eradicator;
                characterSkin = 1;
            }
        }
        public ProgressionManager GetProgressionManager()
        {
            return progressionManager;
        }

        public SoundtrackManager GetSoundtrackManager()
        {
            return audioManager;
        }

        public StatsManager GetStatsManager()
        {
            return statsManager;
        }

        public EventManager GetEventManager()
        {
            return eventManager;
        }

        public InputManager GetInputManager()
        {
            return inputManager;
        }

        public TimeManager GetTimeManager()
        {
            return timeManager;
        }

        /// <summary>
        /// With forceCharacter set, the arguments overwrite the stored selection before spawning,
        /// so later calls without it reuse that choice. For example, (true, Slasher, 2) stores
        /// Slasher and skin 2, then instantiates slasherData.characterSkins[2] under the run's
        /// player root. The skin is a direct list index, so one past the end throws.
        /// </summary>
        public GameObject CreateNewCharacter(bool forceCharacter = false, CharacterType character = CharacterType.Eradicator, int skin = 0)
        {
            if(forceCharacter)
            {
                characterType = character;
                characterSkin = skin;
            }
            switch(characterType)
            {
                case CharacterType.Eradicator:
                    return Instantiate(eradicatorData.characterSkins[characterSkin], RunManager.Instance.GetPlayerRoot());
                    
                case CharacterType.Slasher:
                    return Instantiate(slasherData.characterSkins[characterSkin], RunManager.Instance.GetPlayerRoot());

                case CharacterType.Gunslinger:
                    return Instantiate(gunslingerData.characterSkins[characterSkin], RunManager.Instance.GetPlayerRoot());

                case CharacterType.Spark:
                    return Instantiate(sparkData.characterSkins[characterSkin], RunManager.Instance.GetPlayerRoot());
                default:
                    // A character type not listed here spawns nothing and returns null.
                    return null;

            }
        }

        // Scene Control

        public IEnumerator LoadWithDelay(Scene scene, float delay, bool additive = false)
        {
            // WaitForSeconds uses scaled time, so while Time.timeScale is 0 this delay does not
            // elapse. The fades and load waits below use real time instead.
            yield return new WaitForSeconds(delay);
            
            if(!additive) StartCoroutine(LoadAsync(scene, false));
            else StartCoroutine(LoadAdditiveAsync(scene, false));
        }

        /// <summary>
        /// Starts the load and returns at once; the transition runs as a coroutine on this object.
        /// </summary>
        public void Load(Scene scene, bool additive = false)
        {
            if(!additive) StartCoroutine(LoadAsync(scene, false));
            else StartCoroutine(LoadAdditiveAsync(scene, false));
        }

        /// <summary>
        /// Same as Load, but the black screen stays up once loading ends; the caller must call
        /// FadeToBlack(0) later.
        /// </summary>
        public void HiddenLoad(Scene scene, bool additive = false)
        {
            
            if(!additive) StartCoroutine(LoadAsync(scene, true));
            else StartCoroutine(LoadAdditiveAsync(scene, true));
        }

        private IEnumerator LoadAsync(Scene scene, bool hidden)
        {                      
            // Listeners hear that the current scene is leaving before the screen starts to go
            // black.
            eventManager.Publish(new OnSceneStartedUnloading(currScene));

            // The screen fades only when the last request was clear. If it is already black
            // (target 1), the load goes on without waiting.
            if(targetFadeValue == 0) 
            {
                FadeToBlack(1);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
            // The loading screen is shown and hidden by setting alpha directly, not faded.
            loadingScreen.alpha = 1;

            // The additive scene is unloaded before the main load. Its unload is not awaited, and
            // its unloaded event is published right after the call.
            if(currAddScene != Scene.NULL_SCENE)
            {
                WorldSceneEvents(currAddScene, false);
                SceneManager.UnloadSceneAsync((int) currAddScene);
                eventManager.Publish(new OnSceneUnloaded(currAddScene));
                currAddScene = Scene.NULL_SCENE;
            }

            eventManager.Publish(new OnSceneUnloaded(currScene));
            
            // Single mode replaces every loaded scene. The operation is kept so GetAsyncProgress
            // can report on it.
            asyncOperation = SceneManager.LoadSceneAsync((int) scene);

            while(!asyncOperation.isDone)
            {
                yield return null;
            }

            eventManager.Publish(new OnSceneLoaded(scene));

            currScene = scene;

            // The new scene is made active so objects created later go into it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int) scene));

            loadingScreen.alpha = 0;

            // A hidden load skips this step and leaves the screen black.
            if(targetFadeValue == 1 && !hidden)
            {
                FadeToBlack(0);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
        }

        private IEnumerator LoadAdditiveAsync(Scene scene, bool hidden)
        {
            // Only the additive scene is replaced; the main scene and currScene are not touched.
            if(currAddScene != Scene.NULL_SCENE)
            {
                eventManager.Publish(new OnSceneStartedUnloading(currAddScene));
            }

            if(targetFadeValue == 0) 
            {
                FadeToBlack(1);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
            loadingScreen.alpha = 1;

            if(currAddScene != Scene.NULL_SCENE)
            {
                WorldSceneEvents(currAddScene, false);
                // Here the world-unloaded event goes out a tenth of a second in real time before
                // the unload starts.
                yield return new WaitForSecondsRealtime(0.1f);
                SceneManager.UnloadSceneAsync((int) currAddScene);
                eventManager.Publish(new OnSceneUnloaded(currAddScene));
            }

            // Set before the load finishes, so IsTutorial already reports the new scene while it
            // loads.
            currAddScene = scene;
            
            asyncOperation = SceneManager.LoadSceneAsync((int) scene, LoadSceneMode.Additive);

            while(!asyncOperation.isDone)
            {
                yield return null;
            }

            GetEventManager().Publish(new OnSceneLoaded(scene));

            // World events follow OnSceneLoaded, so world listeners run after the generic scene
            // listeners.
            WorldSceneEvents(scene, true);

            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int) scene));

            loadingScreen.alpha = 0;

            if(targetFadeValue == 1 && !hidden)
            {
                FadeToBlack(0);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
        }

        /// <summary>
        /// Maps each world-type scene to its World value; Arena, RunHub and Tutorial use NO_WORLD.
        /// Any other scene publishes nothing.
        /// </summary>
        private void WorldSceneEvents(Scene newScene, bool loaded)
        {
            switch(newScene)
            {
                case Scene.World1:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.BLOOD, Scene.World1));
                    else eventManager.Publish(new OnWorldUnloaded(World.BLOOD, Scene.World1));
                    break;

                case Scene.World2:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.POISON, Scene.World2));
                    else eventManager.Publish(new OnWorldUnloaded(World.POISON, Scene.World2));
                    break;
                    
                case Scene.World3:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.LASER, Scene.World3));
                    else eventManager.Publish(new OnWorldUnloaded(World.LASER, Scene.World3));
                    break;

                case Scene.WorldFinal:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.FINAL, Scene.WorldFinal));
                    else eventManager.Publish(new OnWorldUnloaded(World.FINAL, Scene.WorldFinal));
                    break;

                case Scene.Arena:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.NO_WORLD, Scene.Arena));
                    else eventManager.Publish(new OnWorldUnloaded(World.NO_WORLD, Scene.Arena));
                    break;
                
                case Scene.RunHub:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.NO_WORLD, Scene.RunHub));
                    else eventManager.Publish(new OnWorldUnloaded(World.NO_WORLD, Scene.RunHub));
                    break;

                case Scene.Tutorial:
                    if(loaded) eventManager.Publish(new OnWorldLoaded(World.NO_WORLD, Scene.Tutorial));
                    else eventManager.Publish(new OnWorldUnloaded(World.NO_WORLD, Scene.Tutorial));
                    break;
            }
        }

        /// <summary>
        /// Records the target and wait time the load coroutines rely on. For example, with
        /// fadeToBlackDuration 0.5 and delay 0.25, GetFadeToBlackDuration returns 0.75.
        /// </summary>
        public void FadeToBlack(float targetValue, float delay = 0)
        {
            // Passing interactable as true makes the black screen block raycasts while it fades to
            // 1.
            StartCoroutine(Fade(blackScreen, targetValue, fadeToBlackDuration, delay, true));
            targetFadeValue = targetValue;
            currFadeToBlackDuration = fadeToBlackDuration + delay;
        }

        public void FadeScreen(CanvasGroup canvasGroup, float targetValue, float duration = 0.2f, float delay = 0, bool interactable = true)
        {
            StartCoroutine(Fade(canvasGroup, targetValue, duration, delay, interactable));
        }

        private IEnumerator Fade(CanvasGroup canvasGroup, float targetValue, float duration, float delay, bool interactable)
        {
            // Navigation events are turned off for the length of the fade, delay included.
            if(EventSystem.current != null) EventSystem.current.sendNavigationEvents = false;

            // Blocking is set at the start, so a fade to 1 blocks input at once and any other fade
            // frees it at once. Only an exact 1 with interactable set turns blocking on.
            if((targetValue == 1) && interactable)
            {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }

            yield return new WaitForSecondsRealtime(delay);

            // Read after the delay, so the fade starts from whatever alpha the group has by then.
            float startValue = canvasGroup.alpha;

            float time = 0;

            // Real time drives the fade, so it runs while the game is paused. With duration 0.2,
            // alpha is about halfway after 0.1 s. A duration of 0 skips the loop and snaps to the
            // target.
            while(time < duration)
            {
                canvasGroup.alpha = Mathf.Lerp(startValue, targetValue, time / duration);
                time += Time.unscaledDeltaTime;
                yield return null;
            }

            if(EventSystem.current != null) EventSystem.current.sendNavigationEvents = true;

            // The final assignment makes the alpha land exactly on the target, since the loop
            // stops a step short.
            canvasGroup.alpha = targetValue;
        }

        private IEnumerator ShutterFade(float close, float duration, float delay = 0f)
        {
            if(EventSystem.current != null) EventSystem.current.sendNavigationEvents = false;

            yield return new WaitForSecondsRealtime(delay);

            float time = 0;

            // A close value of exactly 1 turns each shutter -50 degrees on z; any other value
            // turns it +50.
            float targetValue = close == 1 ? -50 : 50;

            List<Vector3> targetValues = new List<Vector3>();

            foreach(Transform t in shutters)
            {
                var targetAngles = t.eulerAngles + new Vector3(0f, 0f, (targetValue));
                targetValues.Add(targetAngles);
            }

            while(time < duration)
            {
                for(int i = 0; i < shutters.Count; i++)
                {
                    // Each frame a shutter moves at most |targetValue| / (duration * 10) degrees
                    // toward its target. With duration 0.5 that is 10 degrees a frame.
                    shutters[i].eulerAngles = Vector3.MoveTowards(shutters[i].eulerAngles, targetValues[i], Mathf.Abs(targetValue) / (duration * 10));
                }
                time += Time.unscaledDeltaTime / duration;
                
                yield return null;
            }

            // Afterwards every shutter is snapped to its computed angle, whatever the loop
            // reached.
            for(int i = 0; i < shutters.Count; i++)
            {
                shutters[i].eulerAngles = targetValues[i];
            }

            if(EventSystem.current != null) EventSystem.current.sendNavigationEvents = true;
        }

        public DevKeys GetDevKeys()
        {
            return devKeys;
        }

        /// <summary>
        /// Returns -1 before any load has started. After that it reports the last operation, even
        /// once it is done.
        /// </summary>
        public float GetAsyncProgress()
        {
            if(asyncOperation != null)
            {
                return asyncOperation.progress;
            }

            return -1;
        }

        public Scene GetCurrentScene()
        {
            return currScene;
        }

        public bool IsCurrentSceneMenu()
        {
            // Build index 0, Start and End all count as menu scenes.
            if((int) currScene == 0 || currScene == Scene.Start || currScene == Scene.End) return true;
            return false;
        }

        public CharacterType GetSceneCharacter()
        {
            return characterType;
        }

        public CharacterVariant GetSceneCharacterVariant()
        {
            return characterVariant;
        }

        /// <summary>
        /// A bare call also resets the variant to Alpha and the skin to 0.
        /// </summary>
        public void SetSceneCharacter(CharacterType character, CharacterVariant variant = CharacterVariant.Alpha, int skin = 0)
        {
            characterType = character;
            characterSkin = skin;
            characterVariant = variant;
        }

        /// <summary>
        /// Reports the stored flag only. Awake sets QualitySettings.vSyncCount to 0 without reading
        /// it.
        /// </summary>
        public bool IsVSyncEnabled()
        {
            return vSyncEnabled;
        }

        public void SetVSyncEnabled(bool newState)
        {
            vSyncEnabled = newState;
        }

        /// <summary>
        /// Returns 0 until FadeToBlack has been called.
        /// </summary>
        public float GetFadeToBlackDuration()
        {
            return currFadeToBlackDuration;
        }

        public bool IsExperiment()
        {
            return isExperiment;
        }

        /// <summary>
        /// Checks only the additive scene, so a Tutorial loaded as the main scene returns false.
        /// </summary>
        public bool IsTutorial()
        {
            return currAddScene == Scene.Tutorial;
        }

        public bool IsReleaseBuild()
        {
            return releaseBuild;
        }

        public GameType GetGameType()
        {
            return gameType;
        }

        /// <summary>
        /// A character type not listed here returns null.
        /// </summary>
        public CharacterData GetCharacterData(CharacterType charType)
        {
            switch(charType)
            {
                case CharacterType.Eradicator:
                    return eradicatorData;

                case CharacterType.Slasher:
                    return slasherData;

                case CharacterType.Gunslinger:
                    return gunslingerData;

                case CharacterType.Spark:
                    return sparkData;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The id is a direct list index, so a missing id throws instead of returning null.
        /// </summary>
        public NPCData GetNPCData(int id)
        {
            return npcsData[id];
        }
        
    }
}
