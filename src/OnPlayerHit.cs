/*
 * Reports a player hit; EffectManager reads the player's current health for low-HP feedback.
 */
using Dorradex.Managers;

public class OnPlayerHit : Event
{
    public PlayerBehaviour Player;
    public DamageSource DamageSource;


    public OnPlayerHit(PlayerBehaviour player, DamageSource damageSource)
    {
        Player = player;
        DamageSource = damageSource;
    }
}
