/*
 * When the player enters the trigger, the trap plays an alert, a hit sound 0.2 s later and the
 * spike animation. It disables the trigger until the animation's clip length has passed, so one
 * entry fires once. After waves finish it ignores entries.
 */
using UnityEngine;
using Dorradex.Managers;

public class SpikesTrap : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private BoxCollider trigger;
    [SerializeField] private AreaBehaviour damageSource;
    private bool disabled;
    private AudioEntity audioEntity;

    private void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
        audioEntity = GetComponent<AudioEntity>();

        // Damage is 10 minus the unlocked percentage of 10: a 30 percent reduction gives 10 - 10 *
        // 30 * 0.01 = 7.
        damageSource.SetDamage(10 - 10 * AppController.Instance.GetProgressionManager().GetUnlocks().GetSpikesDamageReduction() * 0.01f);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        disabled = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!disabled && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            trigger.enabled = false;
            audioEntity.Play("spikesAlert");
            Invoke("PlaySpikesSound", 0.2f);
            SpawnSpikes();
        }
    }

    private void SpawnSpikes()
    {
        anim.Play("SpikesAppear", -1, 0);
        Invoke("SpikesFinished", anim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
    }

    private void SpikesFinished()
    {
        trigger.enabled = true;
    }

    private void PlaySpikesSound()
    {
        audioEntity.Play("spikesHit");
    }
}
