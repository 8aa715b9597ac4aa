/*
 * Owns the rooms of the current world. When a world loads, it instantiates one copy of every room
 * prefab, clears each one and teleports the player into the first quest room. Rooms are later
 * picked by type, either at random while avoiding the room just left or by id, and TeleportToRoom
 * activates one, moves the player and publishes room events on the event bus. ClearRoom tears down
 * the active room and destroys everything under the world and enemy roots, and the OnRoomUnloaded
 * event it publishes is what records previousRoom for the next random pick. NavMesh helpers find
 * reachable floor points around a position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace Dorradex.Managers
{
    public class WorldManager : MonoBehaviour
    {
        private static WorldManager _Instance;
        /// <summary>
        /// Returns whatever Awake last stored. Before Awake it logs an error and still returns
        /// null, so the getter itself throws nothing.
        /// </summary>
        public static WorldManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    Debug.LogError("Attempting to access WorldManager before it's been created.");
                }

                return _Instance;
            }
        }
        private IEventBus eventBus;

        [Header("MANAGERS")]
        [SerializeField] private WaveManager waveManager;

        [Header("ROOTS")]
        [SerializeField] private Transform worldRoot;
        [SerializeField] private Transform enemyRoot;

        [Header("ROOMS")]
        [SerializeField] private List<GameObject> combatRoomPrefabs;
        [SerializeField] private List<GameObject> questRoomPrefabs;
        [SerializeField] private List<GameObject> challengeRoomPrefabs;
        [SerializeField] private List<GameObject> shopRoomPrefabs;
        [SerializeField] private List<GameObject> bossRoomPrefabs;
        /// <summary>
        /// Pool that challenge rooms draw handicaps from; chosen ones are instantiated under
        /// enemyRoot, so ClearRoom destroys them along with everything else there.
        /// </summary>
        [SerializeField] private List<RoomHandicap> handicapPrefabs;

        // Lists for each room type
        private List<RoomController> combatRooms;
        private List<RoomController> puzzleRooms;
        private List<RoomController> challengeRooms;
        private List<RoomController> shopRooms;
        private List<RoomController> bossRooms;

        // The currently active room
        private RoomController activeRoom;
        /// <summary>
        /// Set only by OnRoomUnloaded, and read by GetRandomRoom so it avoids the room just left.
        /// It starts null, so the first random pick accepts any non-null room.
        /// </summary>
        private RoomController previousRoom;

        private void Awake()
        {
            // Subscribing in Awake means AppController must already exist; a second WorldManager
            // would replace the static instance.
            _Instance = this;
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }

        private void OnDestroy()
        {
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }

        public WaveManager GetWaveManager()
        {
            return waveManager;
        }


        /// <summary>
        /// Creates and disables all the rooms a player can visit in this world.
        /// </summary>
        private void InitializeRooms()
        {
            // Each prefab is instantiated once at the origin and Clear is called on it right away,
            // so every room exists up front and is reused rather than recreated between visits.
            // This runs on every world load and builds fresh lists each time. Quest prefabs fill
            // puzzleRooms, which the QUEST cases read.
            combatRooms = new List<RoomController>();
            for (int i = 0; i < combatRoomPrefabs.Count; i++)
            {
                GameObject go = Instantiate<GameObject>(combatRoomPrefabs[i]);
                go.transform.position = Vector3.zero;
                var rc = go.GetComponent<RoomController>();
                rc.Clear();
                combatRooms.Add(rc);
            }

            puzzleRooms = new List<RoomController>();
            for (int i = 0; i < questRoomPrefabs.Count; i++)
            {
                GameObject go = Instantiate<GameObject>(questRoomPrefabs[i]);
                go.transform.position = Vector3.zero;
                var rc = go.GetComponent<RoomController>();
                rc.Clear();
                puzzleRooms.Add(rc);
            }

            challengeRooms = new List<RoomController>();
            for (int i = 0; i < challengeRoomPrefabs.Count; i++)
            {
                GameObject go = Instantiate<GameObject>(challengeRoomPrefabs[i]);
                go.transform.position = Vector3.zero;
                var rc = go.GetComponent<RoomController>();
                rc.Clear();
                challengeRooms.Add(rc);
            }

            shopRooms = new List<RoomController>();
            for (int i = 0; i < shopRoomPrefabs.Count; i++)
            {
                GameObject go = Instantiate<GameObject>(shopRoomPrefabs[i]);
                go.transform.position = Vector3.zero;
                var rc = go.GetComponent<RoomController>();
                rc.Clear();
                shopRooms.Add(rc);
            }
            
            bossRooms = new List<RoomController>();
            for (int i = 0; i < bossRoomPrefabs.Count; i++)
            {
                GameObject go = Instantiate<GameObject>(bossRoomPrefabs[i]);
                go.transform.position = Vector3.zero;
                var rc = go.GetComponent<RoomController>();
                rc.Clear();
                bossRooms.Add(rc);
            }
        }

        /// <summary>
        /// Creates the new room, hides the player and moves them to its spawn point,
        /// sets the room's reward, activates the game camera unless it is the first room,
        /// and finally announces that the room has started.
        /// </summary>
        public void TeleportToRoom(RoomController newRoom, RewardItemType reward, bool firstRoom=false)
        {
            StartCoroutine(TeleportToRoomCoroutine(newRoom, reward, firstRoom));
        }

        public IEnumerator TeleportToRoomCoroutine(RoomController newRoom, RewardItemType reward, bool firstRoom=false)
        {
            // CreateRoom runs first, so OnRoomLoaded is published before the player has been
            // hidden and moved.
            CreateRoom(newRoom);
            RunManager.Instance.GetActivePlayer().GetMesh().SetActive(false);
            RunManager.Instance.GetActivePlayer().SetPosition(newRoom.GetPlayerSpawningPoint().position);
            newRoom.SetReward(reward);

            // The first room skips the camera coroutine and carries on in the same frame. Later
            // rooms wait for that coroutine to finish, so OnRoomStarted is published only after
            // the camera step completes.
            if (!firstRoom)
                yield return StartCoroutine(RunManager.Instance.ActivateGameCamera());

            eventBus.Publish<OnRoomStarted>(new OnRoomStarted(newRoom, firstRoom));
        }

        // Creates a new room and stores references to figure out next room and loot-drop
        private void CreateRoom(RoomController room)
        {
            // The room is marked active before it is announced, so any OnRoomLoaded handler that
            // calls GetActiveRoom sees the new room.
            room.Create(0);
            activeRoom = room;
            eventBus.Publish<OnRoomLoaded>(new OnRoomLoaded(room));
        }


        // Performs cleanup events after current room is completed
        public void ClearRoom()
        {
            // With no active room the call does nothing, so repeated calls, such as
            // OnWorldUnloaded after a room was already cleared, publish OnRoomUnloaded only once
            // per room.
            if (activeRoom == null) { return; }

            // reference active room and deactivate gameObject
            RoomController oldRoom = activeRoom;
            activeRoom.Clear();
            activeRoom = null;

            // clear world and enemy roots
            foreach (Transform child in worldRoot)
                Destroy(child.gameObject);
            foreach (Transform child in enemyRoot)
                Destroy(child.gameObject);

            // This class's own OnRoomUnloaded handler records oldRoom as previousRoom.
            eventBus.Publish<OnRoomUnloaded>(new OnRoomUnloaded(oldRoom));
        }

        /// <summary>
        /// Returns the correct room of the given type.
        /// </summary>
        /// <returns>Room instance that should be played next.</returns>
        public RoomController GetRoomWithId(RoomType roomType, int newId)
        {
            // Within each type, the id search runs only when newId is below the list count. An id
            // at or above the count, or one no room reports, falls back to the first room of that
            // list, so each list is expected to hold at least one room. Example: with three combat
            // rooms reporting ids 0, 1 and 2, newId 1 returns the room reporting 1, and newId 5
            // returns the first room. Types without a case here, such as ELITE_COMBAT, return
            // null.
            switch (roomType)
            {
                case RoomType.COMBAT:

                    if (newId < combatRooms.Count)
                        for (int i = 0; i < combatRooms.Count; i++)
                        {
                            if (newId == combatRooms[i].GetId())
                            {
                                return combatRooms[i];
                            }
                        }
                    return combatRooms[0];

                case RoomType.QUEST:

                    if (newId < puzzleRooms.Count)
                        for (int i = 0; i < puzzleRooms.Count; i++)
                        {
                            if (newId == puzzleRooms[i].GetId())
                            {
                                return puzzleRooms[i];
                            }
                        }
                    return puzzleRooms[0];

                case RoomType.CHALLENGE:

                    if (newId < challengeRooms.Count)
                        for (int i = 0; i < challengeRooms.Count; i++)
                        {
                            if (newId == challengeRooms[i].GetId())
                            {
                                return challengeRooms[i];
                            }
                        }
                    return challengeRooms[0];

                case RoomType.SHOP:

                    if (newId < shopRooms.Count)
                        for (int i = 0; i < shopRooms.Count; i++)
                        {
                            if (newId == shopRooms[i].GetId())
                            {
                                return shopRooms[i];
                            }
                        }
                    return shopRooms[0];

                case RoomType.BOSS:

                    if (newId < bossRooms.Count)
                        for (int i = 0; i < bossRooms.Count; i++)
                        {
                            if (newId == bossRooms[i].GetId())
                            {
                                return bossRooms[i];
                            }
                        }
                    return bossRooms[0];
            }

            return null;
        }

        // Returns random room of given room type
        public RoomController GetRandomRoom(RoomType roomType, int questRoomId)
        {
            // room starts as previousRoom, so the loop body runs at least once and then redraws
            // until the pick differs from previousRoom.
            RoomController room = previousRoom;

            // failSafe bounds the redraws. It is incremented after each draw and the loop breaks
            // once it passes 10, so at most 11 draws are made and the last one is kept even if it
            // repeats previousRoom. QUEST always yields the same room for a given questRoomId, so
            // if that room was the previous one, all 11 iterations run and it is returned anyway.
            int failSafe = 0;
            while (room == previousRoom)
            {
                switch (roomType)
                {
                    case RoomType.COMBAT:
                    case RoomType.ELITE_COMBAT:
                        // ELITE_COMBAT shares the combat pool; SetRoomType stamps the requested
                        // type onto the room after the loop.
                        room = combatRooms[Random.Range(0, combatRooms.Count)];
                        break;
                    case RoomType.QUEST:
                        room = puzzleRooms[questRoomId];
                        break;
                    case RoomType.CHALLENGE:
                        room = CreateChallengeRoom();
                        break;
                    case RoomType.SHOP:
                        room = shopRooms[Random.Range(0, shopRooms.Count)];
                        break;
                    case RoomType.BOSS:
                        // Boss rooms return straight out of the loop, skipping the repeat check,
                        // SetRoomType and handicaps. STAGE_ONE uses index 1 and every other stage
                        // index 0, so STAGE_ONE needs at least two boss rooms.
                        GameStage progress = AppController.Instance.GetProgressionManager().GetGameStage();
                        if (progress == GameStage.STAGE_ONE)
                            return bossRooms[1];
                        else
                            return bossRooms[0];
                    default:
                        return null;
                }
                failSafe += 1;
                if (failSafe > 10)
                {
                    break;
                }
            }
            room.SetRoomType(roomType);
            // Challenge rooms get one handicap picked and spawned here, when the room is selected
            // rather than when it is entered.
            if (roomType == RoomType.CHALLENGE)
                ChooseRandomHandicaps(1);
            return room;
        }

        public RoomController CreateChallengeRoom()
        {
            RoomController newRoom = null;

            // Only COMBAT yields a room; INSTA_KILL and INSTA_FAIL leave newRoom null.
            ChallengeType chType = ChooseRandomChallengeType();

            switch (chType)
            {
                case ChallengeType.COMBAT:
                    newRoom = combatRooms[Random.Range(0, combatRooms.Count)];
                    break;
                case ChallengeType.INSTA_KILL:
                    break;
                case ChallengeType.INSTA_FAIL:
                    break;
            }

            return newRoom;
        }

        // Get a random point inside the room bounds (only on NavMesh)
        public Vector3 GetFloorPoint(Vector3 center, float radius = 3f, bool onlyPerimeter = false, bool checkPathViable = true)
        {
            int tries = 0;

            // Up to 20 samples are tried, but the first successful sample ends the search. If the
            // path check is on and fails for that point, center is returned without trying
            // another. Vector3.zero doubles as the failure marker, so a sample landing exactly on
            // the world origin counts as a miss. center is a struct copy with y forced to 0.5, and
            // that adjusted value is what comes back on failure.
            while (tries < 20)
            {
                center.y = 0.5f;
                Vector3 spawn = GetRandomPoint(center, radius, onlyPerimeter);
                if (spawn != Vector3.zero)
                {
                    if ((checkPathViable && IsPathViable(center, spawn)) || !checkPathViable)
                        return spawn;
                    else
                        return center;
                }
                tries += 1;
            }
            return center;
        }

        public bool IsPathViable(Vector3 origin, Vector3 destination)
        {
            NavMeshPath path = new NavMeshPath();
            // The area mask shifts 1 by the index of the "Floor" area, so only that area is used
            // for the path; partial or invalid paths count as not viable.
            NavMesh.CalculatePath(origin, destination, 1 << NavMesh.GetAreaFromName("Floor"), path);
            if (path.status == NavMeshPathStatus.PathComplete)
            {
                return true;
            }
            return false;
        }

        private Vector3 GetRandomPoint(Vector3 center, float radius, bool onlyPerimeter)
        {
            Vector2 randomCircle = Vector2.zero;

            // Normalizing a point from inside the unit circle puts it on the circle's edge, so the
            // sample lands at full radius from center; otherwise it can fall anywhere within.
            // Example: radius 3 and circle point (0.6, 0.8) give an offset of (1.8, 1.5, 2.4),
            // because the 0.5 height is scaled by radius too.
            if (onlyPerimeter)
                randomCircle = Random.insideUnitCircle.normalized;
            else
                randomCircle = Random.insideUnitCircle;

            NavMeshHit hit;
            // SamplePosition looks up to radius away for the nearest Floor point; the code treats
            // an infinite x in the hit as no point found.
            NavMesh.SamplePosition(new Vector3(randomCircle.x, 0.5f, randomCircle.y) * radius + center, out hit, radius, 1 << NavMesh.GetAreaFromName("Floor"));
            if (hit.position.x == Mathf.Infinity)
                return Vector3.zero;
            return hit.position;
        }

        private ChallengeType ChooseRandomChallengeType()
        {
            // The integer overload of Random.Range excludes its upper bound, so Range(0, 1) always
            // returns 0 and the cast always yields the ChallengeType whose value is 0.
            return (ChallengeType)Random.Range(0, 1);
        }

        private void ChooseRandomHandicaps(int numOfHandicaps)
        {
            // Draws without replacement: each pick is removed from a copy of handicapPrefabs, so
            // no handicap repeats, and asking for more than exist stops once the copy is empty.
            List<RoomHandicap> chosenHandicaps = new List<RoomHandicap>();
            List<RoomHandicap> possibleHandicaps = new List<RoomHandicap>();
            for (int i = 0; i < handicapPrefabs.Count; i++)
            {
                RoomHandicap concreteHandicap = handicapPrefabs[i];
                possibleHandicaps.Add(concreteHandicap);
            }

            for (int i = 0; i < numOfHandicaps; i++)
            {
                if (possibleHandicaps.Count <= 0)
                    break;
                int rand = Random.Range(0, possibleHandicaps.Count);
                chosenHandicaps.Add(possibleHandicaps[rand]);
                possibleHandicaps.RemoveAt(rand);
            }

            for (int i = 0; i < chosenHandicaps.Count; i++)
            {
                // Handicaps are parented to enemyRoot, so ClearRoom destroys them with the
                // enemies; only the first one triggers the challenge pop-up, identified by its ID.
                Instantiate(chosenHandicaps[i], enemyRoot);
                if (i == 0)
                    RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateChallengePopUp(chosenHandicaps[i].GetID());
            }
        }

        public Transform GetWorldRoot() => worldRoot;
        public RoomController GetActiveRoom() => activeRoom;
        public Transform GetEnemyRoot() => enemyRoot;

        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            previousRoom = eventData.Room;
        }

        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            // NO_WORLD loads skip room creation. Otherwise rooms are built and the player enters
            // quest room index 0 as the first room with no reward, which skips the camera step in
            // TeleportToRoomCoroutine.
            if (eventData.WorldLoaded == World.NO_WORLD) { return; }
            InitializeRooms();
            TeleportToRoom(GetRandomRoom(RoomType.QUEST, 0), RewardItemType.NoItem, true);
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            // A world unload only clears the active room; the instantiated rooms stay in their
            // lists until the next world load replaces the lists.
            ClearRoom();
        }

    }
}
