/*
 * Floating health bar and damage-number display for one enemy. It starts as a child of the enemy,
 * then moves itself under the shared HUD canvas and follows the owner through a Billboard.
 * FixedUpdate mirrors the owner's active state onto the bar and the elite markers. UpdateHud
 * refreshes the bar and shows a pooled damage number.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHud : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private DamageNumber[] damageReceivedNums;
    private EnemyBehaviour owner;
    private bool eliteEnemy;

    [SerializeField] private bool hideHealthBar;
    [SerializeField] private float numOffset;
    [SerializeField] private Billboard billboard;
    [SerializeField] private Slider healthBar;
    [SerializeField] private int numberDamageNums;
    [SerializeField] private GameObject damageNumPrefab;
    [SerializeField] private GameObject eliteAssets;


    private void Awake()
    {
        // This must run before the SetParent below, because the owner is found through the
        // original parent.
        owner = gameObject.transform.parent.GetComponent<EnemyBehaviour>();
        canvasGroup = Dorradex.Managers.RunManager.Instance.GetUIManager().GetHudCanvasGroup();
        billboard.SetOwner(owner.gameObject);
        transform.SetParent(canvasGroup.transform);
        healthBar.maxValue = owner.GetMaxHealth();
        healthBar.value = owner.GetCurrentHealth();
        healthBar.gameObject.SetActive(false);
        eliteAssets.gameObject.SetActive(false);

        // A fixed pool of damage numbers is created up front, and each one stays switched off
        // until used, so an inactive number means a free slot.
        damageReceivedNums = new DamageNumber[numberDamageNums];
        for (int i = 0; i < numberDamageNums; i++)
        {
            GameObject ins = Instantiate(damageNumPrefab);
            ins.SetActive(false);
            damageReceivedNums[i] = ins.GetComponent<DamageNumber>();
            damageReceivedNums[i].SetHeightOffset(numOffset);
        }
    }

    void FixedUpdate()
    {
        if (owner != null)
        {
            if (!hideHealthBar)
            {
                healthBar.gameObject.SetActive(owner.gameObject.activeInHierarchy);
            }
            eliteAssets.SetActive(owner.gameObject.activeInHierarchy && eliteEnemy);
        }
    }

    public void UpdateHud(float damageReceived)
    {
        if (gameObject.activeSelf)
        {
            if(!hideHealthBar)
            {
                healthBar.maxValue = owner.GetMaxHealth();
                healthBar.value = owner.GetCurrentHealth();
            }
            // The first free number is reused; when all numberDamageNums are already on screen,
            // the hit shows no number. The value is truncated, so 12.9 displays as 12.
            if (damageReceived > 0)
            {
                for (int i = 0; i < numberDamageNums; i++)
                {
                    if (!damageReceivedNums[i].gameObject.activeSelf)
                    {
                        damageReceivedNums[i].gameObject.SetActive(true);
                        damageReceivedNums[i].gameObject.transform.position = owner.GetParticlesRoot().position;
                        damageReceivedNums[i].DisplayDamageNum((int)damageReceived);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the bar unless hideHealthBar is set, and records the elite flag that FixedUpdate keeps
    /// applying.
    /// </summary>
    public void Initialize(bool isElite)
    {
        healthBar.gameObject.SetActive(!hideHealthBar);
        eliteEnemy = isElite;
        eliteAssets.SetActive(eliteEnemy);
    }
}
