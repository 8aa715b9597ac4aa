/*
 * Plays the feedback when something on the Player Combat layer enters its trigger or a Damage
 * Source body collides with it. It then ignores both for cooldown seconds until SetReady runs
 * through Invoke. After waves finish it stays off.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UrchinTrap : MonoBehaviour
{
    [SerializeField] private MMFeedbacks feedback;
    [SerializeField] private float cooldown = 4;
    private bool ready = true;
    private bool disabled;

    void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
    }
    
    private void OnWavesFinished(OnWavesFinished eventData)
    {
        disabled = true;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && ready && !disabled)
        {
            feedback.PlayFeedbacks();
            Invoke("SetReady", cooldown);
            // Both paths share the ready flag, so a hit by either one starts a single cooldown.
            ready = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Damage Source") && ready && !disabled)
        {
            feedback.PlayFeedbacks();
            Invoke("SetReady", cooldown);
            ready = false;
        }
    }

    private void SetReady()
    {
        ready = true;
    }
}
