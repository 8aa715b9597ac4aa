/*
 * Tracks slow, poison and force-field states on the player, each as a list of id-tagged entries
 * that end after a duration or on explicit removal. Enemy damage sources raise them through the
 * event bus: apply events add an entry and store its id on the source, and reset events remove it
 * for effects that last while contact continues. After each list change the matching Update method
 * recomputes the state. That means the strongest slow as a speed change, force-field feedbacks on
 * change, and a poison bar that deals damage each time it fills. The poison bar also moves every
 * physics step and drains after a delay once poison ends.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class PlayerAlteredStates : MonoBehaviour
{
    private PlayerBehaviour player;
    
    private EventManager eventManager;
    private EffectManager effectManager;
    private UIManager uiManager;

    private AlteredStatesData data;

    /// <summary>
    /// Ids rise by one per application in each list and restart at 0 in ResetAll.
    /// </summary>
    private int slowId;
    /// <summary>
    /// The slow currently taken off the player's speed, kept so it can be given back before a new
    /// value applies.
    /// </summary>
    private int prevPercentSlow;
    private List<AlteredState> slows;

    private int poisonId;
    /// <summary>
    /// Poison bar fill from 0 to 100; passing 100 deals damage.
    /// </summary>
    private float poisonTimer;
    /// <summary>
    /// Seconds since poison ended, used to delay the bar draining.
    /// </summary>
    private float poisonResetTimer;
    private List<AlteredState> poisons;

    private int forceFieldId;
    private List<AlteredState> forceFields;

    [SerializeField] private ParticleSystem stunFX;
    [SerializeField] private MMFeedbacks startForceField;
    [SerializeField] private MMFeedbacks endForceField;
    
    public bool IsStunned { get; private set; }
    public bool IsSlowed { get; private set; }
    public bool IsPoisoned { get; private set; }
    public bool HasForceField { get; private set; }

    private void Awake()
    {
        player = GetComponent<PlayerBehaviour>();

        eventManager = AppController.Instance.GetEventManager();
        effectManager = RunManager.Instance.GetEffectManager();
        uiManager = RunManager.Instance.GetUIManager();

        data = AppController.Instance.GetStatsManager().GetGeneralLibrary().alteredStates;

        slows = new List<AlteredState>();
        poisons = new List<AlteredState>();
        forceFields = new List<AlteredState>();

        eventManager.Subscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventManager.Subscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }

    private void FixedUpdate()
    {
        UpdatePoison();
    }

    private void OnDisable()
    {
        ResetAll();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        
        eventManager.Unsubscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventManager.Unsubscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }

    private void CreateAlteredState(List<AlteredState> list, int id, int percent, float duration)
    {
        AlteredState alteredState;
        alteredState.id = id;
        alteredState.percent = percent;
        alteredState.duration = duration;
        list.Add(alteredState);
        
        UpdateAlteredStates(list);
        
        // A duration of 0 or less schedules no removal; such entries stay until RemoveSlow or
        // RemovePoison runs.
        if (duration > 0f)
        {
            StartCoroutine(RemoveDelay(list, id, duration));
        }
    }
    
    private IEnumerator RemoveDelay(List<AlteredState> list, int id, float duration = 0f)
    {
        yield return new WaitForSeconds(duration);
        // Removes entries with this id and refreshes the state after each removal; with duration 0
        // the removal still waits for the coroutine to resume.
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].id == id)
            {
                list.Remove(list[i]);
                UpdateAlteredStates(list);
            }
        }
    }

    private void UpdateAlteredStates(List<AlteredState> list)
    {
        if (list == slows)
        {
            UpdateSlow();
        }
        if (list == poisons)
        {
            UpdatePoison();
        }
        if (list == forceFields)
        {
            UpdateForceField();
        }
    }

    public void ResetAll()
    {
        // Gives back the slow currently applied before clearing, so speed returns to normal.
        player.AddSpeedIncrement(prevPercentSlow);
        prevPercentSlow = 0;
        slowId = 0;
        slows.Clear();
        IsSlowed = false;
        
        forceFieldId = 0;
        forceFields.Clear();
        if (HasForceField)
        {
            // The end feedback plays only if a field was actually up.
            endForceField.PlayFeedbacks();
        }
        HasForceField = false;
        
        poisonId = 0;
        poisons.Clear();
        poisonTimer = 0f;
        poisonResetTimer = 0f;
        DisablePoisonBar();
        IsPoisoned = false;
        if (effectManager != null)
        {
            effectManager.StopFeedbackByName("EnterPoison");
        }
    }

    public int ApplySlow(int percent, float duration = -1f)
    {
        // −1 picks the defaults from the general data for both percent and duration.
        if (percent == -1)
        {
            percent = data.pSlowReduction;
        }

        if (duration == -1f)
        {
            duration = data.pSlowDuration;
        }
        
        CreateAlteredState(slows, slowId, percent, duration);

        return slowId++;
    }

    public void RemoveSlow(int id)
    {
        // Coroutines need an active object; when the player is inactive the removal is skipped,
        // and OnDisable's ResetAll has already cleared the lists.
        if (player != null && player.gameObject.activeInHierarchy)
        {
            StartCoroutine(RemoveDelay(slows, id));
        }
    }

    private void UpdateSlow()
    {
        // Only the strongest slow counts, not the sum: entries of 20 and 35 give 35, applied by
        // adding back the old 20 and then subtracting 35.
        int percent = 0;
        IsSlowed = false;
        for (int i = 0; i < slows.Count; ++i)
        {
            IsSlowed = true;
            if (slows[i].percent > percent)
            {
                percent = slows[i].percent;
            }
        }

        player.AddSpeedIncrement(prevPercentSlow);
        player.AddSpeedIncrement(-percent);
        prevPercentSlow = percent;
    }

    public int ApplyForceField(float duration)
    {
        CreateAlteredState(forceFields, forceFieldId, 0, duration);

        return forceFieldId++;
    }

    /// <summary>
    /// Drops every force field at once whatever its id.
    /// </summary>
    public void RemoveForceField()
    {
        forceFields.Clear();
        UpdateForceField();
    }

    private void UpdateForceField()
    {
        bool oldHasForceField = HasForceField;
        HasForceField = forceFields.Count > 0;
        
        // Feedbacks play only when the state changes, not on every added or removed field.
        if (oldHasForceField != HasForceField)
        {
            if (HasForceField)
            {
                startForceField.StopFeedbacks();
                startForceField.PlayFeedbacks();
            }
            else
            {
                endForceField.StopFeedbacks();
                endForceField.PlayFeedbacks();
            }
        }
    }
    
    public int ApplyPoison(float duration)
    {
        // -1 means use the default from the general data, as for slows.
        if (duration == -1f)
        {
            duration = data.pPoisonDuration;
        }

        CreateAlteredState(poisons, poisonId, 0, duration);

        return poisonId++;
    }

    public void RemovePoison(int id)
    {
        if (player != null && player.gameObject.activeInHierarchy)
        {
            StartCoroutine(RemoveDelay(poisons, id));
        }
    }

    private void UpdatePoison()
    {
        bool wasPoisoned = IsPoisoned;
        IsPoisoned = poisons.Count > 0;

        if (wasPoisoned != IsPoisoned && effectManager != null)
        {
            if (IsPoisoned)
            {
                effectManager.PlayFeedbackByName("EnterPoison");
            }
            else
            {
                effectManager.StopFeedbackByName("EnterPoison");
            }
        }
        
        if (IsPoisoned)
        {
            UnlocksProgression unlocks = AppController.Instance.GetProgressionManager().GetUnlocks();
            // The drain delay restarts whenever poison is active.
            poisonResetTimer = 0f;
            if (player.CanReceiveDamage())
            {
                // Fill rate per second is pPoisonBarInc less the unlocked reduction percent: 50
                // with a 20% reduction gives 40, so the bar passes 100 after about 2.5 s.
                poisonTimer += Time.deltaTime * (data.pPoisonBarInc - data.pPoisonBarInc * unlocks.GetPoisonSpeedReduction() / 100f);

                if (poisonTimer > 100f)
                {
                    // Poison damage is cut by the unlocked damage-reduction percent, and the bar
                    // starts over.
                    player.ForceReceiveDamage(data.pPoisonDamage - data.pPoisonDamage * unlocks.GetPoisonDamageReduction() / 100f, true);
                    poisonTimer = 0f;
                }

                UpdatePoisonBar();
            }
        }
        else
        {
            poisonResetTimer += Time.deltaTime;
            // Draining starts only after pPoisonResetDelay seconds without poison, and only while
            // the bar holds something.
            if (poisonResetTimer > data.pPoisonResetDelay && poisonTimer > 0f)
            {
                poisonTimer -= Time.deltaTime * data.pPoisonBarDec;
                if (poisonTimer < 0f)
                {
                    poisonTimer = 0f;
                    // Once the bar reaches 0 it is clamped and hidden half a second later.
                    Invoke("DisablePoisonBar", 0.5f);
                }
                UpdatePoisonBar();
            }
        }
    }

    private void UpdatePoisonBar()
    {
        if (uiManager != null)
        {
            uiManager.GetHudUI().UpdatePoisonBar(poisonTimer, 100f);
        }
    }

    private void DisablePoisonBar()
    {
        if (uiManager != null)
        {
            uiManager.GetHudUI().DisablePoisonBar();
        }
    }

    private void OnDamageSourceApplyEffect(OnDamageSourceApplyEffect eventData)
    {
        DamageSource source = eventData.DamageSource;
        Collider collider = eventData.Hitbox;
        // OnStay effects get 0, so no timer runs and the reset event ends them; other effects get
        // −1, which selects the default duration.
        int duration = source.GetEffectType() == EffectType.OnStay ? 0 : -1;
        // Only enemy sources touching this player's own hitbox apply effects.
        if (collider == player.GetHitBox() && source.GetSource() == Source.Enemy)
        {
            switch (source.GetEffect())
            {
                case Effect.Slow:
                    // The id is stored on the source so the later reset event removes the same
                    // entry.
                    source.SetEffectId(ApplySlow(-1, duration));
                    break;
                case Effect.Poison:
                    source.SetEffectId(ApplyPoison(duration));
                    break;
            }
        }
    }
    
    private void OnDamageSourceResetEffect(OnDamageSourceResetEffect eventData)
    {
        DamageSource source = eventData.DamageSource;
        Collider collider = eventData.Hitbox;
        // Only OnStay effects last until this reset; the others keep their default duration.
        if (collider == player.GetHitBox() && source.GetSource() == Source.Enemy && source.GetEffectType() == EffectType.OnStay)
        {
            switch (source.GetEffect())
            {
                case Effect.Slow:
                    RemoveSlow(source.GetEffectId());
                    break;
                case Effect.Poison:
                    RemovePoison(source.GetEffectId());
                    break;
            }
        }
    }
}
