/*
 * Lets an extra collider serve as a hitbox for its owner enemy. On each damage-source collision
 * event naming this collider with a player source, it forwards the damage to the owner and plays
 * the owner's hit particles and effect.
 */
using Dorradex.Managers;
using UnityEngine;

public class AdditionalEnemyHitbox : MonoBehaviour
{
    private IEventBus eventBus;
    private Collider hitBox;

    [SerializeField] EnemyBehaviour owner;

    void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);

        hitBox = GetComponent<Collider>();
    }

    void OnDestroy()
    {
        // Pairs with the subscription made in Awake.
        eventBus.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
    }

    protected virtual void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        DamageSource dS = eventData.DamageSource;

        if (eventData.EnemyHitbox == hitBox && dS.GetSource() == Source.Player)
        {
            owner.ReceiveDamage(dS);
            owner.GetHitParticleSystem().Play();
            owner.GetVisualEffects().ActivateHitEffect();
        }
    }
}
