/*
 * Repeatedly places a bone area at a random floor point near the player. Parrying one of those
 * areas disables it and fires a pooled giant bone along the player's facing direction. StartSkill
 * schedules SpawnArea, and SpawnArea schedules the next spawn through StartSkill; StopSkill
 * cancels the chain. Stacked pieces shorten both bounds of the delay by currReduction.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill37 : Skill
{
    private float areaLifeTime;
    private float areaSpawnMin;
    private float areaSpawnMax;
    private float spawnRange;
    private float boneDamage;
    private float boneSpeed;
    private float spawnTimeReduct;

    /// <summary>
    /// Seconds taken off both spawn delay bounds; it is zero with one piece.
    /// </summary>
    private float currReduction;

    private int boneId;
    private int areaId;

    [SerializeField] private GameObject giantBoneDS;
    [SerializeField] private GameObject deflectableBoneDS;

    private void Start()
    {
        #region Setup
        areaLifeTime = skillData.variables[0];
        areaSpawnMin = skillData.variables[1];
        areaSpawnMax = skillData.variables[2];
        spawnRange = skillData.variables[3];
        boneDamage = skillData.variables[4];
        boneSpeed = skillData.variables[5];
        spawnTimeReduct = skillData.variables[6];

        DamageSource bone = Instantiate(giantBoneDS, playerRoot).GetComponent<DamageSource>();
        bone.SetInitialSkillId(id);
        bone.SetDamage(boneDamage);
        // Three giant bones and three areas are pooled, and each prototype's id is kept for later
        // lookups.
        poolManager.AddDamageSource(bone.gameObject, 3, true);
        boneId = bone.GetId();

        DamageSource boneArea = Instantiate(deflectableBoneDS, playerRoot).GetComponent<DamageSource>();
        boneArea.SetLifeTime(areaLifeTime);
        poolManager.AddDamageSource(boneArea.gameObject, 3, true);
        areaId = boneArea.GetId();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        #endregion
    }

    protected override void UpdateSkillStackValues()
    {
        // Example: 4 pieces and spawnTimeReduct 0.5 give a reduction of 1.5 seconds.
        currReduction = (GetPieces().Count - 1) * spawnTimeReduct;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        poolManager.GetDamageSource(boneId);
        poolManager.GetDamageSource(areaId);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    protected override void StartSkill()
    {
        // Example: bounds 5 and 9 with a reduction of 1.5 give a delay between 3.5 and 7.5
        // seconds.
        Invoke(nameof(SpawnArea), Random.Range(areaSpawnMin - currReduction, areaSpawnMax - currReduction));
    }

    protected override void StopSkill()
    {
        CancelInvoke();
    }

    private void SpawnArea()
    {
        DamageSource spawnArea = poolManager.GetDamageSource(areaId);
        if (spawnArea != null)
        {
            Vector3 pos = WorldManager.Instance.GetFloorPoint(player.GetPosition(), spawnRange);
            // The area is placed 0.3 above the floor, and its position is set before it is
            // activated.
            pos.y = 0.3f;
            spawnArea.SetPosition(pos);
            spawnArea.gameObject.SetActive(true);
            // The area pool is expandable and grows when all three are in use, so the next spawn
            // is always scheduled.
            StartSkill();
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Only parries of this skill's own areas fire a bone.
        if (eventData.DamageSource.GetId() == areaId)
        {
            // The area is disabled first, so each parried area yields at most one bone.
            eventData.DamageSource.Disable();

            DamageSource bone = poolManager.GetDamageSource(boneId);
            if (bone != null)
            {
                bone.gameObject.SetActive(true);

                ((ProjectileBehaviour)bone).Shoot(player.GetFirePoint().position, player.GetRotationRoot().forward, boneSpeed, boneDamage);
            }
        }
    }
}
