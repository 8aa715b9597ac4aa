/*
 * On the first parry after each deflect, takes an area from a pool of two and places it at the
 * fire point. The area is sized to currRange and rotated to match the player's facing. Each
 * deflect rearms the trigger.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill11 : Skill
{
    private float damage;
    private float initRange;
    private float rangeInc;
    private float currRange;
    private int areaId;
    private bool alreadyDeflected;

    [SerializeField] private GameObject bForceDS;

    private void Start()
    {
        damage = skillData.variables[0];
        initRange = skillData.variables[1];
        rangeInc = skillData.variables[2];
        // The AreaBehaviour component is stored as a DamageSource, so AreaBehaviour must derive
        // from it.
        DamageSource damageSource = Instantiate(bForceDS, playerRoot).GetComponent<AreaBehaviour>();
        damageSource.SetInitialSkillId(id);
        damageSource.SetDamage(damage);
        // The pool holds two areas with the growth flag off. Its id comes from AddDamageSource's
        // return value.
        areaId = poolManager.AddDamageSource(damageSource.gameObject, 2, false, -1);
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (!alreadyDeflected)
        {
            DamageSource damageSource = poolManager.GetDamageSource(areaId);

            // If both pooled areas are in use, the parry produces no area.
            if (damageSource != null)
            {
                damageSource.gameObject.SetActive(true);
                damageSource.SetSize(currRange);
                damageSource.SetPosition(player.GetFirePoint().position);
                damageSource.LookAt(player.GetRotationRoot().rotation);
            }

            // This is set even when no area was available, so that parry still uses up the current
            // deflect.
            alreadyDeflected = true;
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initRange 2, rangeInc 0.5 and three pieces: 2 + 2 * 0.5 = 3.
        currRange = initRange + (GetPieces().Count - 1) * rangeInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
