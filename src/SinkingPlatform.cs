/*
 * Swaps the base ground for the destructible ground when the boss's heavy smash trigger enters
 * this trigger during the second phase.
 */
using UnityEngine;

public class SinkingPlatform : MonoBehaviour
{
    [SerializeField] private HornedGiant boss;
    [SerializeField] private GameObject baseGround;
    [SerializeField] private GameObject destructibleGround;

    private void OnTriggerEnter(Collider collider)
    {
        if (boss.IsInSecondPhase() && collider == boss.GetHeavySmashCollider()) 
        {
            baseGround.SetActive(false);
            destructibleGround.SetActive(true);
        }
    }
}
