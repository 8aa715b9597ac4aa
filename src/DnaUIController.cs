/*
 * Drives the DNA board screen. It shows and hides a floating panel that describes a hovered
 * piece's skill, and it toggles the piece dispenser and a hint overlay through canvas group alpha.
 * It also hands out family colours and alteration icons by enum index. Enable and Disable switch
 * the screen's interactivity and camera zoom, and for controller players the virtual mouse. Awake
 * subscribes to input-change and piece pick, release and create events, and OnDestroy removes
 * them; picking a piece hides the dispenser, and releasing or creating one shows it again.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DnaUIController : MonoBehaviour
{
    /// <summary>
    /// Hint overlay that EnableSeeTableInfo shows or hides through its alpha.
    /// </summary>
    [SerializeField] private CanvasGroup seeTableInfo;

    [Header("PIECE")]
    [SerializeField] private CanvasGroup dispenser;
    /// <summary>
    /// Indexed by (int)MutationFamily in ShowPieceInfo and GetMutationFamilyColor, so the inspector
    /// order must follow the enum order; familyIcons is indexed the same way.
    /// </summary>
    [SerializeField] protected List<Color> familyColors;
    [SerializeField] protected List<Sprite> familyIcons;
    /// <summary>
    /// Indexed by (int)AlterationFamily in GetAlterationTypeIcon, so the entries must follow the
    /// enum order.
    /// </summary>
    [SerializeField] protected List<Sprite> alterationTypesIcon;

    [Header("INFO PANEL")]
    [SerializeField] private RectTransform infoPanel;
    [SerializeField] private CanvasGroup infoPanelCG;
    [SerializeField] private LocalizeTM skillType;
    [SerializeField] private LocalizeTM skillName;
    [SerializeField] private LocalizeTM skillDesc;
    [SerializeField] private LocalizeTM skillBonus;
    [SerializeField] private Image skillIcon;
    [SerializeField] private GameObject skillFamily;
    [SerializeField] private Image familyGradient;
    [SerializeField] private Image familyIcon;
    [SerializeField] private CanvasGroup alterationPanel;
    [SerializeField] private TextMeshProUGUI alterationCountText;
    /// <summary>
    /// Both lists are indexed by (int)AlterationFamily; ShowPieceInfo deactivates every entry and
    /// then activates only the one for the shown piece.
    /// </summary>
    [SerializeField] protected List<GameObject> alterationTypes;
    [SerializeField] protected List<GameObject> alterationTypesDesc;

    private CanvasGroup canvasGroup;
    private EventManager eventManager;

    private void Awake()
    {
        // Needs a CanvasGroup on the same object; its alpha decides IsEnabled and whether input
        // changes touch the cursor.
        canvasGroup = GetComponent<CanvasGroup>();
        // AppController.Instance must already exist when this Awake runs, because the event
        // manager fetched here is used both for subscribing and later in OnDestroy.
        eventManager = AppController.Instance.GetEventManager();

        eventManager.Subscribe<OnInputChanged>(OnInputChanged);
        eventManager.Subscribe<OnDnaPiecePicked>(OnDnaPiecePicked);
        eventManager.Subscribe<OnDnaPieceReleased>(OnDnaPieceReleased);
        eventManager.Subscribe<OnDnaPieceCreated>(OnDnaPieceCreated);
    }

    private void OnDestroy()
    {
        if (eventManager != null)
        {
            eventManager.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventManager.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventManager.Unsubscribe<OnDnaPiecePicked>(OnDnaPiecePicked);
            eventManager.Unsubscribe<OnDnaPieceReleased>(OnDnaPieceReleased);
            eventManager.Unsubscribe<OnDnaPieceCreated>(OnDnaPieceCreated);
        }
    }

    public void Enable()
    {
        RunManager.Instance.GetUIManager().ForceBlockRaycast(true);
        // The virtual mouse and visible cursor are turned on only for controller players; mouse
        // users keep the hardware pointer.
        if (AppController.Instance.GetInputManager().UsingController())
        {
            AppController.Instance.GetInputManager().EnableVirtualMouse();
            AppController.Instance.GetInputManager().SetCursorActive(true);
        }
        // Disable calls Zoom with the first two arguments swapped, which reverses this change.
        RunManager.Instance.GetLevelCamera().Zoom(60f, 0f, 200f);
        // Only interactable changes here; the alpha that IsEnabled reads is left as it is.
        canvasGroup.interactable = true;
    }

    public void Disable()
    {
        if (AppController.Instance.GetInputManager().UsingController())
        {
            RunManager.Instance.GetUIManager().ForceBlockRaycast(false);
            AppController.Instance.GetInputManager().DisableVirtualMouse();
            AppController.Instance.GetInputManager().SetCursorActive(false);
        }
        RunManager.Instance.GetLevelCamera().Zoom(0f, 60f, 200f);
        canvasGroup.interactable = false;
    }

    /// <summary>
    /// Fills in and places the info panel for the given piece; the panel stays visible until
    /// HidePieceInfo sets its alpha back to 0.
    /// </summary>
    public void ShowPieceInfo(DnaPiece piece)
    {
        // Get piece skill
        Skill skill = piece.GetSkill();

        infoPanelCG.alpha = 1;

        // Set correct window position
        float scaleFactor = RunManager.Instance.GetUIManager().GetUICanvas().scaleFactor;
        InputManager im = AppController.Instance.GetInputManager();
        // Controller players steer a virtual cursor, so its position comes from the input manager
        // instead of Input.mousePosition.
        Vector2 mousePos = im.UsingController() ? im.GetCursorPosition() : Input.mousePosition;

        // With the cursor on the left half, the panel starts at the piece and extends right;
        // otherwise it shifts left by its own width. On the lower half it is raised by its height.
        // Sizes are multiplied by the canvas scale factor to get scaled pixels. Example: cursor x
        // 1500 on a 1920 screen, a panel 400 wide and scale 1.5 gives x = -600.
        float x = mousePos.x < Screen.width * 0.5f ? 0 : -infoPanel.sizeDelta.x * scaleFactor;
        float y = mousePos.y < Screen.height * 0.5f ? infoPanel.sizeDelta.y * scaleFactor : 0;
        infoPanel.transform.position = new Vector2(piece.transform.position.x + x, piece.transform.position.y + y);

        // Set Text
        skillName.SetLocalizationKey(skill.GetSkillNameKey());
        skillDesc.SetLocalizationKey(skill.GetDescriptionKey());
        // Must come after the description key is set, so that the skill's variables are filled
        // into the new text.
        skill.SetVariablesToLocalizeText(skillDesc);

        // Set Image
        Sprite icon = skill.GetIcon();
        // A skill without an icon hides the image instead of showing an empty sprite.
        skillIcon.enabled = icon != null;
        if (skillIcon.enabled)
        {
            skillIcon.sprite = icon;
        }

        // All alteration icons and descriptions are reset first, so the one shown for a previous
        // alteration piece does not stay visible.
        foreach (GameObject icons in alterationTypes)
        {
            icons.SetActive(false);
        }

        foreach (GameObject icons in alterationTypesDesc)
        {
            icons.SetActive(false);
        }

        // Mutation skills show the family block with its colour and icon; alteration skills hide
        // it and show the alteration panel instead.
        if (skill.GetSkillType() != SkillType.Alteration)
        {
            // Set type
            skillType.SetLocalizationKey("dnaProgress_type_mutation");

            // Set Gradient
            skillFamily.SetActive(true);
            alterationPanel.gameObject.SetActive(false);
            // The family enum value serves directly as the index into familyColors and
            // familyIcons.
            int familyId = (int)skill.GetMutationFamily();
            familyGradient.color = familyColors[familyId];
            familyIcon.sprite = familyIcons[familyId];
        }
        else
        {
            // Set type
            skillType.SetLocalizationKey("dnaProgress_type_alteration");

            // Set Bonus
            skillBonus.SetLocalizationKey(skill.GetBonusKey());

            // Enable Alteration panel
            skillFamily.SetActive(false);
            alterationPanel.gameObject.SetActive(true);
            // Shows the piece's close-piece count followed by a tinted "/5"; 3 close pieces reads
            // "3/5". The colour tag is not closed, so it runs to the end of the string.
            alterationCountText.text = piece.GetClosePiecesCount().ToString() + "<color=#FFB700>/5";

            alterationTypes[(int)skill.GetAlterationFamily()].SetActive(true);
            alterationTypesDesc[(int)skill.GetAlterationFamily()].SetActive(true);
        }
    }

    public void HidePieceInfo()
    {
        infoPanelCG.alpha = 0;
    }

    // If player has no pieces on hand, remove dispenser
    public void EnableDispenser(bool enable)
    {
        // Only the alpha changes; interactable and blocksRaycasts keep whatever they were set to.
        dispenser.alpha = enable ? 1 : 0;
    }

    public Color GetMutationFamilyColor(MutationFamily family)
    {
        // None maps to white without an index lookup, so a piece with no family can be passed
        // safely to this lookup; other values index familyColors.
        return family != MutationFamily.None ? familyColors[(int)family] : Color.white;
    }

    public Sprite GetAlterationTypeIcon(AlterationFamily altFamily)
    {
        return alterationTypesIcon[(int)altFamily];
    }

    public void EnableSeeTableInfo(bool state)
    {
        seeTableInfo.alpha = state ? 1 : 0;
    }

    public bool IsEnabled()
    {
        // Visibility is judged by the root group's alpha, not by interactable, which is what
        // Enable and Disable change.
        return canvasGroup.alpha > 0;
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        // Acts only while the screen is visible: the cursor is turned on, and the virtual mouse is
        // turned on for a controller and off for mouse and keyboard.
        if (canvasGroup.alpha > 0)
        {
            AppController.Instance.GetInputManager().SetCursorActive(true);

            if (eventData.IsController())
            {
                AppController.Instance.GetInputManager().EnableVirtualMouse();
            }
            else
            {
                AppController.Instance.GetInputManager().DisableVirtualMouse();
            }
        }
    }

    private void OnDnaPiecePicked(OnDnaPiecePicked eventData)
    {
        // The dispenser hides while a piece is held; the released and created handlers below show
        // it again.
        EnableDispenser(false);
    }

    private void OnDnaPieceReleased(OnDnaPieceReleased eventData)
    {
        EnableDispenser(true);
    }

    private void OnDnaPieceCreated(OnDnaPieceCreated eventData)
    {
        EnableDispenser(true);
    }
}
