/*
 * Makes the attached Light flicker by setting its intensity to a random value in the min–max range
 * every blinkSpeed seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlinkingLight : MonoBehaviour
{
    Light myLight;
    public float minIntensity = 1f;
    public float maxIntensity = 7f;
    public float blinkSpeed = 0.1f;

    void Awake()
    {
        myLight = GetComponent<Light>();
        StartCoroutine(Flash());
    }

    public IEnumerator Flash()
    {
        yield return new WaitForSeconds(blinkSpeed);
        myLight.intensity = Random.Range(minIntensity, maxIntensity);
        // Each run starts a new copy of itself before it ends, so the flicker keeps repeating
        // while the object stays active.
        StartCoroutine(Flash());
    }
}
