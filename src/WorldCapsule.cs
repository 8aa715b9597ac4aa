/*
 * Drives the visuals of one world capsule through three states. Enabling opens the capsule,
 * removes the door and shows the bridge. Selecting only plays the closing feedback. Completing
 * puts the door back, removes the bridge and plays the laser and closing feedbacks.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class WorldCapsule : MonoBehaviour
{
    [Header("ELEMENTS")]
    [SerializeField] private GameObject worldFeedback;
    [SerializeField] private GameObject bridge;
    [SerializeField] private GameObject door;
    [SerializeField] private GameObject capsule;

    [Header("FEEDBACKS")]
    [SerializeField] private MMFeedbacks fOpenCapusle;
    [SerializeField] private MMFeedbacks fCloseCapusle;
    [SerializeField] private MMFeedbacks flaserCompleteWorld;

    public void EnableWorld()
    {
        capsule.SetActive(true);
        door.SetActive(false);
        bridge.SetActive(true);
        worldFeedback.SetActive(true);
        fOpenCapusle.PlayFeedbacks();
    }

    public void SelectWorld()
    {
        fCloseCapusle.PlayFeedbacks();
    }

    public void SetAsCompleted()
    {
        door.SetActive(true);
        bridge.SetActive(false);
        // worldFeedback is switched on in both the enabled and the completed states.
        worldFeedback.SetActive(true);
        flaserCompleteWorld.PlayFeedbacks();
        fCloseCapusle.PlayFeedbacks();
    }
}
