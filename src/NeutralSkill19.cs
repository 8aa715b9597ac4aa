/*
 * Scatters bombs around the player on every dash, and blows each one up after a fixed delay. Start
 * registers pools of initBombs bombs and explosions. OnPlayerDash takes currBombs bombs from the
 * pool, places them at random floor points and starts one Explode coroutine per bomb; that
 * coroutine later puts an explosion where the bomb is. A parried bomb becomes a player damage
 * source, and OnDestroy stops pending explosions.
 */
using System.Collections;

using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill19 : Skill
{
    private float damage;
    private int initBombs;
    private float areaRadius;
    private float bombRange;
    private float secondsToExplode;
    private int bombsInc;

    /// <summary>
    /// Bombs placed per dash, set from the piece count in UpdateSkillStackValues.
    /// </summary>
    private int currBombs;

    private int bombId;
    private int explosionId;

    [SerializeField]
    private GameObject bombDS;
    [SerializeField]
    private GameObject explosionDS;

    private void Start()
    {
        damage = skillData.variables[0];
        initBombs = (int)skillData.variables[1];
        areaRadius = skillData.variables[2];
        bombRange = skillData.variables[3];
        secondsToExplode = skillData.variables[4];
        bombsInc = (int)skillData.variables[5];

        GameObject ds =
            Instantiate(bombDS, playerRoot);

        DamageSource bomb =
            ds.GetComponent<DamageSource>();
        bomb.SetInitialSkillId(id);
        // The bomb lifetime is set to the same secondsToExplode that Explode waits before placing
        // the explosion.
        bomb.SetLifeTime(secondsToExplode);
        poolManager.AddDamageSource(ds,
                                    initBombs,
                                    true);

        bombId = bomb.GetId();

        ds =
            Instantiate(explosionDS, playerRoot);

        DamageSource explosion =
            ds.GetComponent<DamageSource>();
        explosion.SetInitialSkillId(id);
        explosion.SetDamage(damage);
        poolManager.AddDamageSource(ds,
                                    initBombs,
                                    true);
        explosionId = explosion.GetId();
        
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {       
        for (int i = 0; i < currBombs; i++)
        {
            DamageSource bomb =
               poolManager.GetDamageSource(bombId);
            bomb.gameObject.SetActive(true);

            Vector3 randomPos =
                WorldManager.Instance.GetFloorPoint(player.GetPosition(), areaRadius, false, true);
            // Each bomb sits at height 1 on a random floor point within areaRadius of the player.
            randomPos.y = 1;
            bomb.transform.position = randomPos;

            StartCoroutine(Explode(bomb.gameObject));
        }
    }

    private IEnumerator Explode(GameObject bomb)
    {
        // The bomb position is read after the wait, so a bomb that moved, for example after a
        // parry, explodes where it is at that moment, at height 0.1.
        yield return new WaitForSeconds(secondsToExplode);

        AreaBehaviour explosion =
            (AreaBehaviour)poolManager.GetDamageSource(explosionId);
        // If the pool returns no explosion, this bomb simply produces none.
        if (explosion != null)
        {
            explosion.gameObject.SetActive(true);
            explosion.SetSize(bombRange);
            explosion.SetPosition(new Vector3(bomb.transform.position.x, 0.1f, bomb.transform.position.z));
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetId() == bombId)
        {
            eventData.DamageSource.ChangeSource(Source.Player);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // initBombs 2, bombsInc 1 and three pieces give 2 + 2 × 1 = 4 bombs per dash.
        currBombs =
            initBombs +
            ((GetPieces().Count - 1) * bombsInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
