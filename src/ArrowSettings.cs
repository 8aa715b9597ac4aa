/*
 * Drives one stepper-style option: left and right arrows move an index through a list of state
 * strings, the label shows the current string, and the owning SettingsMenu receives the index with
 * this object's id, saves it under "setting_" plus the id and applies it. With autoSave off, arrow
 * clicks only change the label until something calls ApplySetting. An OnVideoSettingsClosed event
 * then restores the saved index.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowSettings : MonoBehaviour
{
    private IEventBus eventBus;

    [Header("SETTINGS OWNER")]
    [SerializeField] private SettingsMenu settings;

    [Header("ARROWS SPECIFICS")]
    [SerializeField] private int id;
    [SerializeField] private List<string> states;
    [SerializeField] private int currentState = 0;
    [SerializeField] private bool autoSave = true;

    [Header("UI")]
    [SerializeField] private bool localized;
    [SerializeField] private LocalizeTM currentStateText;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnVideoSettingsClosed>(OnVideoSettingsClosed);

        // Reading with the serialized index as fallback and writing it straight back makes sure
        // the key exists, which the read without a default in OnVideoSettingsClosed relies on.
        currentState = PlayerPrefs.GetInt("setting_" + id.ToString(), currentState);
        PlayerPrefs.SetInt("setting_" + id.ToString(), currentState);
        ApplySetting();
        UpdateCurrentStateText();
    }
    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnVideoSettingsClosed>(OnVideoSettingsClosed);
    }

    public void RightArrowClicked()
    {
        // The index is clamped and does not wrap: with three states, index 2 stays at 2.
        if(currentState < states.Count - 1)
        {
            currentState++;
            if (autoSave)
            {
                ApplySetting();
            }
            UpdateCurrentStateText();
        }
    }
    public void LeftArrowClicked()
    {
        if (currentState > 0)
        {
            currentState--;
            if (autoSave)
            {
                ApplySetting();
            }
            UpdateCurrentStateText();
        }
    }
    void UpdateCurrentStateText()
    {
        if(localized)
        {
            currentStateText.SetLocalizationKey(states[currentState]);
        }
        else
        {
            currentStateText.OverrideText(states[currentState]);
        }
    }

    void OnVideoSettingsClosed(OnVideoSettingsClosed eventData)
    {
        if (!autoSave)
        {
            // Discards clicks that were never applied by reloading the last saved index.
            currentState = PlayerPrefs.GetInt("setting_" + id.ToString());
            UpdateCurrentStateText();
        }
    }

    public void ApplySetting()
    {
        settings.ActivateSettingByValue(id, currentState);
    }
}
