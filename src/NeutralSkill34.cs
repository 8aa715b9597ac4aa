/*
 * Each use of the player's active ability enables a shield collider around the player for
 * currDuration seconds. Enemy projectiles that touch the shield are reversed as player projectiles
 * and reported through SkillParry. The shield is created once in Start, is then only toggled on
 * and off, and the shared deflector-collision event is filtered by the shield's own collider.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill34 : Skill
{
    private float initDuration;
    private float size;
    private float durationInc;

    private float currDuration;

    private Collider deflector;

    [SerializeField] private GameObject deflectiveShield;    

    private void Start()
    {
        #region Setup
        initDuration = skillData.variables[0];
        size = skillData.variables[1];
        durationInc = skillData.variables[2];

        // The shield is parented to the particle root so that it follows the player, and is scaled
        // evenly by size.
        deflector = Instantiate(deflectiveShield, player.GetParticlesRoot()).GetComponent<Collider>();
        deflector.gameObject.SetActive(false);
        deflector.transform.localScale = Vector3.one * size;

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        #endregion
    }
    private void DisableDeflector()
    {
        deflector.gameObject.SetActive(false);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        deflector.gameObject.SetActive(true);
        // The pending disable is cancelled first, so a second use while the shield is up extends
        // it to a full currDuration.
        CancelInvoke(nameof(DisableDeflector));
        Invoke(nameof(DisableDeflector), currDuration);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        // The collider check ignores collisions with other deflectors. The type check guards the
        // cast below, and the source check leaves player projectiles alone.
        if (eventData.DeflectorCollider == deflector && damageSource.GetDamageType() == DamageType.Projectile && damageSource.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)damageSource;
            if (projectile.IsDeflectable())
            {
                projectile.ChangeSource(Source.Player);
                // The projectile reverses direction, with the player's current bullet speed and
                // deflect damage.
                projectile.Shoot(projectile.transform.position, -projectile.GetDirection(), player.GetCurrentBulletSpeed(), player.GetDeflectStats().damage);

                SkillParry(projectile);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initDuration 2, durationInc 1 and 2 pieces give 3 seconds.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
