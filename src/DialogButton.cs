/*
 * An answer button for dialogs. It shows or hides itself by switching its CanvasGroup and
 * LayoutElement, and it passes presses to the DialogController with the id it was given.
 * Components are fetched in Awake, so both set-up methods need Awake to have run first.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class DialogButton : MonoBehaviour
{
    [SerializeField] private DialogController dialogController;

    private CanvasGroup canvas;
    private LayoutElement layout;
    private Button button;
    private LocalizeTM text;

    public int id;

    private void Awake()
    {
        layout = GetComponent<LayoutElement>();
        canvas = GetComponent<CanvasGroup>();
        button = GetComponent<Button>();
        text = GetComponentInChildren<LocalizeTM>();
    }

    public void InitializeButton(int id, string textKey)
    {
        // Clearing ignoreLayout puts the button back into its layout group.
        layout.ignoreLayout = false;
        canvas.alpha = 1f;
        canvas.blocksRaycasts = true;
        canvas.interactable = true;
        this.id = id;
        text.SetLocalizationKey(textKey);
    }

    public void DesinitializeButton()
    {
        layout.ignoreLayout = true;
        canvas.alpha = 0f;
        canvas.blocksRaycasts = false;
        canvas.interactable = false;
        // InitializeButton does not reactivate the GameObject, so the caller has to reactivate it
        // before reuse.
        gameObject.SetActive(false);
    }

    public void ButtonPressed()
    {
        dialogController.ButtonPressed(id);
    }

    public Button GetButton()
    {
        return button;
    }
}
