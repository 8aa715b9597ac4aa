/*
 * While enabled, a loop plays Appear or Hide on every assigned animator and flips the state after
 * a random wait between changeMinTime and changeMaxTime. startsHidden decides the first state on
 * each enable. When waves finish, the loop stops and the spikes are hidden.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class SpikeBlockTrap : MonoBehaviour
{
    private bool hide;
    [SerializeField] private float changeMinTime = 4;
    [SerializeField] private float changeMaxTime = 4;
    [SerializeField] private Animator[] anims;
    [SerializeField] private bool startsHidden = false;

    private void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnEnable()
    {
        hide = startsHidden;
        StartCoroutine(ExecuteTrap());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        StopAllCoroutines();
        ForceHide();
    }

    private IEnumerator ExecuteTrap()
    {
        while (true)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                if (anims[i] != null)
                {
                    if (hide) anims[i].Play("Hide", -1, 0);
                    else anims[i].Play("Appear", -1, 0);
                }
            }
            // hide holds the state to play next, so after an Appear it is true.
            hide = !hide;
            yield return new WaitForSeconds(Random.Range(changeMinTime, changeMaxTime));
        }
    }

    public void ForceHide()
    {
        // This is true only when the last loop step played Appear, so Hide is played only while
        // the spikes are out.
        if (hide)
        {
            for (int i = 0; i < anims.Length; i++)
            {
                if (anims[i] != null)
                {
                    anims[i].Play("Hide", -1, 0);
                }
            }
        }
    }
}
