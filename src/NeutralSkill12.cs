/*
 * Keeps a floor marker near the player. A parry made within areaSize of the marker fires currDiscs
 * pooled discs, spread evenly around the player's forward direction, at most once per deflect.
 * After every parry the marker moves to a new floor point. The discs act as deflectors: an enemy
 * damage source hitting a disc's deflector trigger is turned back along its path as a player shot.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill12 : Skill
{
    private int initDiscs;
    private float boomerangDamage;
    private float boomerangSpeed;
    private float areaSize;
    private float areaDistance;
    private int discsInc;
    private int currDiscs;
    private bool alreadyDeflected;
    private GameObject area;
    private int discId;

    [SerializeField] private GameObject spinningDiscProjDS;
    [SerializeField] private GameObject areaPS;

    private void Start()
    {
        initDiscs = (int)skillData.variables[0];
        boomerangDamage = skillData.variables[1];
        boomerangSpeed = skillData.variables[2];
        areaSize = skillData.variables[3];
        areaDistance = skillData.variables[4];
        discsInc = (int)skillData.variables[5];
        DamageSource damageSource = Instantiate(spinningDiscProjDS, playerRoot).GetComponent<DamageSource>();
        damageSource.SetInitialSkillId(id);
        // The pool starts with initDiscs and, being expandable, grows for extra discs from stacking.
        poolManager.AddDamageSource(damageSource.gameObject, initDiscs, true, -1);
        discId = damageSource.GetId();
        area = Instantiate(areaPS, playerRoot);
        // areaSize sets both the marker's scale and the radius used by the parry check.
        area.transform.localScale = Vector3.one * areaSize;
        area.transform.position = WorldManager.Instance.GetFloorPoint(player.GetPosition(), 15f, false, true);
        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (!alreadyDeflected)
        {
            // The distance includes the height difference between the player and the marker.
            if ((player.GetPosition() - area.transform.position).magnitude <= areaSize)
            {
                // The flag is set only inside the marker, so a parry outside it does not use up
                // the deflect.
                alreadyDeflected = true;
                // This is integer division. Three discs are 120 degrees apart and four are 90
                // apart.
                float angle = 360 / currDiscs;
                float at = 0;

                for (int i = 0; i < currDiscs; i++)
                {
                    // Discs are fetched through RunManager.Instance's pool manager.
                    DamageSource disc = RunManager.Instance.GetPoolManager().GetDamageSource(discId);

                    if (disc != null)
                    {
                        disc.SetInitialSource(Source.Player);
                        Vector3 position = player.transform.position;
                        // Discs launch at a height of 1.
                        position.y = 1;
                        Vector3 direction = player.transform.forward;
                        direction = Quaternion.AngleAxis(at, Vector3.up) * direction;
                        ProjectileBehaviour projBehaviour = (ProjectileBehaviour)disc;
                        projBehaviour.gameObject.SetActive(true);
                        projBehaviour.Shoot(position, direction, boomerangSpeed, boomerangDamage, true);
                        // The angle advances only for discs that were fetched, so the launched
                        // discs stay evenly stepped from the forward direction.
                        at += angle;
                    }
                }
            }
        }

        // The marker moves after every parry, including parries that fired nothing.
        area.transform.position = WorldManager.Instance.GetFloorPoint(player.GetPosition(), areaDistance, true, true);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            // The list is rebuilt on every collision from all pooled discs, whether they are
            // active or not.
            List<Collider> deflectors = new List<Collider>();

            foreach (ProjectileBehaviour proj in poolManager.GetAllDamageSources(discId))
            {
                deflectors.Add(proj.GetDeflectorTrigger());
            }

            if (deflectors.Contains(eventData.DeflectorCollider))
            {
                ProjectileBehaviour proj = (ProjectileBehaviour)eventData.DamageSource;

                if (proj.IsDeflectable())
                {
                    proj.ChangeSource(Source.Player);
                    // The shot is reversed along its own direction, using the player's current
                    // bullet speed and deflect damage.
                    proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentBulletSpeed(), player.GetCurrentDeflectDamage(), true);
                    SkillParry(proj);
                }
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currDiscs = initDiscs + (GetPieces().Count - 1) * discsInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Destroys the marker created in Start.
        Destroy(area);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
