/*
 * Shows damage-per-second figures in development builds by listening on the event bus. Wave start
 * and finish events switch combat on and off, and hit events add player damage to running totals.
 * Update divides those totals by the time spent in combat, and OnGUI draws the rounded results in
 * red at the top left. In release builds the object deactivates itself before subscribing, so it
 * records nothing.
 */
using UnityEngine;
using Dorradex.Managers;

public class DPSDisplay : MonoBehaviour
{
    /// <summary>
    /// Seconds spent in combat, added up across frames; it only ever grows, so the rates cover
    /// every wave since Start rather than the current one.
    /// </summary>
    private float deltaTime;
    private IEventBus eventBus;

    private bool inCombat;

    private float totalDmgPerSec;
    private float charDmgPerSec;

    private float totalDmgDealt;
    private float charDmgDealt;

    // Start is called before the first frame update
    private void Start()
    {
        // Returning before the subscriptions leaves eventBus null, which OnDestroy checks before
        // it unsubscribes.
        if (AppController.Instance.IsReleaseBuild())
        {
            gameObject.SetActive(false);
            return;
        }

        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Subscribe<OnWavesStarted>(OnWavesStarted);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void Update()
    {
        if(inCombat)
        {
            deltaTime += Time.deltaTime;
        }

        // The rates are recomputed every frame, even out of combat. Between waves the totals and
        // the timer are both frozen, so the shown values hold steady. Example: 600 damage over 12
        // s of combat gives 50.
        totalDmgPerSec = (totalDmgDealt) / deltaTime;
        charDmgPerSec = (charDmgDealt) / deltaTime;
    }

    private void OnDestroy()
    {
        if(eventBus != null)
        {
            eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
            eventBus.Unsubscribe<OnWavesStarted>(OnWavesStarted);
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        }
    }

    private void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(1f, 0.0f, 0.0f, 1.0f);


        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("Char DPS:{0} Total DPS:{1}", Mathf.Round(charDmgPerSec), Mathf.Round(totalDmgPerSec));
        GUI.Label(rect, text, style);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if(eventData.DamageSource.GetSource() == Source.Player)
        {
            // Hits outside a wave are dropped so that they cannot raise the totals while the timer
            // is stopped.
            if (!inCombat)
                return;

            totalDmgDealt += eventData.DamageSource.GetDamage();
            
            // A skill id of -1 marks a hit that did not come from a skill, so only those hits
            // count as character damage, while the total also includes skill damage.
            if(eventData.DamageSource.GetSkillId() == -1)
            {
                charDmgDealt += eventData.DamageSource.GetDamage();
            }
        }
    }

    private void OnWavesStarted(OnWavesStarted eventData)
    {
        inCombat = true;
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        inCombat = false;
    }
}
