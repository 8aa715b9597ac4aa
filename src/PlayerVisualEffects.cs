/*
 * Animates shader floats on every material of the listed renderers for a dissolve in or out and
 * for a fading hit flash, both stepped in FixedUpdate. SetPlayerDissolveEffect picks the direction
 * and writes the starting value, and ActivatePlayerDissolveEffect then runs the animation at a
 * given speed.
 */
using UnityEngine;
using Dorradex.Managers;

public class PlayerVisualEffects : MonoBehaviour
{
    [SerializeField] private Renderer[] playerMaterial;

    [Range(0, 1f)]
    [SerializeField] private float hitAmount = 1f;
    [Range(0, 1f)]
    [SerializeField] private float dissolveAmount = 1f;
    private bool playerAppearing = true;

    private float currentHitAmount;
    private float playerCurrentDissolveAmount;
    private float playerDissolveSpeed;
    private bool isPlayerDissolving;
    private float negativeFilterValue;

    private void FixedUpdate() {
        CheckDissolve();
        CheckHitEffect();
    }

    public void ActivatePlayerDissolveEffect(float newSpeed = 2f) {
        isPlayerDissolving = true;
        playerDissolveSpeed = newSpeed;
    }

    /// <summary>
    /// Call before ActivatePlayerDissolveEffect: appearing starts at dissolveAmount and counts
    /// down, and disappearing starts at 0 and counts up.
    /// </summary>
    public void SetPlayerDissolveEffect(bool appearing = true) {
        playerAppearing = appearing;
        if(appearing) {
            playerCurrentDissolveAmount = dissolveAmount;
        }else {
            playerCurrentDissolveAmount = 0;
        }
        for(int i = 0; i < playerMaterial.Length; i++) {
            // Renderer.materials returns this renderer's own material instances, so only these
            // renderers change.
            for(int j = 0; j < playerMaterial[i].materials.Length; j++)
                playerMaterial[i].materials[j].SetFloat("Vector1_36FDF479", playerCurrentDissolveAmount);
        }
    }

    private void CheckDissolve() {
        if(isPlayerDissolving) {
            if(playerAppearing) {
                playerCurrentDissolveAmount -= Time.deltaTime * playerDissolveSpeed;
            }else {
                playerCurrentDissolveAmount += Time.deltaTime * playerDissolveSpeed;
            }
            for(int i = 0; i < playerMaterial.Length; i++) {
                for(int j = 0; j < playerMaterial[i].materials.Length; j++)
                    playerMaterial[i].materials[j].SetFloat("Vector1_36FDF479", playerCurrentDissolveAmount);
            }
            // Stops once the value passes its end, so the last value written can overshoot by one
            // step, for example dipping slightly below 0 when appearing.
            if(playerCurrentDissolveAmount < 0f) {
                isPlayerDissolving = false;
            }
            if(!playerAppearing && playerCurrentDissolveAmount > dissolveAmount) {
                isPlayerDissolving = false;
            }
        }
    }

    public void ActivateHitEffect() {
        // Restarts the flash at full strength; at 5 per second, a value of 1 fades out in about
        // 0.2 s.
        currentHitAmount = hitAmount;
    }

    private void CheckHitEffect() {
        if(currentHitAmount > 0f) {
            currentHitAmount -= Time.deltaTime * 5;
            for(int i = 0; i < playerMaterial.Length; i++) {
                for(int j = 0; j < playerMaterial[i].materials.Length; j++)
                    playerMaterial[i].materials[j].SetFloat("Vector1_887A5B2B", currentHitAmount);
            }
        }
    }

    public void BlackScreen() {
        RunManager.Instance.GetEffectManager().SetHitEffect();
    }
}
