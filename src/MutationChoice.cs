/*
 * Shows one selectable mutation card for a DNA piece. InitializeMutationChoice fills in the name,
 * description, icon, family color, slot connections and special badge, then shows and animates the
 * card; Desinitialize hides it and takes it out of the layout. Hovering toggles the select
 * message, and a pointer press asks DnaManager to create the piece. While the "Menu" input map is
 * active, pressing ShowTable hides an initialized card and releasing it shows the card again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Dorradex.Managers;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Localization;

public class MutationChoice : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private LayoutElement layout;
    [SerializeField]
    private CanvasGroup canvasGroup;

    [Header("TEXTS ASSETS")]
    [SerializeField]
    private LocalizeTM mutationName;
    [SerializeField]
    private LocalizeTM mutationDesc;

    [Header("VISUAL ASSETS")]
    [SerializeField]
    private Image mutationIcon;
    [SerializeField]
    private CanvasGroup selectMessage = null;
    [SerializeField]
    private CanvasGroup specialAssets = null;
    [SerializeField]
    private CanvasGroup[] connections = null;

    [Header("COLOR ASSETS")]
    [SerializeField]
    private Image[] coloringAssets = null;

    DnaPiece piece;

    Animator anim;

    /// <summary>
    /// Gates the ShowTable handlers so a card that is not in use is never shown again when the key
    /// is released.
    /// </summary>
    bool initialized = false;

    private void Awake() {
        AppController.Instance.GetEventManager().Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }

    private void Start() {
        anim = GetComponent<Animator>();
    }

    private void OnDestroy() {
        // Skips cleanup when AppController is already gone during teardown.
        if(AppController.Instance == null) return;
        // Removing handlers that were never added leaves the events unchanged.
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").started -= HideMutation;
        AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").canceled -= ShowMutation;
        AppController.Instance.GetEventManager().Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
    }

    /// <summary>
    /// anim is set in Start, so the card must have started before this call.
    /// </summary>
    public void InitializeMutationChoice(DnaPiece newPiece) {
        DnaUIController dnaUI = RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI();
        dnaUI.EnableSeeTableInfo(true);
        initialized = true;
        
        piece = newPiece;
        Skill skill = piece.GetSkill();

        mutationName.SetLocalizationKey(skill.GetSkillNameKey());
        mutationDesc.SetLocalizationKey(skill.GetDescriptionKey());
        skill.SetVariablesToLocalizeText(mutationDesc);
        mutationIcon.sprite = skill.GetIcon();

        Color color = dnaUI.GetMutationFamilyColor(skill.GetMutationFamily());
        
        foreach(Image coloringAsset in coloringAssets) {
            // Each asset keeps its own alpha and takes only the family's RGB; an image at 0.4
            // alpha stays at 0.4.
            color.a = coloringAsset.color.a;
            coloringAsset.color = color;
        }

        List<GameObject> slots = piece.GetSlots();
        for(int i = 0; i < connections.Length; i++) {
            connections[i].alpha = (slots[i].activeSelf) ? 1f : 0f;
        }

        specialAssets.alpha = (skill.GetMutationFamily() == MutationFamily.Special) ? 1f : 0f;
        // Desinitialize sets ignoreLayout so hidden cards take no space; clearing it puts the card
        // back in the layout.
        layout.ignoreLayout = false;
        Show();
        // Restarts the Enable state from its beginning on the default layer.
        anim.Play("Enable", -1, 0f);
    }

    public void Desinitialize() {
        initialized = false;
        layout.ignoreLayout = true;
        RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI().EnableSeeTableInfo(false);
        Hide();
    }

    /// <summary>
    /// Show and Hide differ only in the target value, 1 or 0.
    /// </summary>
    private void Show() {
        AppController.Instance.FadeScreen(canvasGroup, 1f, 0f, 0f, true);
    }

    private void Hide() {
        AppController.Instance.FadeScreen(canvasGroup, 0f, 0f, 0f, true);
    }

    #region MOUSE_INTERACTIONS
    public void OnPointerEnter(PointerEventData pointerEventData) {
        selectMessage.alpha = 1f;
    }

    public void OnPointerExit(PointerEventData pointerEventData) {
        selectMessage.alpha = 0f;
    }

    public void OnPointerDown(PointerEventData eventData) {
        DnaManager.Instance.CreateDnaPiece(piece);
    }
    #endregion

    private void OnInputMapSwitched(OnInputMapSwitched eventData) {
        // Handlers are attached only while the "Menu" map is active and detached on any other
        // switch.
        if(eventData.NewInputMap == "Menu") {
            AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").started += HideMutation;
            AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").canceled += ShowMutation;
        } else {
            AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").started -= HideMutation;
            AppController.Instance.GetInputManager().GetInputMap("Menu").FindAction("ShowTable").canceled -= ShowMutation;
        }
    }

    private void HideMutation(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
        // Hides on press start and shows on release, only while the card is initialized.
        if(!obj.started || !initialized) return;
        Hide();
    }

    private void ShowMutation(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
        if(!obj.canceled || !initialized) return;
        Show();
    }
}
