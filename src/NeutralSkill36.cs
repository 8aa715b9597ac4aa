/*
 * On the first parry after each deflect, fires two pooled bone projectiles from the player's fire
 * point. The two bones spread evenly to either side of the direction the player faces. deflectUsed
 * blocks further volleys until the next deflect event clears it.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill36 : Skill
{
    private float damage;
    private float speed;
    private float angle;

    private int boneId;

    /// <summary>
    /// Set after a volley and cleared on each deflect, so a deflect that parries several sources
    /// fires only one pair.
    /// </summary>
    private bool deflectUsed;

    [SerializeField] private GameObject boneClawDS;

    private void Start()
    {
        #region Setup
        damage = skillData.variables[0];
        speed = skillData.variables[1];
        angle = skillData.variables[2];

        DamageSource bone = Instantiate(boneClawDS, playerRoot).GetComponent<DamageSource>();
        bone.SetInitialSkillId(id);
        bone.SetDamage(damage);
        // Ten pooled bones; the pool is expandable, so it grows when none is free.
        poolManager.AddDamageSource(bone.gameObject, 10, true);
        boneId = bone.GetId();

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        #endregion
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (!deflectUsed)
        {
            // Example: angle 30 fires one bone at -15 degrees and one at +15 degrees from facing.
            ShootBone(-angle * 0.5f);
            ShootBone(angle * 0.5f);

            deflectUsed = true;
        }
    }

    private void ShootBone(float angle)
    {
        // A bone is skipped if the pool returns none.
        DamageSource bone = poolManager.GetDamageSource(boneId);
        if (bone != null)
        {
            bone.gameObject.SetActive(true);

            Vector3 dir = player.GetRotationRoot().forward;
            // The rotation turns about world up, so the spread stays horizontal.
            dir = Quaternion.AngleAxis(angle, Vector3.up) * dir;

            ProjectileBehaviour proj = (ProjectileBehaviour)bone;
            Vector3 pos = player.GetFirePoint().position;
            // Y is zeroed, so bones launch at ground height whatever the fire point's height.
            pos.y = 0;
            proj.Shoot(pos, dir, speed, damage);
        }
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        deflectUsed = false;
    }
}
