using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picture-mode editor: while open, its sliders drive the camera's field of view and the scene
/// light's intensity; closing it puts the original values back.
/// </summary>
public class PostProcessingPictureEdit : MonoBehaviour
{
    [SerializeField] private CanvasGroup editorCanvas;
    [SerializeField] private Camera targetCamera;
    [SerializeField] private Slider fieldOfViewSlider;
    [SerializeField] private Light sceneLight;
    [SerializeField] private Slider exposureSlider;

    private bool editing;
    private float originalFieldOfView;
    private float originalIntensity;

    private void Update()
    {
        if (!editing)
        {
            return;
        }
        if (targetCamera != null && fieldOfViewSlider != null)
        {
            targetCamera.fieldOfView = fieldOfViewSlider.value;
        }
        if (sceneLight != null && exposureSlider != null)
        {
            sceneLight.intensity = exposureSlider.value;
        }
    }

    public void InitializePPEditor()
    {
        // The sliders start from the current look, so opening the editor changes nothing by itself.
        if (targetCamera != null)
        {
            originalFieldOfView = targetCamera.fieldOfView;
            if (fieldOfViewSlider != null)
            {
                fieldOfViewSlider.value = originalFieldOfView;
            }
        }
        if (sceneLight != null)
        {
            originalIntensity = sceneLight.intensity;
            if (exposureSlider != null)
            {
                exposureSlider.value = originalIntensity;
            }
        }
        SetCanvas(true);
        editing = true;
    }

    public void DesinitializePPEditor()
    {
        if (!editing)
        {
            return;
        }
        editing = false;
        if (targetCamera != null)
        {
            targetCamera.fieldOfView = originalFieldOfView;
        }
        if (sceneLight != null)
        {
            sceneLight.intensity = originalIntensity;
        }
        SetCanvas(false);
    }

    private void SetCanvas(bool state)
    {
        if (editorCanvas != null)
        {
            editorCanvas.alpha = state ? 1f : 0f;
            editorCanvas.interactable = state;
            editorCanvas.blocksRaycasts = state;
        }
    }
}
