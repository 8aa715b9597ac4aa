using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngineInternal;

namespace Dorradex.Managers
{
    /// <summary>
    /// Scene-level coordinator for a single run. Other code reaches it through Instance, so only
    /// one should exist per loaded scene; a second instance's Awake replaces the first.
    /// </summary>
    public class RunManager : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Set in Awake and never cleared, so after this object is destroyed the field still holds
        /// the destroyed reference until the next Awake.
        /// </summary>
        private static RunManager _Instance;

        /// <summary>Access point to the event service.</summary>
        private IEventBus eventBus;
        /// <summary>Access point to the currently active world.</summary>
        private World currentWorld;
        /// <summary>Access point to the game UI manager.</summary>
        private UIManager uiManager;
        /// <summary>Access point to the tree map manager.</summary>
        private TreeMapManager treeMapManager;
        /// <summary>Access point to all particles.</summary>
        private ParticleManager particleManager;
        /// <summary>Access point to the pool manager.</summary>
        private PoolManager poolManager;
        /// <summary>Access point to the effect manager.</summary>
        private EffectManager effectManager;
        /// <summary>Current timer of the run.</summary>
        private Vector3 runTimer = Vector3.zero;

        /// <summary>Number of worlds completed.</summary>
        [Header("RUN PROGRESSION")]
        [SerializeField] private int worldsCompleted;
        /// <summary>Current number of nodes completed.</summary>
        [SerializeField] private int nodesCompleted;
        /// <summary>Worlds that have been completed.</summary>
        private List<World> worldsCompletedList;

        /// <summary>Access point to the level camera.</summary>
        [Header("CAMERA")]
        [SerializeField] private LevelCamera levelCamera;
        /// <summary>Access point to the tree camera.</summary>
        [SerializeField] private TreeCamera treeCamera;

        /// <summary>Access point to the currently active player.</summary>
        [Header("PLAYER")]
        [SerializeField] private PlayerBehaviour activePlayer;
        /// <summary>Target for enemies to target.</summary>
        [SerializeField] private GameObject enemyTarget;

        /// <summary>The first world to load at the start of the run.</summary>
        [Header("WORLDS")]
        [SerializeField] public Scene spawnWorld;

        /// <summary>Pet object for entering and exiting rooms/</summary>
        [SerializeField] private GameObject pet;
        private Animator petAnimator;

        /// <summary>Access point to the rewards library.</summary>
        [Header("ITEMS")]
        [SerializeField] private RewardsLibrary rewardsLib;

        /// <summary>Root for the currently active player.</summary>
        [Header("ROOTS")]
        [SerializeField] private Transform playerRoot;

        /// <summary>Damage source to override other damage sources with.</summary>
        [SerializeField] private DamageSource forcedDamageSource;

        #endregion
        #region Accessors

        /// <summary>
        /// Logs an error but still returns null when read before Awake, so callers in other
        /// objects' Awake can get null depending on execution order.
        /// </summary>
        public static RunManager Instance
        { 
            get 
            {                 
                if (_Instance == null)
                {
                    Debug.LogError("Attempting to access RunManager before it's been created.");
                }

                return _Instance;
            } 
        }

        #endregion

        /// <summary>
        /// Called first upon scene load. Initializes services.
        /// </summary>
        private void Awake()
        {
            // Assigned before anything else so that components found below can already use
            // RunManager.Instance during their own setup.
            _Instance = this;

            // These managers are looked up only among this object's children; a manager placed
            // elsewhere in the scene stays null.
            uiManager = GetComponentInChildren<UIManager>();
            treeMapManager = GetComponentInChildren<TreeMapManager>();
            particleManager = GetComponentInChildren<ParticleManager>();
            poolManager = GetComponentInChildren<PoolManager>();
            effectManager = GetComponentInChildren<EffectManager>();

            // AppController must already exist when this Awake runs, or the subscription below
            // throws.
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);

