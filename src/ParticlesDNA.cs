using Dorradex.Managers;
using UnityEngine;

/// <summary>
/// DNA samples effect: after bursting out at the reward it flies, speeding up, into the active
/// player and stops its particles there.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticlesDNA : MonoBehaviour
{
    [SerializeField] private float burstTime = 0.6f;
    [SerializeField] private float startSpeed = 4f;
    [SerializeField] private float acceleration = 30f;
    [SerializeField] private float arriveDistance = 0.5f;

    private bool flying;
    private float waitTimer;
    private float speed;

    /// <summary>
    /// Starts a new flight; the pooled effect has just been placed at the reward and played.
    /// </summary>
    public void Activate()
    {
        flying = true;
        waitTimer = burstTime;
        speed = startSpeed;
    }

    private void Update()
    {
        if (!flying)
        {
            return;
        }
        if (waitTimer > 0f)
        {
            waitTimer -= Time.deltaTime;
            return;
        }

        PlayerBehaviour player = RunManager.Instance != null ? RunManager.Instance.GetActivePlayer() : null;
        if (player == null)
        {
            Finish();
            return;
        }

        Vector3 target = player.transform.position;
        speed += acceleration * Time.deltaTime;
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if (Vector3.Distance(transform.position, target) <= arriveDistance)
        {
            Finish();
        }
    }

    private void Finish()
    {
        flying = false;
        GetComponent<ParticleSystem>().Stop();
    }
}
