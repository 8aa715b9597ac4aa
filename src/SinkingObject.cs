/*
 * Moves an object up and down between its original height and drainedPositionHeigh, switching
 * direction every idleDuration seconds. It plays a sound at each switch when an AudioEntity is
 * present. Drain and Fill call each other in a loop and only set targetPos. FixedUpdate lerps
 * toward that target until the object is within 0.01 in y.
 */
using System.Collections;
using UnityEngine;

public class SinkingObject : MonoBehaviour
{
    [SerializeField] private bool forceUp = false;
    [SerializeField] private float fillSpeed = 1.0f;
    [SerializeField] private float idleDuration = 5f;
    [SerializeField] private float drainedPositionHeigh = -1.5f;
    private float filledPositionHeigh;
    private Vector3 targetPos;
    private Vector3 origin;
    private bool idle = true;

    private AudioEntity audioEntity;

    private void Awake()
    {
        origin = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        filledPositionHeigh = transform.localPosition.y;

        if (TryGetComponent<AudioEntity>(out var audio))
        {
            audioEntity = audio;
            audioEntity.InitializeEntityAudioPackage();
        }
    }

    private void OnEnable()
    {
        // Random.Range(0, 2) on ints returns 0 or 1, so without forceUp half of all enables start
        // low and rise first. The rest start at the original height and sink first.
        if (!forceUp && Random.Range(0, 2) != 0)
        {
            transform.localPosition = new Vector3(origin.x, drainedPositionHeigh, origin.z);
            StartCoroutine(Fill());
        }
        else
        {
            StartCoroutine(Drain());
        }
    }

    private IEnumerator Drain()
    {
        idle = false;
        if (audioEntity != null) audioEntity.Play("sinkRock");

        targetPos = new Vector3(origin.x, drainedPositionHeigh, origin.z);
        yield return new WaitForSeconds(idleDuration);
        StartCoroutine(Fill());
    }

    private IEnumerator Fill()
    {
        idle = false;
        if (audioEntity != null) audioEntity.Play("emergeRock");

        targetPos = new Vector3(origin.x, filledPositionHeigh, origin.z);
        yield return new WaitForSeconds(idleDuration);
        StartCoroutine(Drain());
    }

    /// <summary>
    /// Resetting to origin here means every enable begins from the position captured in Awake.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        idle = true;
        transform.localPosition = origin;
    }

    private void FixedUpdate()
    {
        if (!idle)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, fillSpeed * Time.deltaTime);

            if (Mathf.Abs(targetPos.y - transform.localPosition.y) <= 0.01f) idle = true;
        }
    }
}
