/*
 * Maintains a set of marks around the player. An enemy death shows a random hidden mark for 30
 * seconds. A deflect aimed into one of four quadrants consumes that quadrant's mark, if shown, and
 * fires an instant laser toward the target. Finishing a room hides marks 0 to 3. The marks object
 * follows the player's position every physics step.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill07 : Skill
{
    private float damage;
    private float distance;
    /// <summary>
    /// Holds the marks that are currently hidden. A mark is either in this list or active, never
    /// both.
    /// </summary>
    private List<ParticleSystem> activableMarks;
    /// <summary>
    /// Expiry coroutines, indexed by each mark's position in marksFX, so they match
    /// markActivationFX and the quadrant numbers.
    /// </summary>
    private Coroutine[] markTimers;
    private LaserBehaviour laser;

    [SerializeField] private GameObject instantLaserDS;
    [SerializeField] private GameObject marks;
    [SerializeField] private ParticleSystem[] marksFX;
    [SerializeField] private ParticleSystem[] markActivationFX;

    private void Start()
    {
        damage = skillData.variables[0];
        distance = skillData.variables[1];
        activableMarks = new List<ParticleSystem>();
        markTimers = new Coroutine[marksFX.Length];

        for (int i = 0; i < marksFX.Length; i++)
        {
            activableMarks.Add(marksFX[i]);
        }

        laser = Instantiate(instantLaserDS, playerRoot).GetComponent<LaserBehaviour>();
        laser.SetInitialSkillId(id);
        laser.SetDamage(damage);
        // One laser is created and kept for reuse. It starts inactive, and ShootLaser activates
        // it.
        laser.gameObject.SetActive(false);
        
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnRoomFinished>(OnRoomFinished);
    }

    private void FixedUpdate()
    {
        marks.transform.position = player.GetPosition();
    }

    private void SpawnMark()
    {
        // If every mark is already shown, an enemy death spawns nothing.
        if (activableMarks.Count > 0) 
        {
            int index = Random.Range(0, activableMarks.Count);
            // The list order changes as marks come and go, so the mark's fixed index is looked up
            // in marksFX. For a list of [marksFX[2], marksFX[0]] and index 0, markId is 2.
            int markId = System.Array.IndexOf(marksFX, activableMarks[index]);
            activableMarks[index].gameObject.SetActive(true);
            activableMarks[index].Play();
            activableMarks.Remove(activableMarks[index]);
            // Each spawned mark hides itself after 30 seconds unless it is consumed first.
            markTimers[markId] = StartCoroutine(DisableMarkDelay(markId, 30));
        }
    }
    
    private void ActivateMark(int id)
    {
        // A deflect toward a hidden mark does nothing.
        if (marksFX[id].gameObject.activeSelf)
        {
            // Hiding the mark first returns it to the free list before the activation effect and
            // the laser.
            DisableMark(id);
            markActivationFX[id].Play();
            ShootLaser();
        }
    }

    private IEnumerator DisableMarkDelay(int id, float delay)
    {
        yield return new WaitForSeconds(delay);
        DisableMark(id);
    }

    private void DisableMark(int id)
    {
        // The activeSelf check prevents a mark from being added to the free list twice; ending a
        // mark stops its expiry timer, so the timer cannot end the mark's next spawn.
        if (marksFX[id].gameObject.activeSelf)
        {
            StopCoroutine(markTimers[id]);
            marksFX[id].Stop();
            marksFX[id].gameObject.SetActive(false);
            activableMarks.Add(marksFX[id]);
        }
    }

    private void ShootLaser()
    {
        Vector3 playerPos = player.GetFirePoint().position;
        // The laser runs from the fire point toward the player's target, with length distance.
        Vector3 targetDir = (player.GetTarget() - playerPos).normalized;

        laser.gameObject.SetActive(true);
        laser.ShootLaser(playerPos, targetDir, distance);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        SpawnMark();
    }

    private void OnRoomFinished(OnRoomFinished eventData)
    {
        // These fixed indexes mean marksFX and markTimers need at least four entries.
        DisableMark(0);
        DisableMark(1);
        DisableMark(2);
        DisableMark(3);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        Vector3 targetPos = player.GetTarget();
        Vector3 playerPos = player.GetPosition();

        // Ties on x count as the right side and ties on z as the upper side. A target at x ≥
        // player and z < player uses mark 1, x ≥ and z ≥ uses 2, x < and z < uses 0, and x < and z
        // ≥ uses 3.
        if (targetPos.x >= playerPos.x)
        {
            if (targetPos.z < playerPos.z)
            {
                ActivateMark(1);
            }
            else
            {
                ActivateMark(2);
            }
        }
        else
        {
            if (targetPos.z < playerPos.z)
            {
                ActivateMark(0);
            }
            else
            {
                ActivateMark(3);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnRoomFinished>(OnRoomFinished);
    }
}
