/*
 * On each dash, if the laser pool has an entry, an orb is left at the player's ground position.
 * Two coroutines then start. One stretches a pooled laser from the player's particle root to the
 * orb every frame. The other destroys the orb after currDuration, which ends the laser loop and
 * disables the laser.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill06 : Skill
{
    private float damage;
    private float initDuration;
    private float laserMaxDist;
    private float durationInc;
    private float currDuration;
    private int laserId;

    [SerializeField] private GameObject orbPrefab;
    [SerializeField] private GameObject laserDS;

    private void Start()
    {
        damage = skillData.variables[0];
        initDuration = skillData.variables[1];
        laserMaxDist = skillData.variables[2];
        durationInc = skillData.variables[3];
        DamageSource damageSource = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetInitialSkillId(id);
        damageSource.SetDamage(damage);
        poolManager.AddDamageSource(damageSource.gameObject, 5, true, -1);
        laserId = damageSource.GetId();
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // This only checks that the pool can supply a laser. CreateLaser fetches its own and
        // handles null again.
        if (poolManager.GetDamageSource(laserId) != null)
        {
            GameObject orb = Instantiate(orbPrefab);
            // The orb keeps the player's x and z but sits at a fixed height of 0.4.
            orb.transform.position = new Vector3(player.GetPosition().x, 0.4f, player.GetPosition().z);
            StartCoroutine(CreateLaser(player.GetParticlesRoot(), orb.transform));
            StartCoroutine(RemoveOrb(orb));
        }
    }

    /// <summary>
    /// This player parameter hides the player field. Inside the coroutine it is the particle root
    /// Transform.
    /// </summary>
    private IEnumerator CreateLaser(Transform player, Transform orb)
    {
        LaserBehaviour laser = (LaserBehaviour)poolManager.GetDamageSource(laserId);

        if (laser != null)
        {
            laser.gameObject.SetActive(true);

            // Unity's overloaded != reports a destroyed orb as null, so the loop ends once
            // RemoveOrb destroys it. It also ends if the particle root becomes inactive.
            while (player.gameObject.activeInHierarchy && orb != null)
            {
                if (Vector3.Distance(player.position, orb.position) < laserMaxDist)
                {
                    laser.SetPositions(player.position, orb.position);
                }
                else
                {
                    // Out of range the laser is reset rather than disabled, so it reconnects if
                    // the player comes back within laserMaxDist.
                    laser.ResetPositions();
                }

                yield return null;
            }

            laser.Disable();
        }
    }

    private IEnumerator RemoveOrb(GameObject orb)
    {
        // currDuration is read when the coroutine starts, so later stacking does not change orbs
        // that already exist.
        yield return new WaitForSeconds(currDuration);
        Destroy(orb);
    }

    protected override void UpdateSkillStackValues()
    {
        // With initDuration 3, durationInc 1.5 and three pieces: 3 + 2 * 1.5 = 6.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
}
