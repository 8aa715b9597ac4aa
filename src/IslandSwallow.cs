/*
 * Sinks an island below its resting local position and raises it back, optionally with tentacle
 * animations. Swallow restarts the SwallowIsland coroutine, which only sets targetPos and the
 * moving flag. FixedUpdate does the actual motion by lerping toward targetPos, and once the island
 * is back at the origin it clears swallowed and the coroutine handle. The tentacle intro plays
 * only when the island isn't already swallowed, so a repeat call during a cycle sinks it straight
 * away. IsSwallowed therefore stays true from the first Swallow call until the island has fully
 * risen again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IslandSwallow : MonoBehaviour
{
    private bool swallowed = false;
    private bool moving = false;
    private Vector3 targetPos;
    private Coroutine swallowCoroutine;

    [SerializeField] private bool centerIsland; // Indicator for center tentacles
    [SerializeField] private List<Animator> centerTentacles; // Center tentacles
    [SerializeField] private List<Animator> swallowTentacles; // Tentacles that swallow the island
    [SerializeField] private float swallowSpeed;
    [SerializeField] private float swallowDistance;
    [SerializeField] AudioEntity audioEntity;
    private void FixedUpdate()
    {
        if (moving)
        {
            // A lerp factor of swallowSpeed times the step closes a fixed share of the remaining
            // distance each physics step. With swallowSpeed 5 and a 0.02 s step it closes 10% per
            // step, so the motion eases out.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, swallowSpeed * Time.deltaTime);

            // Arrival is judged on y alone, and the 0.01 tolerance ends what would otherwise be an
            // endless approach.
            if (Mathf.Abs(targetPos.y - transform.localPosition.y) <= 0.01f)
            {
                moving = false;
                if (targetPos == Vector3.zero)
                {
                    swallowed = false;
                    swallowCoroutine = null;
                }
            }
        }
    }

    public void Swallow(float timeSpawn, float duration, float timeHide = 0f)
    {
        if (swallowCoroutine != null)
        {
            StopCoroutine(swallowCoroutine);
        }

        swallowCoroutine = StartCoroutine(SwallowIsland(timeSpawn, duration, timeHide));
    }

    private IEnumerator SwallowIsland(float timeSpawn, float duration, float timeHide)
    {
        if (!swallowed)
        {
            foreach (Animator tentacle in swallowTentacles)
            {
                tentacle.gameObject.SetActive(true);
                tentacle.Play("Swallow");
            }
            yield return new WaitForSeconds(timeSpawn);

            foreach (Animator tentacle in swallowTentacles)
            {
                tentacle.gameObject.SetActive(false);
            }

            if (centerIsland)
            {
                foreach (Animator tentacle in centerTentacles)
                {
                    tentacle.gameObject.SetActive(true);
                    tentacle.Play("Appear");
                }
            }
        }

        swallowed = true;
        moving = true;
        targetPos = new Vector3(0, -swallowDistance, 0);
        audioEntity.Play("islandSwallow");

        yield return new WaitForSeconds(duration);
        audioEntity.Play("islandAppear");

        if (centerIsland)
        {
            foreach (Animator tentacle in centerTentacles)
            {
                tentacle.Play("Hide");
            }
            yield return new WaitForSeconds(timeHide);

            foreach (Animator tentacle in centerTentacles)
            {
                tentacle.gameObject.SetActive(false);
            }
        }

        moving = true;
        targetPos = Vector3.zero;
    }

    public void ForceIslandRecover()
    {
        if (swallowCoroutine != null)
        {
            StartCoroutine(RecoverIsland());
        }
    }

    private IEnumerator RecoverIsland()
    {
        // Waits until the tentacle intro has finished and swallowed is set. Swallow(0, 0, 0) then
        // replaces the running cycle with one that sinks, waits no time and heads straight back to
        // the origin.
        while (!swallowed)
        {
            yield return null;
        }

        Swallow(0, 0, 0);
    }

    public bool IsSwallowed()
    {
        return swallowCoroutine != null;
    }
}
