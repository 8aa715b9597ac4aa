/*
 * Keeps a ring of spinning discs around the player. Each enemy kill adds one disc up to a cap, and
 * each disc is spent when it hits an enemy. The discs are pooled under a rotating root that
 * FixedUpdate keeps on the player's position. UpdateSkillStackValues sets the cap from the piece
 * count, lays the pooled discs out evenly on a circle and then disables them all, so the ring
 * starts empty. OnEnemyDeath adds discs back one at a time and OnEnemyHit removes the disc that
 * hit.
 */
using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill21 : Skill
{
    private float damage;
    private float range;
    private float discSize;
    private int initCap;
    private int capInc;

    private int currCap;
    /// <summary>
    /// Discs currently out; checked against currCap before a kill adds one.
    /// </summary>
    private int currDiscs;

    /// <summary>
    /// Root object the discs are parented to; its rotation carries them around the player.
    /// </summary>
    private Transform spinningOrbs;

    private int areaId;

    [SerializeField]
    private GameObject spinningDiscHit;
    [SerializeField]
    private GameObject spinningDiscDS;
    [SerializeField]
    private GameObject autoRotationRoot;

    private void Start()
    {
        damage = skillData.variables[0];
        range = skillData.variables[1];
        discSize = skillData.variables[2];
        initCap = (int)skillData.variables[3];
        capInc = (int)skillData.variables[4];

        spinningOrbs =
            Instantiate(autoRotationRoot, playerRoot).transform;

        var ds = 
            Instantiate(spinningDiscDS, spinningOrbs);
        DamageSource deflectDiscs =
            ds.GetComponent<DamageSource>();
        deflectDiscs.SetInitialSkillId(id);
        deflectDiscs.SetDamage(damage);
        deflectDiscs.SetSize(discSize);
        poolManager.AddDamageSource(ds,
                                    initCap,
                                    true);
        areaId = deflectDiscs.GetId();
        
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void FixedUpdate()
    {
        spinningOrbs.position = player.GetPosition();
    }

    protected override void StopSkill()
    {
        // Clears the ring: every disc is disabled and the count reset, so kills rebuild it from
        // zero.
        poolManager.DisableDamageSource(areaId);
        currDiscs = 0;
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (currDiscs < currCap)
        {
            currDiscs++;

            DamageSource spinningDisc =
                poolManager.GetDamageSource(areaId);
            if (spinningDisc != null)
            {
                spinningDisc.gameObject.SetActive(true);
            }
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetId() == areaId)
        {
            // The disc is used up on its hit, which frees a place under the cap for the next kill.
            eventData.DamageSource.Disable();
            currDiscs--;

            Instantiate(spinningDiscHit)
                .transform.position = eventData.Enemy.GetPosition();
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currCap =
            initCap +
            ((GetPieces().Count - 1) * capInc);
        for (int i = 0; i < currCap; i++)
        {
            DamageSource spinningDisc =
                poolManager.GetDamageSource(areaId);
            if (spinningDisc != null)
            {
                spinningDisc.gameObject.SetActive(true);
                Vector3 pos = spinningOrbs.forward;
                // The angle step uses integer division: with currCap 3 the discs sit at 0, 120 and
                // 240 degrees; with 7 the step is 51, so they span 0 to 306.
                pos = Quaternion.AngleAxis(360 / currCap * i, Vector3.up) * pos;
                Vector3 finalPos = pos * range;
                // Each disc sits at distance range from the root's centre and 1.5 above it, in
                // local space, so it turns with the root.
                finalPos.y = 1.5f;
                spinningDisc.transform.localPosition = finalPos;
            }
        }
        // Once laid out, every disc is switched off again, so discs appear only as kills earn
        // them.
        poolManager.DisableDamageSource(areaId);
        currDiscs = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
