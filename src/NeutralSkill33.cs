/*
 * Stacks damage reduction on the player for each counted projectile parry, capped at maxCombo
 * stacks. A counted parry adds at most one stack for each deflect. If no further counted parry
 * arrives within currDuration, ResetDamageReduction removes every stack at once. currCombo records
 * how many stacks were added, so the removal matches exactly what was given.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill33 : Skill
{
    private int incrementPerDeflect;
    private int maxCombo;

    private float initDuration;
    private float durationInc;

    private float currDuration;

    private int currCombo;

    private bool alreadyDeflected;

    [SerializeField] private GameObject shieldReductionPSprefab;

    private ParticleSystem shieldPS;

    private void Start()
    {
        #region Setup
        incrementPerDeflect = (int) skillData.variables[0];
        maxCombo = (int) skillData.variables[1];

        initDuration = skillData.variables[2];
        durationInc = skillData.variables[3];

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);

        // The particle effect is parented to the player's particle root and is played on each
        // stack gained.
        shieldPS = Instantiate(shieldReductionPSprefab, player.GetParticlesRoot()).GetComponent<ParticleSystem>();
        #endregion
    }

    private void ResetDamageReduction()
    {
        // Example: incrementPerDeflect 5 with three stacks removes 15 and sets the count back to
        // zero.
        player.AddReductionDamage(-incrementPerDeflect * currCombo);
        currCombo = 0;
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // At maxCombo, further parries neither add a stack nor refresh the timer, so the stacks
        // expire currDuration after the last one was gained.
        if (!alreadyDeflected && eventData.DamageSource.GetDamageType() == DamageType.Projectile && currCombo < maxCombo)
        {
            alreadyDeflected = true;

            currCombo++;

            shieldPS.Play();
            // Each counted parry cancels the pending reset and starts a new currDuration window.
            CancelInvoke();
            Invoke(nameof(ResetDamageReduction), currDuration);

            player.AddReductionDamage(incrementPerDeflect);
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: initDuration 2, durationInc 0.5 and 3 pieces give 3 seconds.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
    }
}
