/*
 * Shows a localised prompt over a world object and switches it with canvas group alpha; the
 * billboard follows the assigned owner, or the active player when none is set.
 */
using Dorradex.Managers;
using Localization;
using MoreMountains.Tools;
using UnityEngine;

public class InteractionMessage : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private GameObject owner;
    [SerializeField] private LocalizeTM message;
    [SerializeField] private Billboard billboard;

    private void Start()
    {
        if (owner == null)
        {
            // Falls back to the active player, so RunManager must have one by the time Start runs.
            owner = RunManager.Instance.GetActivePlayer().gameObject;
        }

        billboard.SetOwner(owner);
    }

    public void SetInteractionMessage(bool state, string customMessageKey)
    {
        message.SetLocalizationKey(customMessageKey);

        if (state)
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = 0;
        }
    }
}
