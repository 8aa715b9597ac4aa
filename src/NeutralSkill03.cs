/*
 * Counts projectile parries since the last deflect. When the count reaches numBulletsDeflected, a
 * force field lasting currDuration is applied to the player. Each deflect event resets the counter
 * to zero.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill03 : Skill
{
    private int currBulletsDeflected;
    private int numBulletsDeflected;
    private float initDuration;
    private float durationInc;
    private float currDuration;

    private void Start()
    {
        numBulletsDeflected = (int) skillData.variables[0];
        initDuration = skillData.variables[1];
        durationInc = (int)skillData.variables[2];
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        currBulletsDeflected = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // Only projectile parries count toward the force field.
            currBulletsDeflected += 1;

            // The equality test fires once per deflect. With numBulletsDeflected 3, the third
            // parry applies the field and the fourth does not. A value of 0 never fires, because
            // the counter is at least 1 here.
            if (currBulletsDeflected == numBulletsDeflected)
            {
                player.GetAlteredStates().ApplyForceField(currDuration);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        // With initDuration 2, durationInc 1 and three pieces: 2 + 2 * 1 = 4.
        currDuration = initDuration + (GetPieces().Count - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
