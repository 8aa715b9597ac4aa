/*
 * Fades an enemy's materials in and out by driving a dissolve shader value between 0 and 1. With
 * spawnWithDissolve, enabling the object starts it fully dissolved and counts down, telling the
 * owner when the spawn fade finishes. Dissolve(true) counts back up and deactivates the object at
 * 1. Update only steps the effect while a fade is still in progress.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class EnemyVisualEffects : MonoBehaviour
{
    private EnemyBehaviour owner;
    private float currentDissolveAmount;
    private bool hiding;

    [SerializeField] private Renderer[] mainMaterial;

    [Header("SPAWN")]
    [SerializeField] private bool spawnWithDissolve = true;
    [SerializeField] private float dissolveDuration = 1;
    
    [Header("FEEDBACKS")]
    [SerializeField] private MMFeedbacks hitEffect;
    private void Awake()
    {
        owner = gameObject.GetComponent<EnemyBehaviour>();       
    }
    private void OnEnable()
    {
        if(spawnWithDissolve)
        {
            ResetDissolveEffect();
            // Reset writes 0 to the materials, and Dissolve(false) then sets the value to 1, so
            // the next frame shows the body almost fully dissolved and starting to fade in.
            Dissolve(false);
            owner.Spawn();
        }
    }
    void Update()
    {
        if ((!hiding && spawnWithDissolve && currentDissolveAmount > 0) || (hiding && currentDissolveAmount < 1))
        {
            CheckDissolveEffect();
        }
    }
    public void ActivateHitEffect()
    {
        if (gameObject.activeSelf && hitEffect != null)
        {
            hitEffect.PlayFeedbacks();
        }
    }
    /// <summary>
    /// A duration of 0 keeps the previous dissolveDuration; any other value replaces it for all
    /// later fades too.
    /// </summary>
    public void Dissolve(bool hide, float duration = 0)
    {
        hiding = hide;
        currentDissolveAmount =  hide ? 0 : 1;
        dissolveDuration = duration == 0 ? dissolveDuration : duration;
    }
    private void CheckDissolveEffect()
    {
        if(hiding)
        {
            // Each step is frame time divided by duration; with a duration of 1 at 60 fps, each
            // frame moves the value by about 0.017.
            currentDissolveAmount += Time.deltaTime / dissolveDuration;
        }
        else
        {
            currentDissolveAmount -= Time.deltaTime / dissolveDuration;
        }

        for (int i = 0; i < mainMaterial.Length; i++)
        {
            for (int j = 0; j < mainMaterial[i].materials.Length; j++)
            {
                mainMaterial[i].materials[j].SetFloat("Vector1_36FDF479", currentDissolveAmount);
            }
        }
        
        if (currentDissolveAmount <= 0 && spawnWithDissolve)
        {
            owner.EndSpawn();
        }
           
        if(hiding && currentDissolveAmount >= 1)
        {
            gameObject.SetActive(false);
        }
    }
    private void ResetDissolveEffect()
    {
        hiding = true;
        currentDissolveAmount = 0;
        for (int i = 0; i < mainMaterial.Length; i++)
        {
            for (int j = 0; j < mainMaterial[i].materials.Length; j++)
            {
                mainMaterial[i].materials[j].SetFloat("Vector1_36FDF479", currentDissolveAmount);
            }
        }
    }
}
