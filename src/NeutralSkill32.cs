/*
 * Counts projectile parries, at most one for each deflect. When the count reaches currCombo, the
 * code enables a shield collider around the player for duration seconds. Enemy projectiles that
 * hit the shield are reflected as player projectiles and reported through SkillParry.
 * OnPlayerDeflect clears alreadyDeflected, so one deflect that parries several projectiles adds
 * only one to the count.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill32 : Skill
{
    private float duration;
    private int initCombo;
    private float size;
    private int comboReduct;

    private int currCombo;

    private Collider deflector;
    private int counter;

    /// <summary>
    /// True once a parry has been counted since the last deflect event.
    /// </summary>
    private bool alreadyDeflected;

    [SerializeField] private GameObject deflectiveShield;

    private void Start()
    {
        #region Setup
        duration = skillData.variables[0];
        initCombo = (int)skillData.variables[1];
        size = skillData.variables[2];
        comboReduct = (int)skillData.variables[3];

        // The shield is parented to the player's particle root so that it follows the player. It
        // starts hidden and is scaled evenly by size.
        deflector = Instantiate(deflectiveShield, player.GetParticlesRoot()).GetComponent<Collider>();
        deflector.gameObject.SetActive(false);
        deflector.transform.localScale = Vector3.one * size;

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        #endregion
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if(!alreadyDeflected && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            counter++;
            alreadyDeflected = true;

            // Example: with currCombo 3, the third counted parry enables the shield and sets the
            // count back to zero. If stacking brings currCombo to 1 or below, every counted parry
            // triggers the shield.
            if (counter >= currCombo)
            {
                deflector.gameObject.SetActive(true);
                // The pending disable is cancelled before a new one is scheduled, so a trigger
                // while the shield is up extends it to a full duration instead of letting the
                // older timer close it.
                CancelInvoke(nameof(DisableDeflector));
                Invoke(nameof(DisableDeflector), duration);

                counter = 0;
            }
        }
    }

    private void DisableDeflector()
    {
        deflector.gameObject.SetActive(false);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        // Only hits on this skill's own shield collider are handled.
        if (eventData.DeflectorCollider == deflector && damageSource.GetDamageType() == DamageType.Projectile && damageSource.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)damageSource;
            if (projectile.IsDeflectable())
            {
                projectile.ChangeSource(Source.Player);
                projectile.Shoot(projectile.transform.position, -projectile.GetDirection(), player.GetCurrentBulletSpeed(), player.GetDeflectStats().damage);

                SkillParry(projectile);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Each extra piece lowers the combo needed. For example, initCombo 5, comboReduct 1 and 3
        // pieces give 5 - 2 = 3.
        currCombo = initCombo - (GetPieces().Count - 1) * comboReduct;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
