/*
 * Swaps between locked and unlocked looks: true shows the unlocked art, hides the locked art and
 * makes the button clickable, and false does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockableButton : MonoBehaviour
{
    [SerializeField]
    private GameObject unlockedAssets;
    [SerializeField]
    private GameObject lockedAssets;
    [SerializeField]
    private Button button;

    public void SetUnlocked(bool state)
    {
        unlockedAssets.SetActive(state);
        lockedAssets.SetActive(!state);
        button.interactable = state;
    }
    void Start()
    {

    }

    void Update()
    {

    }
}
