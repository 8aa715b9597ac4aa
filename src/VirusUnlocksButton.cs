/*
 * One button per mutation family on the death menu, used to spend virus samples on that family's
 * unlock. InitButton fetches the family's unlock record and hides the button once the unlock is
 * complete. Each press spends one sample and raises progress, and it grants the reward when
 * progress reaches the price. It then writes the record into the save data and saves. Awake must
 * run before InitButton, because Awake caches the unlocks progression.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Dorradex.Managers;

public class VirusUnlocksButton : MonoBehaviour
{
    private UnlocksProgression progression;
    private VirusUnlock virusUnlock;
    [SerializeField]
    private DeathUIController deathMenu;
    [SerializeField]
    private MutationFamily family;
    [SerializeField]
    private TextMeshProUGUI quantity;
    [SerializeField]
    private Image progressBar;
    [SerializeField]
    private Button button;

    void Awake()
    {
        progression = AppController.Instance.GetProgressionManager().GetUnlocks();
    }

    public void InitButton()
    {
        virusUnlock = progression.GetVirusUnlock(family);
        if (!progression.IsVirusUnlockCompleted(family))
        {
            UpdateVirusUnlockInfo();
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    public void SpendVirusSample()
    {
        // When the spend fails, nothing below runs, so progress, the save file and the continue
        // button are left untouched.
        if (AppController.Instance.GetProgressionManager().UseVirusSamples(1))
        {
            virusUnlock.progress++;
            UpdateVirusUnlockInfo();
            // The equality check matches only the press that makes progress exactly equal to the
            // price.
            if (virusUnlock.progress == progression.GetVirusUnlockPrice(family))
            {
                deathMenu.EnableUnlocksSkillAcquiredScreen(progression.GetVirusUnlockReward(family));
                // A true result keeps the button and refreshes it against the price now reported;
                // false hides the button.
                if (progression.UnlockVirusUnlock(family))
                {
                    UpdateVirusUnlockInfo();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            VirusUnlock[] virusUnlocks = AppController.Instance.GetProgressionManager().GetDataToSave().virusUnlocks;
            // Every saved entry with the same unlockType is replaced by this record before the
            // game is saved.
            for (int i = 0; i < virusUnlocks.Length; i++)
            {
                if (virusUnlocks[i].unlockType == virusUnlock.unlockType)
                {
                    virusUnlocks[i] = virusUnlock;
                }
            }
            AppController.Instance.GetProgressionManager().SaveGame();

            // The continue button appears once no samples remain or every unlock is complete.
            if (AppController.Instance.GetProgressionManager().GetVirusSamples() == 0 || progression.IsAllVirusUnlockCompleted())
            {
                deathMenu.EnableUnlocksContinueButton(true);
            }
        }
    }

    private void UpdateVirusUnlockInfo()
    {
        deathMenu.UpdateVirusUnlocksTexts();
        // The progress number is wrapped in a rich-text color tag, giving for example "[ 3 / 5 ]"
        // with the 3 tinted.
        quantity.text = string.Format("[ <color=#1CFFA3>{0}</color> / {1} ]", virusUnlock.progress, progression.GetVirusUnlockPrice(family));
        // Casting to float avoids integer division, so progress 3 of price 5 gives 0.6 instead of
        // 0.
        progressBar.fillAmount = (float)virusUnlock.progress / (float)progression.GetVirusUnlockPrice(family);
    }

    public GameObject GetButton()
    {
        return button.gameObject;
    }

    public Button GetButtonComponent()
    {
        return button;
    }
}
