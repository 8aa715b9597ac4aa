/*
 * Repeatedly picks maxSinkingIslands random islands, lowers them to sinkingDepth and holds them
 * there for sinkIdleTime. It then raises them to y 0 and, after surfaceIdleTime and the end of the
 * rise, starts again with a fresh pick. The coroutine only sets targetPos and moving, while
 * FixedUpdate moves the current set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SinkingIslands : MonoBehaviour
{
    [SerializeField] private bool sinkOnStart = true;
    [SerializeField] private bool repeatSink = true;
    [SerializeField] private int maxSinkingIslands = 2;
    [SerializeField] private float sinkingSpeed = 1;
    [SerializeField] private float sinkingDepth = -0.8f;
    [SerializeField] private float sinkIdleTime = 4.0f;
    [SerializeField] private float surfaceIdleTime = 2.0f;

    [SerializeField] private List<Transform> islands;
    private List<Transform> currentSinkingIslands;
    private Vector3 targetPos;
    private bool moving;

    private void Start()
    {
        currentSinkingIslands = new List<Transform>();
        if (sinkOnStart) Sink();
    }

    public void Sink()
    {
        StartCoroutine(SinkIslands());
    }

    private IEnumerator SinkIslands()
    {
        currentSinkingIslands.Clear();
        islands.Shuffle();

        // maxSinkingIslands must not exceed the number of islands, or the index goes out of range.
        for (int i = 0; i < maxSinkingIslands; i++) currentSinkingIslands.Add(islands[i]);

        // x and z are 0 as well, so the lerp also drives each island to its parent's local origin
        // in x and z.
        targetPos = new Vector3(0, sinkingDepth, 0);
        moving = true;
        // The idle time is counted from the start of the descent, so it includes the time spent
        // moving.
        yield return new WaitForSeconds(sinkIdleTime);

        if (repeatSink)
        {
            targetPos = new Vector3(0, 0, 0);
            moving = true;
            yield return new WaitForSeconds(surfaceIdleTime);
            yield return new WaitUntil(() => !moving || currentSinkingIslands.Count == 0);

            // Restarts the cycle from a new coroutine. A new set is chosen after surfaceIdleTime
            // once the previous set has finished rising.
            Sink();
        }
    }

    private void FixedUpdate()
    {
        if (moving)
        {
            for (int i = 0; i < currentSinkingIslands.Count; i++)
            {
                currentSinkingIslands[i].transform.localPosition = Vector3.Lerp(currentSinkingIslands[i].transform.localPosition, targetPos, sinkingSpeed * Time.deltaTime);

                // Arrival is judged on the last island of the set alone, and clearing moving stops
                // all of them at once.
                if (i == currentSinkingIslands.Count - 1)
                {
                    if (Mathf.Abs(targetPos.y - currentSinkingIslands[i].transform.localPosition.y) <= 0.01f)
                    {
                        moving = false;
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
}
