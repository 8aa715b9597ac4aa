/*
 * Shows the key or button prompt for one input interaction, switching between keyboard and
 * controller visuals. Start caches the input manager, subscribes to input-type and rebind events,
 * then draws once. OnDestroy unsubscribes from both events. The prompt is redrawn on any
 * input-type change, on a rebind of its own interaction, or when a new interaction is assigned.
 * Visibility is controlled separately through the canvas group's alpha.
 */
using Dorradex.Managers;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/**
*   Class attached into WorldSpaceHelper prefab that shows the key needed for an interaction
*   depending on the input binded to the keyboard or other input
*/
public class UIShowKey : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start; UpdateImage reads it, so redraws depend on Start having run first.
    /// </summary>
    InputManager input;

    [SerializeField]
    private InputInteraction interaction;

    #region UI Variables
    [Header("UI")]
    [SerializeField] CanvasGroup canvas;
    [SerializeField] TextMeshProUGUI keyUItext;
    [SerializeField] Image textImage;
    [SerializeField] Image controllerImage;
    [Header("CONTROLLER SPECIFICS")]
    [SerializeField] bool rightJoystick;
    #endregion


    
    void Awake()
    {
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnInputChanged>(OnInputChanged);
        AppController.Instance.GetEventManager().Unsubscribe<OnKeyRebinded>(OnKeyRebinded);
    }

    void Start()
    {
        input = AppController.Instance.GetInputManager();

        AppController.Instance.GetEventManager().Subscribe<OnInputChanged>(OnInputChanged);
        AppController.Instance.GetEventManager().Subscribe<OnKeyRebinded>(OnKeyRebinded);

        UpdateImage();
    }


    public void SetCanvas(bool state)
    {
        // Hides by full transparency only; the objects stay active.
        canvas.alpha = state ? 1 : 0;
    }

    /**
    *  Updates the image depending on the input type and the rebind key 
    */
    private void UpdateImage()
    {
        if (input.UsingController())
        {
            textImage.gameObject.SetActive(false);
            controllerImage.gameObject.SetActive(true);

            // Checked in order: the right-joystick flag, then movement interactions (left stick),
            // then the interaction's own controller sprite.
            if (rightJoystick)
            {
                controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetRightJoystickSprite();
            }
            else if (IsMovement())
            {
                controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetLeftJoystickSprite();
            }
            else
            {
                controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetSpriteDependingOnInputType(interaction, true);
            }
        }
        else
        {
            controllerImage.gameObject.SetActive(false);
            // Only this branch updates keyUItext; the controller branch leaves the text unchanged.
            textImage.gameObject.SetActive(true);
            textImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetSpriteDependingOnInputType(interaction, false);
            keyUItext.text = AppController.Instance.GetInputManager().GetInputUI().GetButtonDependingOnInputType(interaction, false);
        }
    }

    #region Event functions

    public void SetNewInteraction(InputInteraction interaction)
    {
        this.interaction = interaction;
        UpdateImage();
    }

    private void OnInputChanged(OnInputChanged eventData) 
    {
        UpdateImage();
    }

    private void OnKeyRebinded(OnKeyRebinded eventData)
    {
        // Rebinds of other interactions are ignored.
        if (eventData.Interaction == interaction)
        {
            UpdateImage();
        }
    }
    #endregion

    private bool IsMovement()
    {
        return interaction == InputInteraction.MovementAnalogic || interaction == InputInteraction.MoveDown
            || interaction == InputInteraction.MoveRight || interaction == InputInteraction.MoveLeft;
    }
}
