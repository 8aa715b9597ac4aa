/*
 * Pools damage source objects by integer id, and a member counts as free when its GameObject is
 * inactive. AddDamageSource turns a scene object and its clones into a group, GetDamageSource
 * hands out a free member or grows the group, and DisableDamageSource disables the whole group.
 * Lookups match on the id stored in each DamageSource through SetId and GetId. On room unload,
 * members parented under the enemy root cached on world load are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers
{
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        /// Last id handed out. It starts at 0, so the first new group gets 1.
        /// </summary>
        private int poolId;
        private EventManager eventManager;

        private Transform enemyRoot;

        [SerializeField]
        private List<PoolItem<DamageSource>> damageSources;

        private void Awake()
        {
            eventManager = AppController.Instance.GetEventManager();
            damageSources = new List<PoolItem<DamageSource>>();

            eventManager.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        }

        private void OnDestroy()
        {
            eventManager.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        }

        /// <summary>
        /// Uses go itself as the first member and clones amount minus one more under the same
        /// parent, calling SetId and Disable on each. An id of -1 allocates a new id, while an
        /// existing id adds the members to that group. For example, two calls with id -1 return 1
        /// and then 2. An amount of 0 or 1 still pools go.
        /// </summary>
        public int AddDamageSource(GameObject go, int amount, bool expandable = false, int id = -1)
        {
            if (id == -1) poolId++;
            PoolItem<DamageSource> newDamage = new PoolItem<DamageSource>
            {
                item = go.GetComponent<DamageSource>(),
                id = id == -1 ? poolId : id,
                shouldExpand = expandable
            };

            newDamage.item.SetId(newDamage.id);
            damageSources.Add(newDamage);
            for (int i = 1; i < amount; i++)
            {
                PoolItem<DamageSource> damage = new PoolItem<DamageSource>
                {
                    item = Instantiate(go, go.transform.parent).GetComponent<DamageSource>(),
                    id = newDamage.id,
                    shouldExpand = expandable
                };

                damage.item.SetId(damage.id);
                damage.item.Disable();
                damageSources.Add(damage);
            }

            newDamage.item.Disable();
            return newDamage.id;
        }

        /// <summary>
        /// Uses the same scan as the particle pool: the first entry with the id becomes the
        /// expansion template, and the first member with an inactive GameObject is returned. If all
        /// members are active and the group is expandable, a clone is added under the template's
        /// parent and returned without a Disable call. Otherwise it returns null.
        /// </summary>
        public DamageSource GetDamageSource(int damageSourceId)
        {
            PoolItem<DamageSource> damageSource = new PoolItem<DamageSource>
            {
                item = null,
                id = 0,
                shouldExpand = false
            };
            for (int i = 0; i < damageSources.Count; i++)
            {
                if (damageSources[i].item.GetId() == damageSourceId)
                {
                    if (damageSource.item == null)
                    {
                        damageSource = damageSources[i];
                    }
                    if (!damageSources[i].item.gameObject.activeSelf)
                    {
                        return damageSources[i].item;
                    }
                }
            }

            if (damageSource.item != null && damageSource.shouldExpand)
            {
                PoolItem<DamageSource> newDamage = new PoolItem<DamageSource>
                {
                    item = Instantiate(damageSource.item.gameObject, damageSource.item.transform.parent).GetComponent<DamageSource>(),
                    id = damageSource.id,
                    shouldExpand = damageSource.shouldExpand
                };
                newDamage.item.SetId(damageSourceId);
                damageSources.Add(newDamage);

                return newDamage.item;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list with every member of the group, active or not; the list is empty when
        /// the id is unknown.
        /// </summary>
        public List<DamageSource> GetAllDamageSources(int damageSourceId)
        {
            List<DamageSource> foundSources = new List<DamageSource>();
            for (int i = 0; i < damageSources.Count; i++)
            {
                if (damageSources[i].item.GetId() == damageSourceId)
                {
                     foundSources.Add(damageSources[i].item);
                }
            }

            return foundSources;
        }

        /// <summary>
        /// Calls Disable on every member of the group, whether or not it is in use.
        /// </summary>
        public void DisableDamageSource(int id)
        {
            for (int i = 0; i < damageSources.Count; i++)
            {
                if (damageSources[i].item.GetId() == id)
                {
                    damageSources[i].item.Disable();
                }
            }
        }

        /// <summary>
        /// Walks from the end so that RemoveAt does not skip entries. Members under the enemy root
        /// are destroyed. When no enemy root is cached, or an item has been destroyed, the entry is
        /// only dropped from the list.
        /// </summary>
        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            for (int i = damageSources.Count - 1; i >= 0; i--)
            {
                if (enemyRoot != null && damageSources[i].item != null)
                {
                    if (damageSources[i].item.transform.parent == enemyRoot)
                    {
                        Destroy(damageSources[i].item.gameObject);
                        damageSources.RemoveAt(i);
                    }
                }
                else
                {
                    damageSources.RemoveAt(i);
                }
            }
        }

        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            enemyRoot = WorldManager.Instance.GetEnemyRoot();
        }
    }
}
