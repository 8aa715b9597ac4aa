/*
 * Raises a protective wall along the player's heading on each dash, and reverses enemy projectiles
 * that hit its shield collider. The startWall and endWall feedbacks show and remove the wall, with
 * DisableWall playing endWall currDuration seconds after startWall. UpdateSkillStackValues sets
 * that duration from the piece count. OnDestroy stops the timer and drops both subscriptions.
 */
using System.Collections;

using Dorradex.Managers;

using MoreMountains.Feedbacks;

using UnityEngine;

public class NeutralSkill24 : Skill
{
    private float initDuration;
    private float durationInc;

    private float currDuration;

    [SerializeField]
    private GameObject protectiveWall;
    [SerializeField]
    private Collider shield;

    [SerializeField]
    private MMFeedbacks startWall;
    [SerializeField]
    private MMFeedbacks endWall;

    private void Start()
    {
        initDuration = skillData.variables[0];
        durationInc = skillData.variables[1];

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // Nothing here toggles the shield directly; a dash places a new wall only while the
        // shield's object is inactive.
        if (!shield.gameObject.activeSelf)
        {
            // The wall faces the player's movement direction and is kept upright by this object's
            // up axis.
            protectiveWall.transform.rotation = Quaternion.LookRotation(player.GetMovement(), transform.up);
            var playerPos = player.GetPosition();
            protectiveWall.transform.position = playerPos;
            startWall.PlayFeedbacks();

            StartCoroutine(DisableWall());
        }
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Only enemy projectiles touching this skill's shield are reversed; the damage type check
        // comes before the cast below.
        if (eventData.DeflectorCollider == shield &&
            eventData.DamageSource.GetSource() == Source.Enemy &&
            eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projectile =
                (ProjectileBehaviour)eventData.DamageSource;
            if (projectile.IsDeflectable())
            {
                projectile.ChangeSource(Source.Player);

                projectile.Shoot(projectile.transform.position,
                                 -projectile.GetDirection(),
                                 player.GetCurrentBulletSpeed(),
                                 player.GetDeflectStats().damage,
                                 true);
                SkillParry(projectile);
            }
        }
    }

    private IEnumerator DisableWall()
    {
        // The wait length is fixed when the coroutine starts, from the duration at that dash.
        yield return new WaitForSeconds(currDuration);

        endWall.PlayFeedbacks();
    }

    protected override void UpdateSkillStackValues()
    {
        // initDuration 2, durationInc 0.5 and three pieces give 2 + 2 × 0.5 = 3 seconds.
        currDuration =
            initDuration +
            ((GetPieces().Count - 1) * durationInc);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
