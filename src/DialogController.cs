/*
 * Runs a branching, localized conversation in a coroutine that walks a dialog asset block by
 * block, showing one element at a time. Elements without decisions advance on any key or on
 * Continue; elements with decisions show answer buttons and wait for ButtonPressed. The coroutine
 * and the button callbacks share keyPressed, nextBlockID and conversationCompleted, which is how a
 * choice in the UI steers the loop. While a dialog runs, the player is stopped and its hitbox
 * disabled. Events are published when the dialog starts, when an answer is chosen and when it
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Dorradex.Managers;
using UnityEngine.EventSystems;
using Localization;


public class DialogController : MonoBehaviour
{
    private IEventBus eventBus;
    private bool displayingDialog;
    /// <summary>
    /// Set by Continue, by a key press or by a chosen answer; the display coroutine polls it each
    /// frame to move on.
    /// </summary>
    private bool keyPressed;
    private bool conversationCompleted;
    private DialogElement currentDialogElement;
    private DialogSO currentDialog;

    [Header("DIALOG ELEMENTS")]
    [SerializeField] private LocalizeTM sentence;
    [SerializeField] private Image character;
    [SerializeField] private CanvasGroup dialogCG;
    [SerializeField] private LocalizeTM pressKeyText;
    [SerializeField] private List<DialogButton> buttons;

    /// <summary>
    /// Index into dialogBlocks of the block shown next; 0 at the start, then set by the chosen
    /// answer.
    /// </summary>
    private int nextBlockID;

    [Header("DIALOG SPECIFICS")]
    [SerializeField] private float messageDuration;

    [Header("CHARACTER SPRITES")]
    [SerializeField] private Sprite eradicatorSprite;

    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
    }

    private void Start()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].DesinitializeButton();
        }
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    public void StartDialog(DialogSO dialog)
    {
        eventBus.Publish(new OnDialogTriggered());
        StartCoroutine(DisplayDialog(dialog));
    }

    IEnumerator DisplayDialog(DialogSO dialog)
    {
        currentDialog = dialog;
        displayingDialog = true;
        RunManager.Instance.GetActivePlayer().StopMovement();
        RunManager.Instance.GetActivePlayer().GetHitBox().enabled = false;
        nextBlockID = 0;
        conversationCompleted = false;
        // The outer loop repeats while answers lead to further blocks; a block that ends without
        // decisions finishes the conversation after its last element.
        while (!conversationCompleted)
        {
            List<DialogElement> newElements = dialog.dialogBlocks[nextBlockID].dialogElements;

            for (int i = 0; i < newElements.Count; i++)
            {
                currentDialogElement = newElements[i];
                sentence.SetLocalizationKey(newElements[i].sentenceKey);

                if (currentDialogElement.replaceImage != null)
                {
                    character.sprite = currentDialogElement.replaceImage;
                }
                else
                {
                    character.sprite = dialog.characterImage;
                }

                AppController.Instance.FadeScreen(dialogCG, 1, 0.2f);
                yield return new WaitForSeconds(messageDuration);
                // Reset after the message delay, so input given while the line fades in does not
                // skip it.
                keyPressed = false;

                if (newElements[i].decisions.Count > 0)
                {
                    ActivateButtons(newElements[i].decisions);
                    while (!keyPressed)
                    {
                        yield return null;
                    }
                }
                else
                {
                    while (!keyPressed)
                    {
                        // Input.anyKeyDown is true only on the frame a key goes down, so a key
                        // already held does not advance the line.
                        keyPressed = Input.anyKeyDown;
                        yield return null;
                    }

                    if (i == newElements.Count - 1)
                    {
                        conversationCompleted = true;
                    }
                }

                pressKeyText.gameObject.SetActive(false);
                AppController.Instance.FadeScreen(dialogCG, 0, 0.2f);
                keyPressed = false; 
            }
        }

        RunManager.Instance.GetActivePlayer().GetHitBox().enabled = true;
        displayingDialog = false;
        eventBus.Publish(new OnDialogFinished(dialog));
    }

    public void ButtonPressed(int id)
    {
        // id is the decision index given to InitializeButton in ActivateButtons, so it maps
        // straight back to currentDialogElement.decisions.
        int nextID = currentDialogElement.decisions[id].nextBlockID;
        QuestItemType requiredItem = currentDialogElement.decisions[id].itemRequired;
        if (requiredItem != QuestItemType.None && currentDialogElement.decisions[id].removeItem)
        {
            AppController.Instance.GetProgressionManager().RemoveItem(requiredItem);
        }
        
        // -1 ends the conversation; any other value becomes the block that DisplayDialog's outer
        // loop shows next.
        if (nextID == -1)
        {
            conversationCompleted = true;
        }
        nextBlockID = nextID;
        keyPressed = true;
        eventBus.Publish(new OnAnswerChosen(currentDialogElement.decisions[id]));

        DeactivateButtons();
    }

    private void ActivateButtons(List<Answer> newDecision)
    {
        for (int i = 0; i < newDecision.Count; i++)
        {
            bool showButton = false;
            if (newDecision[i].itemRequired == QuestItemType.None)
            {
                showButton = true;
            }
            else if (AppController.Instance.GetProgressionManager().PlayerHasItem(newDecision[i].itemRequired))
            {
                showButton = true;
            }

            // Button slots match decision indices, so an answer whose required item the player
            // lacks leaves its slot hidden; buttons needs at least as many entries as the longest
            // decision list.
            if (showButton)
            {
                buttons[i].gameObject.SetActive(true);
                buttons[i].InitializeButton(i, newDecision[i].answerKey);
            }
        }

        if (AppController.Instance.GetInputManager().UsingController())
        {
            SelectFirstButton();
        }
    }

    private void DeactivateButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].DesinitializeButton();
        }
        keyPressed = true;
    }

    private void SelectFirstButton()
    {
        EventSystem system = AppController.Instance.GetInputManager().GetEventSystem();
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].gameObject.activeSelf)
            {
                system.SetSelectedGameObject(buttons[i].GetButton().gameObject);
                break;
            }
        }
    }

    #region Dialog Navigation Methods

    public void Continue()
    {
        keyPressed = true;
    }

    public void SelectButton(Button selectedButton)
    {
        EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
        selectedButton.OnSelect(null);
    }

    public bool IsDisplaying()
    {
        return displayingDialog;
    }
    #endregion

    #region Event Subscriptions
    private void OnInputChanged(OnInputChanged eventData)
    {
        if (eventData.IsController())
        {
            // Switching to a controller mid-dialog reselects the first visible answer so
            // navigation has a starting point.
            if (displayingDialog)
            {
                SelectFirstButton();
            }
        }
    }
    #endregion
}
