/*
 * Shows a "+N" reward popup: it looks up the icon and color for the reward type, moves to the
 * given position, sets the text and plays the feedback. The popup counts as free whenever its
 * first child is inactive.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class RewardQuantityNum : MonoBehaviour
{
    [SerializeField]
    private RewardsLibrary rewardsLib;
    [SerializeField]
    private MMFeedbacks feedback;
    [SerializeField]
    private TextMeshPro quantityText;
    [SerializeField]
    private SpriteRenderer icon;
    public void DisplayRewardQuantity(int quantity, RewardItemType type, Vector3 location)
    {
        RewardData data = rewardsLib.ReturnReward(type);
        transform.position = location;
        icon.sprite = data.icon;
        icon.color = data.color;
        quantityText.text = "+" + quantity.ToString();
        feedback.PlayFeedbacks();
    }

    public bool IsAvailable()
    {
        // Requires at least one child, because GetChild(0) throws otherwise.
        return !transform.GetChild(0).gameObject.activeSelf;
    }

}
