using Dorradex.Managers;
using MoreMountains.Feedbacks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class EffectManager : MonoBehaviour
{
    private IEventBus eventBus;

    /// <summary>
    /// Renderer feature slot 12 on this asset is the one toggled for the grey filter, so the
    /// feature order on the asset must keep it at that index.
    /// </summary>
    [SerializeField] private ForwardRendererData rendererData;
    [Header("MATERIALS")]
    [SerializeField] private Material customPostProcessing;
    private float negativeFilterValue = 0f;
    private float invertEffectValue = 0f;
    [SerializeField] private Color deflectableNormal;
    [SerializeField][ColorUsage(false, true)] private Color deflectableEmissive;
    [SerializeField] private Color nonDeflectableNormal;
    [SerializeField][ColorUsage(false, true)] private Color nonDeflectableEmissive;

    [Header("SHOCKWAVE")]
    private float explosionSpeed = 20f;
    /// <summary>
    /// Starting at the max distance keeps the shockwave idle until StartShockWave resets it to
    /// zero.
    /// </summary>
    private float shockwaveCurrentPoint = 20f;
    private float shockwaveMaxDistance = 20f;
    private float lowHpThreshold = 25f;

    [Header("FEEDBACKS")]
    [SerializeField] private MMFeedbackCameraShake feedbackCameraShake;
    [SerializeField] private List<FeedbackObject> feedbacksList;

    private Vector3 shockWavePosition;

    private void Start()
    {
        //I subscribe it to the events I need to check. Since it is a prototype, effect changes will be checked here and not in the SO file.
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Subscribe<OnGamePaused>(OnGamePaused);
        eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Subscribe<OnPlayerHeal>(OnPlayerHeal);
        eventBus.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventBus.Subscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);

        //I set all values to 0 since all effects start disabled
        customPostProcessing.SetFloat("GreyEffect", 0f);
        customPostProcessing.SetFloat("HitEffect", 0f);
        customPostProcessing.SetFloat("InvertEffect", 0f);
        
        //I disable the grey filter (renderFeature). I leave the others active since the effect itself is already 0
        rendererData.rendererFeatures[12].SetActive(false);

        //Se disabled The Schockwave at start.
        Shader.SetGlobalFloat("Schockwave_Enabled", 0f);

        //I initialize all effects, needed so effect is ready for use without any delay
        foreach (FeedbackObject feedback in feedbacksList)
        {
            // Feedbacks are initialised up front so the first play has no setup delay.
            feedback.feedback.Initialization();
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so every fade below runs at
    /// fixed-step rate.
    /// </summary>
    private void FixedUpdate()
    {
        CheckNegativeFilter();
        CheckInvertEffect();

        // The sweep only advances while below the max; once it passes, the shader keeps the last
        // distance and position.
        if (shockwaveCurrentPoint < shockwaveMaxDistance)
        {
            shockwaveCurrentPoint += Time.deltaTime * explosionSpeed;
            Shader.SetGlobalFloat("Schockwave_Distance", shockwaveCurrentPoint);
            Shader.SetGlobalVector("Schockwave_Position", shockWavePosition);
        }
    }

    /// <summary>
    /// Unsubscribes the same seven handlers subscribed in Start, so the bus keeps no callbacks into
    /// a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
        eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Unsubscribe<OnPlayerHeal>(OnPlayerHeal);
        eventBus.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventBus.Unsubscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);

        //Reset Values so effect doesnt affect other scenes
        customPostProcessing.SetFloat("GreyEffect", 0f);
        customPostProcessing.SetFloat("HitEffect", 0f);
        customPostProcessing.SetFloat("InvertEffect", 0f);
    }

    /// <summary>
    /// Restarts the sweep from zero at the given world position, even if one is already running.
    /// </summary>
    public void StartShockWave(Vector3 position)
    {
        shockwaveCurrentPoint = 0;
        shockWavePosition = position;

        Shader.SetGlobalFloat("Schockwave_Enabled", 1f);
    }

    /// <summary>
    /// Any value above zero starts the hit fade in FixedUpdate; zero or below leaves it untouched.
    /// </summary>
    public void SetNegativeFilter(float newValue)
    {
        negativeFilterValue = newValue;
    }

    /// <summary>
    /// Fades the hit value at 4 per second, so a value of 1 clears in 0.25 s; it is clamped to 0 so
    /// the shader never gets a negative value.
    /// </summary>
    private void CheckNegativeFilter()
    {
        if (negativeFilterValue > 0)
        {
            negativeFilterValue -= Time.deltaTime * 4;
            if (negativeFilterValue <= 0)
            {
                negativeFilterValue = 0;
            }

            customPostProcessing.SetFloat("HitEffect", negativeFilterValue);
        }
    }

    /// <summary>
    /// Fades the invert value at 2 per second, so a value of 1 clears in 0.5 s, clamped at 0.
    /// </summary>
    private void CheckInvertEffect()
    {
        if (invertEffectValue > 0)
        {
            invertEffectValue -= Time.deltaTime * 2;
            if (invertEffectValue <= 0)
            {
                invertEffectValue = 0;
            }

            customPostProcessing.SetFloat("InvertEffect", invertEffectValue);
        }
    }

    /// <summary>
    /// Writes the shader value only; the fade timer is not touched, so this stays at 1 until
    /// something else overwrites it.
    /// </summary>
    public void SetHitEffect()
    {
        customPostProcessing.SetFloat("HitEffect", 1f);
    }

    //Invert effect has its own timer which is completed in the FixedUpdate, so it should not be called in here to avoid a restart of the timer
    public void EnableInvertEffect()
    {
        // The timer and the shader value are both set to 1 here; FixedUpdate then fades them
        // together.
        invertEffectValue = 1f;
        customPostProcessing.SetFloat("InvertEffect", 1f);
    }

    //Looks for the desired MMFeedback and plays it. Input it is the name that I set in the insoector for the MMFeedback
    public void PlayFeedbackByName(string name)
    {
        // Only the first entry with a matching name plays; an unknown name does nothing.
        foreach (FeedbackObject feedback in feedbacksList)
        {
            if (feedback.name == name)
            {
                // Stopping first restarts the feedback from the beginning if it is already
                // playing.
                feedback.feedback?.StopFeedbacks();
                feedback.feedback?.PlayFeedbacks();
                
                return;
            }
        }
    }
    //Looks for the desired MMFeedback and stops it. Input it is the name that I set in the insoector for the MMFeedback
    public void StopFeedbackByName(string name)
    {
        foreach (FeedbackObject feedback in feedbacksList)
        {
            if (feedback.name == name)
            {
                feedback.feedback?.StopFeedbacks();
                return;
            }
        }
    }

    //Here I fix both duration and strenth of the MMFeedback CameraShake and I call it in the list. This variables are the ones I need to control from code, the other ones I set from the inspector
    public void ShakeCamera(float duration = 0.1f, float strength = 0.2f)
    {
        // These values are written to the shared camera shake before playing, so every later shake
        // keeps them until they are set again.
        feedbackCameraShake.CameraShakeProperties.Duration = duration;
        feedbackCameraShake.CameraShakeProperties.Amplitude = strength;
        
        // Needs a list entry named "CameraShake", otherwise no shake plays.
        PlayFeedbackByName("CameraShake");
    }

    public void StopAllFeedbacks()
    {
        foreach (FeedbackObject feedback in feedbacksList)
        {
            feedback.feedback?.StopFeedbacks();
        }
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        // Only the gunslinger's active ability turns on the grey filter; other characters leave it
        // unchanged.
        if(RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Gunslinger)
        {
            customPostProcessing.SetFloat("GreyEffect", 1f);
            
            //I enable the grey filter
            rendererData.rendererFeatures[12].SetActive(true);
        }
    }

    private void OnPlayerActiveFinished(OnPlayerActiveFinished eventData)
    {
        // Uses the same gunslinger check as activation, so the filter is turned off only for the
        // character that turned it on.
        if(RunManager.Instance.GetActivePlayer().GetCharacterType() == CharacterType.Gunslinger)
        {
            customPostProcessing.SetFloat("GreyEffect", 0f);
            
            //I disable the grey filter
            rendererData.rendererFeatures[12].SetActive(false);
        }
    }

    private void OnPlayerHit(OnPlayerHit eventData)
    {
        PlayFeedbackByName("PlayerHit");
        SetNegativeFilter(1);

        // At or below 25 health, the low-health feedback replays on every hit.
        if(eventData.Player.GetCurrentHealth() <= lowHpThreshold)
        {
            PlayFeedbackByName("LowHp");
        }
    }

    private void OnPlayerHeal(OnPlayerHeal eventData)
    {
        // The low-health feedback stops only when healing lifts health strictly above 25.
        if(eventData.NewHealth > lowHpThreshold)
        {
            StopFeedbackByName("LowHp");
        }
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        PlayFeedbackByName("LastEnemyKill");
    }

    private void OnGamePaused(OnGamePaused eventData)
    {
        // Time scale goes to 0 when the game pauses.
        MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 0, 1f, false, 1f, true);
    }

    private void OnGameUnpaused(OnGameUnpaused eventData)
    {
        // Time scale goes back to 1 when the game resumes.
        MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 1, 1f, false, 1f, true);
    }

    public Color GetDeflectableBulletColor() => deflectableNormal;
    public Color GetDeflectableBulletEmissive() => deflectableEmissive;
    public Color GetNonDeflectableBulletColor() => nonDeflectableNormal;
    public Color GetNonDeflectableBulletEmissive() => nonDeflectableEmissive;
}
