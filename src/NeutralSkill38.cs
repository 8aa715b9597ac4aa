/*
 * Keeps a spike damage area around the player and sets the player's contact damage reduction while
 * the skill exists. Start and StartSkill show the spikes, and StopSkill hides them. Update moves
 * the spikes to the player's particle root while they are visible. OnDestroy removes the spikes
 * and sets the reduction to zero.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill38 : Skill
{
    private int contactDamageReduction;
    private float damage;
    private float size;

    [SerializeField] private GameObject spikesArmorDS;

    private AreaBehaviour spikes;

    private void Start()
    {
        #region Setup
        contactDamageReduction = (int) skillData.variables[0];
        damage = skillData.variables[1];
        size = skillData.variables[2];

        spikes = Instantiate(spikesArmorDS, playerRoot).GetComponent<AreaBehaviour>();
        spikes.SetInitialSkillId(id);
        spikes.SetDamage(damage);
        spikes.SetSize(size);
        // The spikes are active from creation, without waiting for StartSkill.
        spikes.gameObject.SetActive(true);

        player.SetContactDamageReduction(contactDamageReduction);
        #endregion
    }

    private void Update()
    {
        // The position is updated only while the spikes are visible. Hidden spikes keep their last
        // position until they are shown again.
        if(spikes.gameObject.activeInHierarchy)
        {
            spikes.SetPosition(player.GetParticlesRoot().position);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Destroy(spikes.gameObject);
        // The reduction is set to zero, not back to any value it held before Start.
        player.SetContactDamageReduction(0);
    }

    protected override void StartSkill()
    {
        spikes.gameObject.SetActive(true);
    }

    protected override void StopSkill()
    {
        spikes.gameObject.SetActive(false);
    }
}
