/*
 * Drives the hub's character selection. The player picks a character, can cycle through unlocked
 * costumes, then picks a variant on a second screen, which starts a run. The chosen character,
 * variant and skin are kept as fields. The model is swapped by activating one costume object at a
 * time, and the header and name come from the character data UI. After a variant is chosen,
 * StartRun waits a second, hands the choices to the app controller, switches input off and loads
 * the run scene. Button and model lists are indexed by enum values, so their order must match
 * CharacterType and CharacterVariant.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HubUICharacterSelection : UIScreen
{
    private CharacterType selectedCharacter;
    private CharacterVariant characterVariant;
    private int selectedSkin;

    private AppController app;
    private ProgressionManager progressionManager;


    [SerializeField] private CharacterDataUI characterData;
    [SerializeField] private CanvasGroup charSelectionCanvasGroup;

    [Header("SCREENS")]
    [SerializeField] private CanvasGroup characterSelection;
    [SerializeField] private CanvasGroup variantSelection;

    [Header("BUTTONS")]
    [SerializeField] private List<UnlockableButton> characterButtons;
    [SerializeField] private List<VariantButton> variantButtons;

    [Header("UI REFERENCES")]
    [SerializeField] private Localization.LocalizeTM nameText;
    [SerializeField] private Image headerGradient;

    [Header("CONTROLLER")]
    [SerializeField] private GameObject firstElement;
    [SerializeField] private GameObject variantsFirstElement;

    [Header("MODELS")]
    [SerializeField] private List<CharacterModels> characterModels;
    private GameObject activeModel;
    int skinCount = 0;

    private void Start()
    {
        app = AppController.Instance;
        progressionManager = app.GetProgressionManager();

        // The button index is cast to CharacterType, so button order must follow the enum.
        for (int i = 0; i < characterButtons.Count; i++)
        {
            characterButtons[i].SetUnlocked(progressionManager.IsCharacterUnlocked((CharacterType)i));
        }
    }

    public override void EnableScreen(float duration)
    {
        base.EnableScreen(duration);

        ShowCharacterSelectionMessage();

        // Shows the default costume and the data of the character kept from the last pick.
        activeModel = characterModels[(int)selectedCharacter].costumes[0];
        activeModel.SetActive(true);
        AppController.Instance.FadeScreen(characterSelection, 1, 0, 0, true);
    }

    public void OpenVariantScreen()
    {
        // Cross-fades over half a second from the character screen to the variant screen.
        AppController.Instance.FadeScreen(characterSelection, 0, .5f, 0);
        AppController.Instance.FadeScreen(variantSelection, 1, .5f, 0);

        ShowVariants();

        if (app.GetInputManager().UsingController())
        {
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(variantsFirstElement);
        }
    }

    public void CloseVariantScreen()
    {
        AppController.Instance.FadeScreen(characterSelection, 1, .5f, 0);
        AppController.Instance.FadeScreen(variantSelection, 0, .5f, 0);

        if (app.GetInputManager().UsingController())
        {
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(firstElement);
        }
    }

    public override void DisableScreen(float duration)
    {
        base.DisableScreen(duration);

        // Clears controller focus so nothing stays selected while the screen is hidden.
        app.GetInputManager().GetEventSystem().SetSelectedGameObject(null);
        if (activeModel != null)
        {
            activeModel.SetActive(false);
        }

        // The character is kept but the skin resets, so reopening shows the last character in
        // costume 0.
        skinCount = 0;
        selectedSkin = 0;
    }

    public void ShowVariants()
    {
        for (int i = 0; i < variantButtons.Count; i++)
        {
            // Variant buttons are indexed by CharacterVariant. Each one is marked locked or
            // unlocked for the current character.
            variantButtons[i].button.SetUnlocked(progressionManager.IsVariantUnlocked(selectedCharacter, (CharacterVariant)i));
            variantButtons[i].description.SetLocalizationKey("characters_" + selectedCharacter.ToString().ToLower() + "_" + ((CharacterVariant)i).ToString().ToLower());
        }
    }

    public void ShowCharacterSelectionMessage()
    {
        SetDataBasedOnCharacter(selectedCharacter);

        if (app.GetInputManager().UsingController())
        {
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(firstElement);
        }
    }

    public void BackToCharSelect()
    {
        AppController.Instance.FadeScreen(characterSelection, 1, .5f, 0);
        AppController.Instance.FadeScreen(variantSelection, 0, .5f, 0);        
    }

    public void SelectVariant(int variant)
    {
        characterVariant = (CharacterVariant)variant;
        AppController.Instance.FadeScreen(variantSelection, 0, .5f, 0);

        // The run starts from the coroutine after its one-second wait, which leaves time for the
        // fade.
        StartCoroutine(StartRun());
    }

    public void SelectCharacter(int characterId)
    {
        // Hides the previous model, shows costume 0 of the new character, and resets the skin.
        if (activeModel != null)
        {
            activeModel.SetActive(false);
        }

        selectedCharacter = (CharacterType)characterId;

        activeModel = characterModels[characterId].costumes[0];
        activeModel.SetActive(true);
        skinCount = 0;
        selectedSkin = 0;

        SetDataBasedOnCharacter(selectedCharacter);
    }

    public void SwitchSkin()
    {
        if (activeModel != null)
        {
            activeModel.SetActive(false);
        }

        // Steps to the next costume and skips locked ones by calling itself again. At the last
        // costume it wraps to costume 0, which is never checked, so the recursion always ends. For
        // example, with three costumes where costume 1 is locked and costume 2 unlocked, a call
        // from 0 tries 1, recurses, and shows 2; the next call wraps back to 0.
        if (skinCount < characterModels[(int)selectedCharacter].costumes.Count - 1)
        {  
            skinCount++;

            if (progressionManager.IsCharacterSkinUnlocked(selectedCharacter, skinCount))
            {
                activeModel = characterModels[(int)selectedCharacter].costumes[skinCount];
            }
            else
            {
                SwitchSkin();
            }
        }
        else
        {
            skinCount = 0;
            activeModel = characterModels[(int)selectedCharacter].costumes[0];
        }

        // After a recursive call this runs again with the same skinCount and model, so the result
        // does not change.
        selectedSkin = skinCount;
        activeModel.SetActive(true);
    }

    private void SetDataBasedOnCharacter(CharacterType type)
    {
        CharacterData data = characterData.GetDataBasedOnCharacterType(type);
        characterData.SetDataBasedOnCharacter(type);
        
        Color32 auxHeaderColor = data.characterColor;
        // Keeps the character colour but sets alpha to 50 of 255, giving a faint header tint.
        auxHeaderColor.a = 50;
        headerGradient.color = auxHeaderColor;

        nameText.SetLocalizationKey(data.characterName);
    }

    #region - CONTROLLER -

    public bool IsEnabled()
    {
        // Any alpha above 0 counts, so the screen reads as enabled while it fades.
        return charSelectionCanvasGroup.alpha > 0;
    }

    public bool IsInVariantScreen()
    {
        return variantSelection.alpha > 0;
    }

    public void SelectFirstElement()
    {
        // Focus goes to the character screen's first element when it is fully shown, otherwise to
        // the variant screen's when that is fully shown. During a fade, neither is selected.
        if (charSelectionCanvasGroup.alpha == 1)
        {
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(firstElement);
        }
        else if(variantSelection.alpha == 1)
        {
            app.GetInputManager().GetEventSystem().SetSelectedGameObject(variantsFirstElement);
        }
    }
    #endregion

    public IEnumerator StartRun()
    {
        yield return new WaitForSeconds(1);

        // The choices are stored before input is switched off and the run scene is loaded.
        app.SetSceneCharacter(selectedCharacter, characterVariant, selectedSkin);

        Dorradex.Managers.AppController.Instance.GetInputManager().SwitchInputMap("None", true);
        Dorradex.Managers.AppController.Instance.GetEventManager().Publish(new OnPlayerSelected());
        Dorradex.Managers.AppController.Instance.Load(Scene.Run, false);
    }
}
