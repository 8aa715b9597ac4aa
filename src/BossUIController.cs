/*
 * Shows a boss's health as two stacked fill images: the front bar jumps to the current health
 * fraction and the back bar drains toward it each frame, leaving a trail of recent damage.
 * StartHealthBar enables the cached Canvas, so Awake must run first, and it sweeps the front bar
 * up to full. The fill and drain animations share one coroutine handle, so starting one stops the
 * other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Dorradex.Managers;

public class BossUIController : MonoBehaviour
{
    [SerializeField] private Boss owner;
    [SerializeField] private CanvasGroup healthBarCanvas;
    [SerializeField] private Image healthBar;
    [SerializeField] private Image secondHealthBar;

    [Header("Boss Name")]
    [SerializeField] private CanvasGroup bossNamePopUp;
    [SerializeField] private Animator bossNamePopUpAnim;

    private Canvas canvas;
    /// <summary>
    /// Holds whichever fill or drain animation is running so a later call can stop it; null means
    /// none is running.
    /// </summary>
    private IEnumerator healthBarCoroutine;
    void Awake()
    {
        canvas = gameObject.GetComponent<Canvas>();
    }
    public void UpdateHealthBar()
    {
        // A new hit during a drain or fill stops it and snaps the back bar to the front bar's old
        // value, so the next drain starts from the health before this hit.
        if (healthBarCoroutine != null)
        {
            StopCoroutine(healthBarCoroutine);
            secondHealthBar.fillAmount = healthBar.fillAmount;
            healthBarCoroutine = null;
        }
        healthBar.fillAmount = owner.GetCurrentHealth() / owner.GetMaxHealth();
        healthBarCoroutine = SecondHealthBar();
        StartCoroutine(healthBarCoroutine);
    }

    public void StartHealthBar()
    {
        canvas.enabled = true;
        healthBarCoroutine = FillHealthBar();
        StartCoroutine(healthBarCoroutine);
    }

    public void SetHealthBarVisible(bool newState)
    {
        int alpha = 0;
        if (newState)
        {
            alpha = 1;
        }
        AppController.Instance.FadeScreen(healthBarCanvas, alpha, 0.1f);
    }

    public void DeactivateHealthBar()
    {
        SetHealthBarVisible(false);
    }

    IEnumerator FillHealthBar()
    {
        while (healthBar.fillAmount < 1)
        {
            // Adding deltaTime fills an empty bar in about one second; the assignments after the
            // loop remove the last frame's overshoot and level the back bar.
            healthBar.fillAmount += Time.deltaTime;
            yield return null;
        }
        healthBar.fillAmount = 1;
        secondHealthBar.fillAmount = 1;
    }

    public void FinishHealthBarAnimation()
    {
        if (healthBarCoroutine != null)
        {
            StopCoroutine(healthBarCoroutine);
        }
        healthBarCoroutine = null;
        secondHealthBar.fillAmount = healthBar.fillAmount;
    }

    public void StopHealthBarCoroutines()
    {
        StopAllCoroutines();
    }

    IEnumerator SecondHealthBar()
    {
        while (secondHealthBar.fillAmount > healthBar.fillAmount)
        {
            // A fixed step per frame, so the drain speed depends on frame rate: a drop from 1.0 to
            // 0.8 takes 400 frames.
            secondHealthBar.fillAmount -= 0.0005f;
            yield return null;
        }
        secondHealthBar.fillAmount = healthBar.fillAmount;
        healthBarCoroutine = null;
    }

    public void BossNamePopUp()
    {
        StartCoroutine(RunManager.Instance.GetUIManager().GetPopUpsUI().DisplayPopUp(bossNamePopUp, bossNamePopUpAnim, 0.1f, 2, 2));
    }
}
