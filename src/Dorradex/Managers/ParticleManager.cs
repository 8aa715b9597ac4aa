/*
 * Pools particle effects and plays them in response to events from the shared event bus. Awake
 * gets the bus and the player root and subscribes the handlers. Start then fills the pool through
 * AddParticleSystem, which tags each group of clones with an increasing integer id kept in fields
 * such as enemyDeathBloodId. Combat handlers take an idle instance with GetParticleSystem, move it
 * and play it. Room and world events stop or prune pooled entries and switch per-world ambience
 * objects, and a short coroutine gathers parries into a deflect combo popup.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.ParticleSystemJobs;
using UnityEngine.Rendering;

namespace Dorradex.Managers
{
    public class ParticleManager : MonoBehaviour
    {
        /// <summary>
        /// Kept from Awake so that OnDestroy can unsubscribe the same handlers from the same bus.
        /// </summary>
        private IEventBus eventBus;

        private Transform playerRoot;
        /// <summary>
        /// Set on each OnWorldLoaded and null until then, which changes how OnRoomUnloaded prunes
        /// the pool.
        /// </summary>
        private Transform enemyRoot;
        /// <summary>
        /// Next group id to hand out. Start sets it to 1 and AddParticleSystem returns it and then
        /// increments it, so the six groups Start registers get ids 1 to 6 in call order.
        /// </summary>
        private int particleId;

        /// <summary>
        /// Holds every pooled instance of every group, and entries that share an id are
        /// interchangeable copies of one prefab. Awake replaces any serialized contents with an
        /// empty list.
        /// </summary>
        [SerializeField]
        private List<PoolItem<ParticleSystem>> particles;

        // UI
        [Header("UI")]
        [SerializeField]
        private ParticleSystem revivePS;

        // COMBAT
        [Header("COMBAT")]
        [SerializeField]
        private GameObject enemyDeathBloodPS;
        /// <summary>
        /// Group ids like this one come from AddParticleSystem in Start, so they are only valid
        /// once Start has run.
        /// </summary>
        private int enemyDeathBloodId;
        [SerializeField]
        private GameObject enemyDeathPoisonPS;
        private int enemyDeathPoisonId;
        [SerializeField]
        private GameObject enemyDeathLaserPS;
        private int enemyDeathLaserId;

        [SerializeField]
        private DamageNumber comboText;
        /// <summary>
        /// Runtime copy cloned from comboText under the player root in Start; the combo popup is
        /// shown through this copy, not through the prefab.
        /// </summary>
        private DamageNumber comboParticle;

        [SerializeField]
        private GameObject dnaSamplesPS;
        private int dnaSamplesId;
        [SerializeField]
        private GameObject bulletDestroyPS;
        private int bulletDestroyedId;
        [SerializeField]
        private GameObject stoneDestroyPS;
        private int stoneDestroyedId;

        [SerializeField]
        private ParticleSystem rewardSpawnPS;

        /// <summary>
        /// Fixed set of quantity popups; DisplayRewardQuantity uses the first one that is
        /// available.
        /// </summary>
        [SerializeField]
        private List<RewardQuantityNum> rewardNums;

        // WORLD AMBIENCES
        [Header("WORLD AMBIENCES")]
        [SerializeField]
        private GameObject bloodAmbiencePS;
        [SerializeField]
        private GameObject poisonAmbiencePS;
        [SerializeField]
        private GameObject laserAmbiencePS;

        // ACTIVE PARTICLES
        [Header("ACTIVE PARTICLES")]
        [SerializeField]
        private CharacterType currentCharacter;
        /// <summary>
        /// Indexed by the integer value of currentCharacter, so the list order has to follow the
        /// CharacterType values.
        /// </summary>
        [SerializeField]
        private List<ParticleSystem> activeSkillParticles;

        /// <summary>
        /// Counts the parries in the current combo window and is reset to zero when the window
        /// closes.
        /// </summary>
        private int comboCounter;
        /// <summary>
        /// True while a DisplayDeflectCombo window is open, so later parries only add to the count
        /// and do not start another coroutine.
        /// </summary>
        private bool countingCombo;

        /// <summary>
        /// Start depends on the playerRoot fetched here, and Unity runs an object's Awake before
        /// its Start.
        /// </summary>
        private void Awake()
        {
            eventBus = AppController.Instance.GetEventManager();
            playerRoot = RunManager.Instance.GetPlayerRoot();

            particles = new List<PoolItem<ParticleSystem>>();

            eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
            eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
            eventBus.Subscribe<OnRewardSpawned>(OnRewardSpawned);
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Subscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
            eventBus.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
            eventBus.Subscribe<OnPlayerHeal>(OnPlayerHeal);
        }

        /// <summary>
        /// Creates the pools. Each AddParticleSystem call instantiates the given count under
        /// playerRoot in a stopped state and returns the group id. Death effects get 10 each, DNA
        /// 2, bullet impacts 15 and stone impacts 5. All groups are expandable, so these counts are
        /// starting sizes, not limits.
        /// </summary>
        private void Start()
        {
            particleId = 1;

            comboParticle = Instantiate(comboText, playerRoot);

            enemyDeathBloodId = AddParticleSystem(enemyDeathBloodPS, 10, true, playerRoot);
            enemyDeathPoisonId = AddParticleSystem(enemyDeathPoisonPS, 10, true, playerRoot);
            enemyDeathLaserId = AddParticleSystem(enemyDeathLaserPS, 10, true, playerRoot);

            dnaSamplesId = AddParticleSystem(dnaSamplesPS, 2, true, playerRoot);
            bulletDestroyedId = AddParticleSystem(bulletDestroyPS, 15, true, playerRoot);
            stoneDestroyedId = AddParticleSystem(stoneDestroyPS, 5, true, playerRoot);

            // Read once here; the active skill handlers use it to index activeSkillParticles.
            currentCharacter = RunManager.Instance.GetActivePlayer().GetCharacterType();
        }

        private void OnDestroy()
        {
            eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
            eventBus.Unsubscribe<OnRewardSpawned>(OnRewardSpawned);
            eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Unsubscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
            eventBus.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
            eventBus.Unsubscribe<OnPlayerHeal>(OnPlayerHeal);
        }

        /// <summary>
        /// Instantiates amount copies of prefab under parent, stops each so it starts idle, and
        /// tags them all with the current particleId. The prefab needs a ParticleSystem on its root
        /// object. An amount of 0 still uses up and returns an id, which leaves a group that
        /// GetParticleSystem can never serve.
        /// </summary>
        public int AddParticleSystem(GameObject prefab, int amount, bool expandable, Transform parent)
        {
            for (int i = 0; i < amount; i++)
            {
                PoolItem<ParticleSystem> newParticleSys = new PoolItem<ParticleSystem>
                {
                    item = Instantiate(prefab, parent).GetComponent<ParticleSystem>(),
                    id = particleId,
                    shouldExpand = expandable
                };
                newParticleSys.item.Stop();
                particles.Add(newParticleSys);
            }

            // Post-increment returns the id just used, so the next call gets the following value.
            return particleId++;
        }

        /// <summary>
        /// This function gets any particle system on the list that is not playing. If none is available, a new one is created
        /// </summary>
        public ParticleSystem GetParticleSystem(int particleId)
        {
            // Placeholder whose item stays null until the first entry of the requested id is
            // found; that entry then becomes the template for expansion.
            PoolItem<ParticleSystem> particle = new PoolItem<ParticleSystem>
            {
                item = null,
                shouldExpand = false,
                id = 0
            };
            // Linear scan where the first stopped instance of the id wins. For example, if all 15
            // bullet impacts are playing, no idle one is found and the code falls through to
            // expansion, which adds a 16th.
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].id == particleId)
                {
                    if (particle.item == null)
                    {
                        particle = particles[i];
                    }
                    // An instance that has finished its own duration also reports isPlaying false,
                    // so pooled effects return to the pool without an explicit release.
                    if (!particles[i].item.isPlaying)
                    {
                        return particles[i].item;
                    }
                }
            }

            // Expansion needs at least one existing entry for the id and an expandable group. The
            // template's GameObject is cloned under the same parent, and Stop makes the clone
            // start idle before the caller plays it.
            if (particle.item != null && particle.shouldExpand)
            {
                PoolItem<ParticleSystem> newParticleSys = new PoolItem<ParticleSystem>
                {
                    item = Instantiate(particle.item.gameObject, particle.item.transform.parent).GetComponent<ParticleSystem>(),
                    id = particle.id,
                    shouldExpand = particle.shouldExpand
                };
                newParticleSys.item.Stop();
                particles.Add(newParticleSys);

                return newParticleSys.item;
            }

            // Returned when the id has no entries, or when every entry is playing and the group is
            // not expandable; the callers check for it.
            return null;
        }

        /// <summary>
        /// Stops every instance of one group without calling Clear, so particles already emitted
        /// keep running out.
        /// </summary>
        public void StopAllParticleSystems(int particleId)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].id == particleId)
                {
                    particles[i].item.Stop();
                }
            }
        }

        /// <summary>
        /// Stops and clears every playing instance in all groups, which removes emitted particles
        /// at once.
        /// </summary>
        public void StopAllParticleSystems()
        {
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].item.isPlaying)
                {
                    particles[i].item.Stop();
                    particles[i].item.Clear();
                }
            }
        }

        /// <summary>
        /// Destroys and removes a whole group. The backward loop keeps indices valid while RemoveAt
        /// shifts later entries. The id is never handed out again, because particleId only grows.
        /// </summary>
        public void ClearParticleSystem(int particleId)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                if (particles[i].id == particleId)
                {
                    if (particles[i].item != null)
                        Destroy(particles[i].item.gameObject);

                    particles.RemoveAt(i);
                }
            }
        }

        // ******************************** EVENTS **************************************** //

        private void OnEnemyDeath(OnEnemyDeath eventData)
        {
            ParticleSystem deathParticles = null;
            // Death types other than these three leave deathParticles null, so nothing plays.
            switch (eventData.Enemy.GetDeathType())
            {
                case World.BLOOD:
                    deathParticles = GetParticleSystem(enemyDeathBloodId);
                    break;
                case World.POISON:
                    deathParticles = GetParticleSystem(enemyDeathPoisonId);
                    break;
                case World.LASER:
                    deathParticles = GetParticleSystem(enemyDeathLaserId);
                    break;
            }

            if (deathParticles != null)
            {
                // Placed at the enemy's particle root rather than at its transform. A null from a
                // full pool is skipped by the check above.
                deathParticles.transform.position = eventData.Enemy.GetParticlesRoot().position;
                deathParticles.Play();
            }
        }

        private void OnProjectileDestroy(OnProjectileDestroy eventData)
        {
            ParticleSystem hitParticle = null;

            // Only the Normal and Big projectile types have an impact effect; any other type
            // produces none.
            if (eventData.Projectile.GetProjectileType() == ProjCollisionFX.Normal)
            {
                hitParticle = GetParticleSystem(bulletDestroyedId);
            }
            else if(eventData.Projectile.GetProjectileType() == ProjCollisionFX.Big)
            {
                hitParticle = GetParticleSystem(stoneDestroyedId);
            }

            if (hitParticle != null)
            {
                hitParticle.transform.position =  eventData.Projectile.GetPosition();
                hitParticle.Play();
            }
        }

        /// <summary>
        /// The single shared rewardSpawnPS plays only when a DNA instance was obtained. The DNA
        /// prefab needs a ParticlesDNA component, which is activated after Play.
        /// </summary>
        private void OnRewardSpawned(OnRewardSpawned eventData)
        {
            ParticleSystem dnaParticles = GetParticleSystem(dnaSamplesId);
            if (dnaParticles != null)
            {
                dnaParticles.transform.position = eventData.Position;
                dnaParticles.Play();
                dnaParticles.gameObject.GetComponent<ParticlesDNA>().Activate();

                rewardSpawnPS.transform.position = eventData.Position;
                rewardSpawnPS.Play();
            }
        }

        /// <summary>
        /// Stops the death effects, then prunes the list from the end so that RemoveAt does not
        /// skip entries.
        /// </summary>
        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            StopAllParticleSystems(enemyDeathBloodId);
            StopAllParticleSystems(enemyDeathPoisonId);
            StopAllParticleSystems(enemyDeathLaserId);

            for (int i = particles.Count - 1; i >= 0; i--)
            {
                // Entries whose parent is the enemy root are destroyed along with their objects.
                // When no enemy root is known yet, or an item has already been destroyed, the
                // entry is only dropped from the list. Once an enemy root exists, instances under
                // playerRoot stay pooled.
                if (enemyRoot != null && particles[i].item != null)
                {
                    if (particles[i].item.transform.parent == enemyRoot)
                    {
                        Destroy(particles[i].item.gameObject);
                        particles.RemoveAt(i);
                    }
                }
                else
                {
                    particles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Caches the enemy root for room pruning and turns on the ambience object of the loaded
        /// world; OnWorldUnloaded turns the matching one off.
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            enemyRoot = WorldManager.Instance.GetEnemyRoot();

            switch (eventData.WorldLoaded)
            {
                case World.BLOOD:
                    bloodAmbiencePS.SetActive(true);
                    break;
                case World.POISON:
                    poisonAmbiencePS.SetActive(true);
                    break;
                case World.LASER:
                    laserAmbiencePS.SetActive(true);
                    break;
            }
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            switch (eventData.WorldUnloaded)
            {
                case World.BLOOD:
                    bloodAmbiencePS.SetActive(false);
                    break;
                case World.POISON:
                    poisonAmbiencePS.SetActive(false);
                    break;
                case World.LASER:
                    laserAmbiencePS.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Every parry adds to the count, but only the first parry of a window starts the
        /// coroutine.
        /// </summary>
        private void OnPlayerParry(OnPlayerParry eventData)
        {
            comboCounter++;
            if (!countingCombo)
            {
                StartCoroutine(DisplayDeflectCombo());
            }
        }

        /// <summary>
        /// Waits 0.1 seconds, then shows the count if at least 3 parries arrived. For example, four
        /// parries in the window show "DEFLECT +4" at the player's position, while two parries show
        /// nothing. The counter resets in both cases. countingCombo is cleared before the check, so
        /// the next parry opens a new window.
        /// </summary>
        private IEnumerator DisplayDeflectCombo()
        {
            countingCombo = true;
            yield return new WaitForSeconds(.1f);
            countingCombo = false;

            if (comboCounter >= 3)
            {
                comboParticle.gameObject.SetActive(true);
                comboParticle.DisplayCombo("DEFLECT +" + comboCounter.ToString(), RunManager.Instance.GetActivePlayer().GetPosition(), 3.2f);
            }

            comboCounter = 0;
        }


        /// <summary>
        /// Uses the first popup whose IsAvailable returns true; if every popup is busy, the
        /// quantity is not shown.
        /// </summary>
        public void DisplayRewardQuantity(int quantity, RewardItemType type, Vector3 location)
        {
            foreach (RewardQuantityNum item in rewardNums)
            {
                if (item.IsAvailable())
                {
                    item.DisplayRewardQuantity(quantity, type, location);
                    return;
                }
            }
        }

        /// <summary>
        /// Plays the current character's skill effect only when the HUD canvas group alpha is
        /// exactly 1.
        /// </summary>
        public void OnPlayerActiveReach(OnPlayerActiveReach eventData)
        {
            if (RunManager.Instance.GetUIManager().GetHudCanvasGroup().alpha == 1)
            {
                activeSkillParticles[(int)currentCharacter].Play();
            }
        }

        public void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
        {
            StopPlayerActiveParticle();
        }

        /// <summary>
        /// Stops the effect of the character read in Start; OnPlayerActiveUsed and outside callers
        /// both go through here.
        /// </summary>
        public void StopPlayerActiveParticle()
        {
            activeSkillParticles[(int)currentCharacter].Stop();
        }

        /// <summary>
        /// Heals without the Revive flag do nothing here. revivePS is a single serialized system
        /// and is not pooled.
        /// </summary>
        private void OnPlayerHeal(OnPlayerHeal eventData)
        {
            if (eventData.Revive)
            {
                revivePS.Play();
            }
        }
    }
}
