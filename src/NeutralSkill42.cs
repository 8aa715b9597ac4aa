/*
 * Surrounds the player with one deflector collider per held skill piece, each with a chance to
 * send enemy bullets back. UpdateSkillStackValues recomputes the chance and rebuilds the whole set
 * of deflectors. Every frame, Update keeps them on the player's position and matches their active
 * state to the player's. The collision handler reflects a bullet only when the collider hit is one
 * of this skill's own.
 */
using Dorradex.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;


public class NeutralSkill42 : Skill
{
    private float size;
    private int initChance;
    private int chanceInc;
    private int currChance;
    /// <summary>
    /// Colliders spawned by this skill; the collision handler uses membership in this list to
    /// ignore every other deflector raising the same event.
    /// </summary>
    private List<Collider> deflectors;
    [SerializeField] private GameObject defensiveBot;


    private void Start()
    {
        size = skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        deflectors = new List<Collider>();

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }




    private void Update()
    {
        bool playerIsActive = player.gameObject.activeInHierarchy;
        foreach (Collider col in deflectors)
        {
            // Toggles only when the states differ, so SetActive is not called every frame.
            if (col.gameObject.activeInHierarchy != playerIsActive)
            {
                col.gameObject.SetActive(playerIsActive);
            }
            col.transform.position = player.GetPosition();
        }
    }




    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Range(0, 100) is 0..99 and the test is <=, so a chance of 99 or more always succeeds.
        if (deflectors.Contains(eventData.DeflectorCollider) && eventData.DamageSource.GetSource() == Source.Enemy && UnityEngine.Random.Range(0, 100) <= currChance)
        {
            ProjectileBehaviour bullet = eventData.DamageSource as ProjectileBehaviour;
            if (bullet.IsDeflectable())
            {
                // Switching the source to Player before shooting means the returned bullet no
                // longer passes this handler's Enemy check.
                bullet.ChangeSource(Source.Player);
                // Reverses the bullet's direction and gives it the player's current bullet speed
                // and deflect damage.
                bullet.Shoot(bullet.GetPosition(), -bullet.GetDirection(), player.GetCurrentBulletSpeed(), player.GetCurrentDeflectDamage(), true);
                SkillParry(bullet);
            }
        }
    }

    protected override void UpdateSkillStackValues()
    {
        currChance = initChance + (GetPieces().Count - 1) * chanceInc;

        //Destroy current deflectors
        for (int i = 0; i < deflectors.Count; ++i)
        {
            // Destroying and recreating on every stack change keeps the deflector count equal to
            // the number of pieces, but it also resets every deflector's position and rotation.
            Destroy(deflectors[i].gameObject);
        }
        deflectors.Clear();

        //Create new deflectors
        for (int i = 0; i < GetPieces().Count; ++i)
        {
            SphereCollider newDeflector = Instantiate(defensiveBot, playerRoot).GetComponent<SphereCollider>();
            newDeflector.radius = size;
            // A random yaw plus randomized curve positions spread the deflectors so they do not
            // all start at the same spot.
            newDeflector.transform.Rotate(new Vector3(0, 1, 0), UnityEngine.Random.Range(0, 360));

            //Randomize initial position
            CurveRotation[] curves = newDeflector.gameObject.GetComponents<CurveRotation>();
            foreach (CurveRotation curve in curves)
                curve.RandomizeCurvePos();

            deflectors.Add(newDeflector);
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
