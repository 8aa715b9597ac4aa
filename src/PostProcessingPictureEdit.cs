using UnityEngine;

/// <summary>
/// Picture-mode editor panel: DevKeys opens it when picture mode starts and closes it when it ends.
/// </summary>
public class PostProcessingPictureEdit : MonoBehaviour
{
    [SerializeField] private CanvasGroup editorCanvas;

    public void InitializePPEditor()
    {
        SetCanvas(true);
    }

    public void DesinitializePPEditor()
    {
        SetCanvas(false);
    }

    private void SetCanvas(bool state)
    {
        editorCanvas.alpha = state ? 1f : 0f;
        editorCanvas.interactable = state;
        editorCanvas.blocksRaycasts = state;
    }
}
