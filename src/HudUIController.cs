/*
 * Keeps the run HUD in sync with the game. Other code pushes health, poison, revive, cells, skill
 * charge and boss values into it, and FixedUpdate redraws the run timer. Start must run before the
 * update methods are used, because it creates the boss list, picks the active-skill icon and
 * colour for the scene's character, and initialises the three progress bars. Bosses added with
 * AddBossToBar are summed into one shared bar until RemoveBossesFromBar clears them.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

public class HudUIController : MonoBehaviour
{
    [Header("HEALTH BARS")]
    [SerializeField] private MMProgressBar poisonBar;
    [SerializeField] private MMProgressBar healthBar;
    [SerializeField] private Text healthText;
    [SerializeField] private GameObject reviveIcon;

    [Header("SKILLS")]
    [SerializeField] private List<CharacterData> characterDataList;
    [SerializeField] private Image activeSkillIcon;
    [SerializeField] private Image activeSkillBar;

    [Header("OTHER")]
    [SerializeField] private Text cellsText;
    [SerializeField] private Text timerText;

    [Header("BOSS")]
    [SerializeField] private CanvasGroup bossHealthBarCanvas;
    [SerializeField] private MMProgressBar bossHealthBar;

    /// <summary>
    /// Bosses currently feeding the shared bar; the list is created in Start, so AddBossToBar
    /// relies on Start having run.
    /// </summary>
    private List<Boss> bosses;

    private void Start()
    {
        bosses = new List<Boss>();
        SetSkillIconsBasedOnCharacter();
        UpdateCellsText();
        healthBar.Initialization();
        poisonBar.Initialization();
        bossHealthBar.Initialization();
    }

    private void FixedUpdate()
    {
        // The timer text is rebuilt every physics step from RunManager's run timer.
        LevelTimer();
    }

    private void LevelTimer()
    {
        // The run timer is packed as x = hours, y = minutes, z = seconds, and the text is printed
        // in that order.
        Vector3 time = RunManager.Instance.GetRunTimer();

        // Each field is truncated to an int and padded to two digits; the padding test uses the
        // float, so 9.9 minutes gives "09" and 12 hours gives "12".
        string hours = time.x < 10 ? "0" + ((int)time.x).ToString() : ((int)time.x).ToString();
        string minut = time.y < 10 ? "0" + ((int)time.y).ToString() : ((int)time.y).ToString();
        string seconds = time.z < 10 ? "0" + ((int)time.z).ToString() : ((int)time.z).ToString();

        // A zero hours or minutes field is drawn in the dim colour so that non-zero values stand
        // out.
        if (time.x == 0)
        {
            hours = "<color=#3F455C>" + hours + "</color>";
        }

        if (time.y == 0)
        {
            minut = "<color=#3F455C>" + minut + "</color>";
        }

        // At 0 h 3 m 7 s this prints "00 : 03 : 07", with the hours part wrapped in the dim colour
        // tag.
        timerText.text = hours + " : " + minut + " : " + seconds;
    }

    public string GetTimerText()
    {
        // Returns the displayed string, so any rich-text colour tags are included.
        return timerText.text;
    }

    public void UpdateCellsText()
    {
        // The cells value is truncated before display, so 12.9 shows as "12".
        int cells = (int)AppController.Instance.GetProgressionManager().GetCells();
        cellsText.text = cells.ToString();
    }

    public void UpdateReviveIcon(bool newState)
    {
        reviveIcon.SetActive(newState);
    }

    public void UpdateHealthBar(float currHealth, float maxHealth)
    {
        // The bar range is fixed from 0 to maxHealth; the text shows the current value inside a
        // colour tag, then "/" and the maximum, e.g. 80 of 100.
        healthBar.UpdateBar(currHealth, 0f, maxHealth);
        healthText.text = "<color=#ff0d57>" + currHealth.ToString() + "</color>/" + maxHealth.ToString();
    }

    public void UpdatePoisonBar(float currPoison, float maxPoison)
    {
        // Every update reactivates the bar, so DisablePoisonBar hides it only until the next
        // poison update.
        poisonBar.gameObject.SetActive(true);
        poisonBar.UpdateBar(currPoison, 0f, maxPoison);
    }

    public void DisablePoisonBar()
    {
        poisonBar.gameObject.SetActive(false);
    }

    public void AddBossToBar(Boss boss)
    {
        bosses.Add(boss);
        // Adding any boss reveals the bar, and RemoveBossesFromBar is what hides it again.
        bossHealthBarCanvas.alpha = 1f;
    }

    public void RemoveBossesFromBar()
    {
        bosses.Clear();
        bossHealthBarCanvas.alpha = 0f;
    }

    public void UpdateBossHealthBar()
    {
        // Current and maximum health are summed over all tracked bosses so that several bosses
        // share one bar: 300/500 and 100/500 show as 400/1000. With no bosses, both sums stay 0.
        float currBossHealth = 0;
        float maxBossHealth = 0;

        foreach (Boss boss in bosses)
        {
            currBossHealth += boss.GetCurrentHealth();
            maxBossHealth += boss.GetMaxHealth();
        }

        bossHealthBar.UpdateBar(currBossHealth, 0f, maxBossHealth);
    }

    private void SetSkillIconsBasedOnCharacter()
    {
        CharacterType character = AppController.Instance.GetSceneCharacter();

        activeSkillIcon.sprite = characterDataList[(int)character].activeSkillIcon;
        activeSkillBar.color = characterDataList[(int)character].characterColor;
    }

    public void UpdateActiveSkillBar(int currentCharges, int maxCharges)
    {
        UpdateSkillBar(activeSkillIcon, activeSkillBar, currentCharges, maxCharges);
    }

    private void UpdateSkillBar(Image icon, Image bar, float currentCharges, float maxCharges)
    {
        // The fill is the charge ratio; 2 of 4 charges fills half. Charges arrive as ints but are
        // taken as floats here, so the division is not integer division.
        bar.fillAmount = currentCharges / maxCharges;

        // The icon fades to 0.3 alpha while charging and returns to full alpha once the charges
        // reach the maximum; the alpha checks skip reassigning a colour that is already set.
        if (currentCharges < maxCharges && icon.color.a == 1)
        {
            Color newColor = icon.color;
            newColor.a = 0.3f;
            icon.color = newColor;
        }
        else if (currentCharges == maxCharges && icon.color.a < 1)
        {
            Color newColor = activeSkillIcon.color;
            newColor.a = 1;
            icon.color = newColor;
        }
    }
}
