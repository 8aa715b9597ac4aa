/*
 * Receives animation events by method name and forwards each one to its HornedGiant, so attack
 * effects fire on the frames where the clips place the events. Renaming a method here breaks those
 * event bindings.
 */
using UnityEngine;

public class HornedGiantAnimationEvents : MonoBehaviour
{
	[SerializeField] private HornedGiant owner;

	public void EndAttackEvent()
	{
		owner.EndAttack();
	}

	public void ShootWaveEvent()
	{
		owner.BulletWave();
	}

	public void LeftArmSmashEvent()
	{
		owner.LeftArmSmash();
	}

	public void RightArmSmashEvent()
	{
		owner.RightArmSmash();
	}

	public void SpikeRiseEvent()
	{
		owner.SpikeRise();
	}

	public void SpawnWallEvent()
	{
		owner.SpawnShootingWall();
	}

	public void HoldHeavySmashEvent()
	{
		owner.HeavySmashHold();
	}

	public void HeavySmashEvent()
	{
		owner.HeavySmashCollision();
	}

	public void EndSpawnEvent()
	{
		owner.EndSpawn();
	}

	public void EndSecondPhaseEvent()
	{
		// The rotating spikes are switched on before EndSpawn is called.
		owner.SpawnRotatingSpikes();
		owner.EndSpawn();
	}

	public void SpawnRingEvent()
	{
		owner.SpawnRing();
	}

	public void BlockPlayerEvent()
	{
		owner.BlockPlayer();
	}

	public void DisableEnemy()
	{
		owner.DisableEntity();
	}
}
