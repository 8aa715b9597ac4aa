/*
 * Laser damage source drawn with a LineRenderer. Hits come from sphere casts along the drawn
 * segment rather than from trigger callbacks, since SetEnableTrigger does nothing. ShootLaser
 * clips the beam at the first obstacle, plays the shoot effect and casts once, and tick lasers
 * cast again every physics step. FixedUpdate fades the width in at the start and out once less
 * than half the active time is left. Disable resets the flags and points so a reused laser starts
 * over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

[RequireComponent(typeof(LineRenderer))]
public class LaserBehaviour : DamageSource
{
    [Header("LASER")]
    [SerializeField] private GameObject laserHitPrefab;
    [SerializeField] private GameObject laserShootPrefab;

    private LineRenderer line;
    private bool widthIncreased;
    private bool widthReduced;
    private float initWidth;
    private LayerMask entityLayer;

    private int laserHitId, laserShootId;

    private LightningLine lightningLine;

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Laser;
        line = GetComponent<LineRenderer>();
        lightningLine = GetComponent<LightningLine>();
        initWidth = line.startWidth;
        // Mask of both combat layers for the sphere cast; obstacles are left out because
        // ShootLaser already clips the line end at them.
        entityLayer = (1 << LayerMask.NameToLayer("Enemy Combat")) | (1 << LayerMask.NameToLayer("Player Combat"));

        if (laserHitPrefab != null)
        {
            laserHitId = RunManager.Instance.GetParticleManager().AddParticleSystem(laserHitPrefab, 5, true, transform.parent);
        }
        if (laserShootPrefab != null)
        {
            laserShootId = RunManager.Instance.GetParticleManager().AddParticleSystem(laserShootPrefab, 2, true, transform.parent);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }
    protected override void FixedUpdate()
    {
        if (!widthIncreased) // at the beginning of the laser, the width needs to be increased
        {
            // The fade lasts 0.5 s, or half the lifetime when that is under one second; for
            // example, lifeTime 0.6 gives 0.3 s.
            float duration = lifeTime >= 1f ? 0.5f : (lifeTime * 0.5f);
            StartCoroutine(ChangeWidth(0f, initWidth, duration));
            widthIncreased = true;
        }
        // With activeTime 2, the fade out starts once activeTimer drops below 1; with activeTime 0
        // the timer stays at 0 and this never fires. Both flags are cleared only by
        // ResetPositions.
        if (activeTimer < activeTime * 0.5f && !widthReduced) // at the end of the active time, the width needs to be reduced
        {
            float duration = lifeTime >= 1f ? 0.5f : (lifeTime * 0.5f);
            StartCoroutine(ChangeWidth(initWidth, 0f, duration));
            widthReduced = true;
        }
        // Only tick lasers keep casting; a single-hit laser hits once, from the cast in
        // ShootLaser.
        if (hitType == HitType.Tick)
        {
            UseRaycast();
        }
        CheckTimers();
    }
    private IEnumerator ChangeWidth(float oldValue, float newValue, float duration)
    {
        // Animates widthMultiplier, which scales the width set by SetSize, and sets the exact
        // target afterwards because t stops short of duration.
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            line.widthMultiplier = Mathf.Lerp(oldValue, newValue, t / duration);
            yield return null;
        }
        line.widthMultiplier = newValue;
    }
    public void ShootLaser(Vector3 initPos, Vector3 direction, float laserDistance = 20f)
    {
        Vector3 end = initPos + direction.normalized * laserDistance; // no colision
        // Only the Obstacles layer ends the beam, so entities in the way do not shorten it.
        if (Physics.Raycast(initPos, direction, out RaycastHit hit, laserDistance, (1 << LayerMask.NameToLayer("Obstacles"))))
        {
            end = hit.point; // hit an obstacle
        }
        line.positionCount = 2;
        line.SetPositions(new Vector3[] { initPos, end });

        PlayShootFX(initPos, end);
        UseRaycast();
    }
    public void SetPositions(Vector3 start, Vector3 end)
    {
        // used on lightning laser object 
        if (lightningLine != null)
        {
            lightningLine.SetStartPoint(start);
            lightningLine.SetEndPoint(end);
        }
        else
        {
            line.positionCount = 2;
            line.SetPositions(new Vector3[] { start, end });
        }
    }
    public override void Disable()
    {
        base.Disable();
        ResetPositions();
    }
    public void ResetPositions()
    {
        widthReduced = false;
        widthIncreased = false;
        line.positionCount = 2;
        line.SetPosition(0, Vector3.zero); // when the positions is not 0, sometimes the renderer at the beginning doesnt work
        line.SetPosition(1, Vector3.zero);
    }
    private void UseRaycast()
    {
        // sphere raycast using hitboxes
        Vector3 direction = line.GetPosition(line.positionCount - 1) - line.GetPosition(0);

        // A radius of half the full width makes the cast cover the drawn beam. Each entity not on
        // cooldown is hit, and for tick lasers TriggerHit then puts it on cooldown for tickTime.
        RaycastHit[] hits = Physics.SphereCastAll(line.GetPosition(0), initWidth * 0.5f, direction.normalized, direction.magnitude, entityLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            // not effected in the current tick phase
            if (!entitiesWithTick.Contains(hits[i].collider))
            {
                TriggerHit(hits[i].collider);
            }
        }
    }
    private void PlayShootFX(Vector3 position, Vector3 target)
    {
        ParticleSystem ps = RunManager.Instance.GetParticleManager().GetParticleSystem(laserShootId);
        if (ps != null)
        {
            ps.transform.localPosition = position;
            ps.transform.LookAt(target);
            ps.Play();
        }
    }
    private void PlayLaserHit(Vector3 position)
    {
        // Zero-damage lasers show no hit particles; the effect is placed one unit above the
        // target.
        if (damage != 0)
        {
            ParticleSystem ps = RunManager.Instance.GetParticleManager().GetParticleSystem(laserHitId);
            if (ps != null)
            {
                ps.transform.localPosition = position + Vector3.up;
                ps.Play();
            }
        }
    }
    protected override void TriggerHit(Collider collider)
    {
        base.TriggerHit(collider);

        // Same opposing-side rule the base uses before publishing damage, so hit particles play
        // only on counted hits.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && currSource == Source.Enemy)
        {
            PlayLaserHit(collider.transform.position);
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            PlayLaserHit(collider.transform.position);
        }
    }
    public override void SetSize(float size)
    {
        // Width lives on the line renderer instead of the transform scale; initWidth also sets the
        // fade-in target and the cast radius.
        line.startWidth = size;
        line.endWidth = size;
        initWidth = size;
    }

    // lasers will not use the UpdateTrigger functions
    protected override void SetEnableTrigger(bool state)
    {

    }
}
