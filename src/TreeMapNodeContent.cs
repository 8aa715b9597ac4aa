/*
 * Holds Inspector references to a map node's visual parts, which TreeMapNode recolours, toggles
 * and hands out through its getters.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class TreeMapNodeContent : MonoBehaviour
{
    [SerializeField] public SpriteRenderer background;
    [SerializeField] public SpriteRenderer icon;
    [SerializeField] public SpriteRenderer border;
    [SerializeField] public GameObject rewardRoot;
    [SerializeField] public ParticleSystem selectedPS;
    [SerializeField] public MMFeedbacks availableFeedback;
}
