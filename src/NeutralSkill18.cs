/*
 * Releases an air wave around the player whenever they are hit. Enemy projectiles that touch the
 * wave's deflector are sent back as player shots. The wave is a single AreaBehaviour created in
 * Start and kept inactive until a hit. It is not pooled, so OnDestroy destroys it directly as well
 * as dropping both subscriptions.
 */
using Dorradex.Managers;

using UnityEngine;

public class NeutralSkill18 : Skill
{
    private float range;

    private AreaBehaviour area;

    [SerializeField]
    private GameObject airWaveDS;

    private void Start()
    {
        range = skillData.variables[0];

        // The range is applied once here; later activations reuse this size.
        area =
            Instantiate(airWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        area.SetInitialSkillId(id);
        area.SetSize(range);
        area.gameObject.SetActive(false);

        eventManager.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
    
    private void OnPlayerHit(OnPlayerHit eventData)
    {
        var playerPos = player.GetPosition();
        // The wave is placed at the player's position at height 1 before being activated.
        playerPos.y = 1f;
        area.SetPosition(playerPos);
        area.gameObject.SetActive(true);
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        // Only enemy projectiles touching this skill's wave trigger are reversed; the damage type
        // check comes before the cast to ProjectileBehaviour below.
        if (eventData.DeflectorCollider == area.GetDeflectorTrigger() &&
            damageSource.GetDamageType() == DamageType.Projectile &&
            damageSource.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour projectile =
                   (ProjectileBehaviour)damageSource;
            if (projectile.IsDeflectable())
            {
                projectile.ChangeSource(Source.Player);
                
                // Returned shots use the damage from the player's deflect stats, at the player's
                // bullet speed.
                projectile.Shoot(projectile.transform.position,
                                 -projectile.GetDirection(),
                                 player.GetCurrentBulletSpeed(),
                                 player.GetDeflectStats().damage,
                                 true);
                SkillParry(projectile);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Destroy(area.gameObject);

        eventManager.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
