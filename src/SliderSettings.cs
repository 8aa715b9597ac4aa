/*
 * Sets a UI slider's range and starting value from serialized fields, and copies the slider's
 * value into a text label whenever ChangeValue is called.
 */
using Dorradex.Managers;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class SliderSettings : MonoBehaviour
{
    [Header("SETTINGS OWNER")]
    [SerializeField] private SettingsMenu settings;

    [Header("SLIDER SPECIFICS")]
    [SerializeField] private int id;
    [SerializeField] private float initialValue;
    [SerializeField] private float maxValue;
    [SerializeField] private float minValue;
    [SerializeField] private Slider slider;

    [Header("UI")]
    [SerializeField] private Text valueText;

    private float oldValue;
    private float currentValue;

    void Awake()
    {
        slider.maxValue = maxValue;
        slider.minValue = minValue;
        // Set after the bounds, so Unity's Slider clamps the starting value into the new range.
        slider.value = initialValue;
    }

    public void ChangeValue()
    {
        valueText.text = slider.value.ToString();
    }
}