            // The pet must carry an Animator; the enter and exit cutscenes play states on it by
            // name.
            petAnimator = pet.GetComponent<Animator>();
        }

        /// <summary>
        /// Called second upon scene load. Loads current world and spawns correct player.
        /// </summary>
        private void Start()
        {
            AppController.Instance.GetInputManager().ChangeToGameCursor();

            // Created in Start rather than at declaration, so GetWorldsCompletedList returns null
            // before Start has run.
            worldsCompletedList = new List<World>();

            // A player who has not finished the tutorial always starts in the tutorial scene,
            // whatever spawnWorld is set to.
            if (AppController.Instance.GetProgressionManager().IsTutorialCompleted())
            {
                LoadWorld(spawnWorld);
            }
            else
            {
                LoadWorld(Scene.Tutorial);
            }
            // The character is created inactive and only switched on by EnterRoomWithPet, so
            // nothing sees the player until the enter cutscene.
            var obj = AppController.Instance.CreateNewCharacter(forceCharacter: false, CharacterType.Eradicator, 0);
            obj.SetActive(false);
            activePlayer = obj.GetComponent<PlayerBehaviour>();
            activePlayer.SetVariant(AppController.Instance.characterVariant);
            enemyTarget = activePlayer.gameObject;

            // Under this condition the run begins with one world already counted as completed,
            // although worldsCompletedList stays empty.
            if(AppController.Instance.IsExperiment() && AppController.Instance.GetProgressionManager().PrologueCompleted())
            {
                worldsCompleted++;
            }

            // Published last so listeners find activePlayer and enemyTarget already set.
            eventBus.Publish(new OnRunStarted());
        }

        /// <summary>
        /// Called third upon scene load. Runs the run in realtime.
        /// </summary>
        private void FixedUpdate()
        {
            // Time.deltaTime inside FixedUpdate returns the fixed timestep, so the timer advances
            // by one fixed step per physics tick and scales with Time.timeScale.
            RunTimer();
        }

        /// <summary>
        /// Upon destruction of Run Manager, unsubscribe from events.
        /// </summary>
        private void OnDestroy()
        {
            eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
        }

        #region TREE MAP

        public TreeMapManager GetTreeMapManager()
        {
            return treeMapManager;
        }

        #endregion

        #region User Interface (UI)

        public UIManager GetUIManager()
        {
            return uiManager;
        }

        #endregion
        #region PARTICLES

        public ParticleManager GetParticleManager()
        {
            return particleManager;
        }

        #endregion
        #region CAMERAS

        public LevelCamera GetLevelCamera()
        {
            return levelCamera;
        }


        public void SetLevelCamera(LevelCamera newCamera)
        {
            levelCamera = newCamera;
            // activePlayer must be set before this call, or it throws; a camera registered before
            // Start has no player to follow yet.
            levelCamera.SetFollowTarget(activePlayer.transform);
        }


        public TreeCamera GetTreeCamera()
        {
            return treeCamera;
        }


        public void SetTreeCamera(TreeCamera newCamera)
        {
            treeCamera = newCamera;
        }

        #endregion

        #region CAMERA TRANSITIONS

        /// <summary>
        /// Runs under real time so a zero time scale during the fade cannot stall it. Pausing stays
        /// disabled here; only ActivateTreeCamera turns it back on.
        /// </summary>
        public IEnumerator ActivateGameCamera()
        {
            GetUIManager().SetCanPause(false);
            // Fades fully to black and waits for it, so the camera and tree map swap happens off
            // screen.
            AppController.Instance.FadeToBlack(1f, 0f);
            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            treeMapManager.ActivateTreeMap(false);
            levelCamera.Activate();
            treeCamera.Deactivate();
            uiManager.GetTreeMapUI().Disable();

            AppController.Instance.FadeToBlack(0f, 0f);
            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());
        }


        public void EnableTreeCamera(bool clearRoom)
        {
            StartCoroutine(ActivateTreeCamera(clearRoom));
        }


        private IEnumerator ActivateTreeCamera(bool clearRoom)
        {
            AppController.Instance.FadeToBlack(1f, 0f);
            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            // Ends any running cutscene before the map is shown, since the exit cutscene publishes
            // its own start without a matching finish.
            eventBus.Publish(new OnCutsceneFinished());

            treeMapManager.ActivateTreeMap(true);
            levelCamera.Deactivate();
            treeCamera.Activate();

            if (clearRoom)
            {
                // Clears the room only while the screen is black, so the player never sees the
                // room being emptied.
                WorldManager.Instance.ClearRoom();
            }
            uiManager.GetTreeMapUI().Enable();   

            AppController.Instance.FadeToBlack(0f, 0f);
            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            uiManager.SetCanPause(true);
        }

        #endregion
        #region RUN TIMER

        /// <summary>
        /// runTimer stores hours in x, minutes in y and seconds in z. When seconds reach 60, z
        /// resets to 0 and the fraction above 60 is lost, so long runs read slightly short.
        /// </summary>
        private void RunTimer()
        {
            runTimer.z += Time.deltaTime;        //seconds

            if(runTimer.z >= 60)
            {
                runTimer.y += 1;                 //minutes
                runTimer.z = 0;

                if(runTimer.y >= 60)
                {
                    runTimer.x += 1;             //hours
                    runTimer.y = 0;
                }
            }
        }

        #endregion

        #region LOADING WORLDS

        /// <summary>
        /// Each world scene also sets currentWorld for CompleteWorld. Hub, tutorial, arena and
        /// debug scenes set NO_WORLD. Values with no case leave currentWorld unchanged and load
        /// nothing.
        /// </summary>
        public void LoadWorld(Scene worldToLoad)
        {
            switch (worldToLoad)
            {
                case Scene.Tutorial:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.Tutorial, true);
                    break;
                case Scene.Hub:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.Hub, false);
                    break;
                case Scene.RunHub:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.RunHub, true);
                    break;
                case Scene.World1:
                    currentWorld = World.BLOOD;
                    // World scenes load after a 1.5 second delay through a coroutine on this
                    // object, so destroying this object within that time cancels the load.
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World1, 1.5f, true));
                    break;
                case Scene.World2:
                    currentWorld = World.POISON;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World2, 1.5f, true));
                    break;
                case Scene.World3:
                    currentWorld = World.LASER;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World3, 1.5f, true));
                    break;
                case Scene.WorldFinal:
                    currentWorld = World.FINAL;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.WorldFinal, 1.5f, true));
                    break;
                case Scene.Arena:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.Arena, true);
                    break;
                case Scene.DebugRooms:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.DebugRooms, true);
                    break;
                case Scene.DebugEnemies:
                    currentWorld = World.NO_WORLD;
                    AppController.Instance.Load(Scene.DebugEnemies, true);
                    break;
            }
        }

        #endregion

        #region END RUN

        public void FinishRun(bool isPlayerDead = false, DamageSource deathSource = null)
        {
            // Enemies lose their target first, so nothing keeps attacking while the end of the run
            // is handled.
            SetEnemyTarget(null);

            if (!isPlayerDead)
            {
                // A dead player is left alone, since death has presumably already handled the
                // entity; only a surviving player is disabled here.
                activePlayer.DisableEntity();
            }

            eventBus.Publish(new OnRunCompleted(activePlayer, deathSource, isPlayerDead, runTimer));
        }

        #endregion

        #region ROOM TRANSITIONS

        //PLAYER ENTERS THE ROOM
        public void EnterRoomWithPet()
        {
            StartCoroutine(EnterRoomCoroutine());
        }


        /// <summary>
        /// Timing: the pet appears at the player position and drops for 0.6 seconds, the player
        /// appears for 0.2 seconds, then the pet leaves. The player can take damage only after the
        /// full 0.8 seconds.
        /// </summary>
        private IEnumerator EnterRoomCoroutine()
        {
            //CUTSCENE START SETUP
            eventBus.Publish(new OnCutsceneStarted());
            pet.transform.position = activePlayer.GetPosition();
            pet.SetActive(true);
            petAnimator.Play("Enter", -1, 0);
            pet.GetComponent<AudioEntity>().Play("Drop");

            // Scaled-time waits: the cutscene stretches with Time.timeScale and stops while the
            // game is paused.
            yield return new WaitForSeconds(0.6f);

            //CUTSCENE START
            activePlayer.gameObject.SetActive(true);
            activePlayer.GetMesh().SetActive(true);

            yield return new WaitForSeconds(0.2f);

            //CUTSCENE END SETUP
            pet.SetActive(false);
            activePlayer.SetCanReceiveDamage(true);
            activePlayer.GetDashFeedbackRoot().SetActive(true);
            eventBus.Publish(new OnPlayerSpawn(activePlayer));
            eventBus.Publish(new OnCutsceneFinished());
        }

        //PLAYER EXITS THE ROOM
        public void ExitRoomWithPet()
        {
            StartCoroutine(ExitRoomCoroutine());
        }


        /// <summary>
        /// Timing: 0.8 s pickup sound, 0.7 s pet animation, 0.3 s with the player hidden, so 1.8 s
        /// in total before ExitRoom runs.
        /// </summary>
        private IEnumerator ExitRoomCoroutine()
        {
            //CUTSCENE START
            eventBus.Publish(new OnCutsceneStarted());
            pet.GetComponent<AudioEntity>().Play("PickUp");

            //CUTSCENE BODY
            yield return new WaitForSeconds(0.8f);

            //CUTSCENE MIDDLE SETUP
            pet.transform.position = activePlayer.GetPosition();
            pet.SetActive(true);
            petAnimator.Play("Exit", -1, 0);

            yield return new WaitForSeconds(0.7f);

            //CUTSCENE MIDDLE SETUP
            activePlayer.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.3f);

            //CUTSCENE END SETUP
            pet.SetActive(false);
            // No OnCutsceneFinished is sent here; ActivateTreeCamera publishes it. When the last
            // room leads to CompleteWorld, nothing ends the cutscene.
            ExitRoom();            
        }


        private void ExitRoom()
        {
            // The last room ends the world and goes back to the run hub; any other room returns to
            // the tree map and clears it.
            if (treeMapManager.IsPlayerInLastRoom())
            {
                CompleteWorld();
            }
            else
            {
                EnableTreeCamera(true);
            }
            
            // Published after the branch; its handler runs on a later frame and raises the -1 that
            // CompleteWorld set to 0.
            AppController.Instance.GetEventManager().Publish(new OnRoomFinished(WorldManager.Instance.GetActiveRoom()));
        }

        #endregion

        #region WORLDS

        /// <summary>
        /// Resets the node count for the next world and records the world being left. currentWorld
        /// is read before LoadWorld overwrites it. The count starts at -1 because the last room's
        /// OnRoomFinished is handled after this and counts it.
        /// </summary>
        public void CompleteWorld()
        {
            worldsCompleted++;
            nodesCompleted = -1;

            World completedWorld = currentWorld;
            worldsCompletedList.Add(completedWorld);

            eventBus.Publish(new OnWorldFinished(completedWorld));

            LoadWorld(Scene.RunHub);
        }

        #endregion

        /// <summary>
        /// Spawn reward at a position.
        /// </summary>
        /// <param name="type">Type of reward to spawn.</param>
        /// <param name="position">Position to spawn reward at.</param>
        /// <returns>Spawned reward.</returns>
        public GameObject CreateReward(RewardItemType type, Vector3 position)
        {
            // rewardsLib must return an entry for every type passed in, or this throws.
            return Instantiate(rewardsLib.ReturnReward(type).rewardPrefab, position, Quaternion.identity);
        }

        /// <summary>
        /// Spawn reward.
        /// </summary>
        /// <param name="type">Type of reward to spawn.</param>
        /// <param name="transfrom">Transform as the base of the spawned reward.</param>
        /// <returns>Spawned reward.</returns>
        public GameObject CreateReward(RewardItemType type, Transform transfrom)
        {
            // Spawned as a child of the given transform, so the reward moves with it and is
            // destroyed along with it.
            return Instantiate(rewardsLib.ReturnReward(type).rewardPrefab, transfrom);
        }

        #region EVENTS

        /// <summary>
        /// Event Subscription for when the room is finished.
        /// </summary>
        /// <param name="eventData">Event data of the finished room.</param>
        private void OnRoomFinished(OnRoomFinished eventData)
        {
            // Counts every finished room, including the one that completes a world.
            nodesCompleted++;
        }

        #endregion
        #region ACCESSORS / MUTATORS

        public RewardsLibrary GetRewardsLibrary()
        {
            return rewardsLib;
        }


        public PlayerBehaviour GetActivePlayer()
        {
            return activePlayer;
        }


        public Transform GetEnemyTarget()
        {
            if (enemyTarget != null)
            {
                return enemyTarget.transform;
            }
            else
            {
                return null;
            }
        }


        public void SetEnemyTarget(GameObject newTarget)
        {
            enemyTarget = newTarget;
        }


        public PoolManager GetPoolManager()
        {
            return poolManager;
        }


        public EffectManager GetEffectManager()
        {
            return effectManager;
        }


        public World GetCurrentWorld()
        {
            return currentWorld;
        }


        public int GetWorldsCompleted()
        {
            return worldsCompleted;
        }


        public int GetNodesCompleted()
        {
            return nodesCompleted;
        }


        /// <summary>
        /// Returns the live list, so callers that change it change the run record.
        /// </summary>
        public List<World> GetWorldsCompletedList()
        {
            return worldsCompletedList;
        }


        public Transform GetPlayerRoot()
        {
            return playerRoot;
        }


        public Vector3 GetRunTimer()
        {
            return runTimer;
        }


        /// <summary>
        /// Hours, minutes and whole seconds combined, e.g. (1, 2, 30.7) gives 3600 + 120 + 30 =
        /// 3750. Fractions are dropped before the sum, and the result is returned as a float.
        /// </summary>
        public float GetRunTimerInSeconds()
        {
            int seconds = 0;
            seconds += (int)(runTimer.x * 60 * 60);
            seconds += (int)(runTimer.y * 60);
            seconds += (int)(runTimer.z);

            return seconds;
        }

        public DamageSource GetForcedDS()
        {
            return forcedDamageSource;
        }

        #endregion
    }
}
