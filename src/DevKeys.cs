/*
 * Debug hotkeys for testing. On each frame with a new key press, Update finds the first held
 * KeyCode and, while activate is true, maps it to a cheat: spawning reward prefabs at the player,
 * granting currencies, killing enemies or the player, god mode, fullscreen, cycling the language
 * or toggling UI visibility. A skill dropdown lets a tester pick an unlocked skill id, which
 * CreateSkill turns into a DNA piece of the remembered skillType. Picture mode freezes time, swaps
 * the game UI for its own canvas, switches input maps and tells the camera and the post-processing
 * editor. Screenshots are taken through public button callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;
using MoreMountains.Feedbacks;

public class DevKeys : MonoBehaviour
{
    /// <summary>
    /// Every KeyCode value is cached once, so Update can scan them without calling Enum.GetValues
    /// each frame.
    /// </summary>
    private readonly Array keyCodes = Enum.GetValues(typeof(KeyCode));

    private bool pictureModeOn;
    /// <summary>
    /// Position in the four-language cycle used by ToggleLanguage; it starts at 0, so the first
    /// press selects Spanish.
    /// </summary>
    private int language;
    /// <summary>
    /// Local copy of the god-mode state, because SetPlayerGodeMode only writes the player's flag
    /// and never reads it back.
    /// </summary>
    private bool godMode;
    /// <summary>
    /// Category remembered for the open skill dropdown and passed to the DNA piece by CreateSkill;
    /// a second skill key press resets it to None.
    /// </summary>
    private SkillType skillType = SkillType.None;

    /// <summary>
    /// Master switch for every hotkey below; it can also be read and set at runtime through
    /// DevKeysEnabled and SetDevKeys.
    /// </summary>
    [SerializeField] private bool activate;

    [Header("REWARDS")]
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private GameObject health;
    [SerializeField] private GameObject dna;
    [SerializeField] private GameObject cells;
    [SerializeField] private GameObject virus;

    [Header("PICTURE MODE")]
    [SerializeField] private CanvasGroup pictureModeCanvas;
    [SerializeField] private PostProcessingPictureEdit postProcessingPictureEdit;

    private void Start()
    {
        if (AppController.Instance.IsReleaseBuild())
        {
            // Only the flag is cleared and the component stays enabled, so SetDevKeys can still
            // turn the hotkeys back on.
            activate = false;
        }
    }

    private void Update()
    {
        if (Input.anyKeyDown)
        {
            // A is not one of the mapped keys, so if the scan finds no held key, nothing fires.
            KeyCode key = KeyCode.A;
            // Enum order settles ties: with several keys held, the one earliest in KeyCode order
            // wins, which can be a key held from before rather than the one just pressed.
            foreach (KeyCode keyCode in keyCodes)
            {
                if (Input.GetKey(keyCode))
                {
                    key = keyCode;
                    break;
                }
            }

            if (activate)
            {
                if (key == KeyCode.Alpha1)
                {
                    DeployReward(health);
                }
                else if (key == KeyCode.Alpha2)
                {
                    DeployReward(dna);
                }
                else if (key == KeyCode.Alpha3)
                {
                    DeployReward(cells);
                }
                else if (key == KeyCode.Alpha4)
                {
                    CreateSkillButtons(SkillType.Neutral);
                }
                else if (key == KeyCode.Alpha5)
                {
                    CreateSkillButtons(SkillType.Alteration);
                }
                else if (key == KeyCode.Alpha6)
                {
                    CreateSkillButtons(SkillType.Stat);
                }
                else if (key == KeyCode.Alpha7)
                {
                    GetDNA();
                }
                else if (key == KeyCode.Alpha8)
                {
                    // Alpha8 adds 1000 cells straight to progression, while Alpha3 spawns a cells
                    // pickup that still has to be collected.
                    AppController.Instance.GetProgressionManager().EarnCells(1000);
                }
                else if (key == KeyCode.Alpha9)
                {
                    DeployReward(virus);
                }
                else if (key == KeyCode.K)
                {
                    KillAllEnemies();
                }
                else if (key == KeyCode.M)
                {
                    KillPlayer();
                }
                else if (key == KeyCode.P)
                {
                    ToggleFullScreen();
                }
                else if (key == KeyCode.G)
                {
                    SetPlayerGodeMode();
                }
                else if (key == KeyCode.L)
                {
                    ToggleLanguage();
                }
                else if (key == KeyCode.O)
                {
                    EnableUiCanvas();
                }
                else if (key == KeyCode.R)
                {
                    PictureMode();
                }
                else if (key == KeyCode.Escape)
                {
                    // Escape only ever leaves picture mode; it never enters it.
                    DisablePictureMode();
                }
            }
        }
    }

    #region Misc 
    private void EnableUiCanvas()
    {
        if (pictureModeOn)
        {
            // In picture mode, O hides or shows the picture-mode canvas instead of the game UI.
            // Any alpha other than exactly 1 counts as hidden and is set to 1.
            pictureModeCanvas.alpha = pictureModeCanvas.alpha == 1 ? 0 : 1;
            return;
        }
        CanvasGroup canvasGroup = RunManager.Instance.GetUIManager().GetUICanvas().GetComponent<CanvasGroup>();
        canvasGroup.alpha = canvasGroup.alpha == 1 ? 0 : 1;
    }

    private void ToggleLanguage()
    {
        // Cycles 0, 1, 2, 3 and back to 0: at 3 the next value, 4, exceeds 3 and wraps to 0.
        language = language + 1 <= 3 ? language + 1 : 0;
        switch (language)
        {
            case 0:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.English);
                break;
            case 1:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Spanish);
                break;
            case 2:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Russian);
                break;
            case 3:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Chinese);
                break;
        }
    }

    private void SetPlayerGodeMode()
    {
        // The negated flag is sent first and then stored, so the local copy and the player stay in
        // step; the first G press sends true.
        RunManager.Instance.GetActivePlayer().SetGodMode(!godMode);
        godMode = !godMode;
    }

    private void ToggleFullScreen()
    {
        Screen.fullScreen = !Screen.fullScreen;
    }

    private void KillAllEnemies()
    {
        WorldManager.Instance.GetWaveManager().KillActiveEnemies();
    }
    #endregion
    #region Rewards

    private void DeployReward(GameObject reward)
    {
        // Spawns the prefab at the player's current position with no rotation and no parent, so it
        // stays where it was dropped.
        Instantiate(reward, RunManager.Instance.GetActivePlayer().transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Any skill key toggles the dropdown: when it is hidden, a press fills it; when it is shown, a
    /// press hides it, whatever the category. The first option is the category name, followed by
    /// each unlocked id as text. Example: Stat with ids 4 and 9 gives the options Stat, 4, 9.
    /// </summary>
    private void CreateSkillButtons(SkillType skillType)
    {
        if (!dropdown.gameObject.activeInHierarchy) // Create drop down with DNA options only when it's not active.
        {
            dropdown.ClearOptions();
            dropdown.gameObject.SetActive(true);
            this.skillType = skillType;
            List<int> unlockedSkills = AppController.Instance.GetProgressionManager().GetUnlockedSkills(skillType);
            List<string> list = new List<string>();
            list.Add(skillType.ToString());
            for (int i = 0; i < unlockedSkills.Count; i++)
            {
                list.Add(unlockedSkills[i].ToString());
            }
            dropdown.AddOptions(list);
            dropdown.RefreshShownValue();
        }
        else
        {
            dropdown.gameObject.SetActive(false);
            this.skillType = SkillType.None;
        }
    }

    /* Calls from SkillsDropdown button */
    public void CreateSkill()
    {
        // Reads the visible caption, so the selected option must be one of the numeric ids; the
        // leading category-name option makes int.Parse throw.
        int id = int.Parse(dropdown.GetComponent<TMP_Dropdown>().captionText.text);
        DnaManager.Instance.CreateDnaPiece(id, skillType);
        dropdown.gameObject.SetActive(false);
    }
    #endregion 
    #region Player Controls

    private void KillPlayer()
    {
        RunManager.Instance.GetActivePlayer().ForceKillPlayer();
    }

    private void GetDNA()
    {
        AppController.Instance.GetProgressionManager().EarnDNA(5000);
        AppController.Instance.GetProgressionManager().EarnVirusSamples(3000);
    }
    #endregion 
    #region Picture Mode

    private void DisablePictureMode()
    {
        if (pictureModeOn)
        {
            PictureMode();
        }
    }

    /// <summary>
    /// Toggles picture mode as a single switch: every step flips its matching state, so calls must
    /// alternate. That is why Escape goes through DisablePictureMode.
    /// </summary>
    private void PictureMode()
    {
        CanvasGroup bgPictureModeCanvas = RunManager.Instance.GetUIManager().GetUICanvas().GetComponent<CanvasGroup>();
        // interactable is flipped on its own rather than set from pictureModeOn, so it matches the
        // mode only while entry and exit both go through this method.
        pictureModeCanvas.interactable = pictureModeCanvas.interactable ? false : true;

        if (pictureModeOn)
        {
            MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 1, 1, false, 1, true); /* Unfreezes time */
            pictureModeOn = false;
            bgPictureModeCanvas.alpha = 1;
            pictureModeCanvas.alpha = 0;
            postProcessingPictureEdit.DesinitializePPEditor();
        }
        else
        {
            MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 0, 1, false, 1, true); /* Freezes time */
            pictureModeOn = true;
            bgPictureModeCanvas.alpha = 0;
            pictureModeCanvas.alpha = 1;
            postProcessingPictureEdit.InitializePPEditor();
        }

        if (pictureModeOn)
        {
            AppController.Instance.GetInputManager().SwitchInputMap("Menu", true);
        }
        else
        {
            AppController.Instance.GetInputManager().SwitchInputMap("Game", true);
        }

        // The camera is told last, once pictureModeOn holds its new value.
        RunManager.Instance.GetLevelCamera().SetPictureMode(pictureModeOn);

    }
    
    public void TakeScreenShoot()
    {
        StartCoroutine(TakeSS());
    }

    /// <summary>
    /// Checks the live Time.timeScale rather than pictureModeOn, so it freezes or unfreezes time
    /// even outside picture mode.
    /// </summary>
    public void ToggleTimePictureMode()
    {
        if (Time.timeScale == 0)
        {
            MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 1, 1, false, 1, true); 
        }
        else
        {
            MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 0, 1, false, 1, true); 
        }
    }

    /// <summary>
    /// Hides the cursor and the picture-mode canvas, waits 0.1 s so a frame can render without
    /// them, saves the capture, waits again, then restores both. Realtime waits matter because time
    /// is frozen in picture mode, and scaled waits would never finish at time scale 0.
    /// </summary>
    private IEnumerator TakeSS()
    {
        AppController.Instance.GetInputManager().SetCursorActive(false);
        pictureModeCanvas.alpha = 0;
        yield return new WaitForSecondsRealtime(0.1f);
        // Slashes, spaces and colons are replaced so the current time can be used in a file name;
        // the exact format follows the system culture.
        string date = DateTime.Now.ToString();
        date = date.Replace("/", "-");
        date = date.Replace(" ", "_");
        date = date.Replace(":", "-");
        // A superSize of 2 renders the capture at twice the screen resolution, saved in the
        // StreamingAssets folder under the data path.
        ScreenCapture.CaptureScreenshot(Application.dataPath + "/StreamingAssets/SS_" + date + ".jpg", 2);
        yield return new WaitForSecondsRealtime(0.1f);
        AppController.Instance.GetInputManager().SetCursorActive(true);
        pictureModeCanvas.alpha = 1;
    }
    #endregion
    #region External calls

    public bool DevKeysEnabled()
    {
        return activate;
    }

    public void SetDevKeys(bool state)
    {
        activate = state;
    }
    #endregion
}
