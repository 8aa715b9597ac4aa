/*
 * Base class for faded UI screens. Awake caches the input manager and the CanvasGroup, and the
 * virtual methods fade that group with 1 to show it and 0 to hide it over a duration that defaults
 * to 0.3 s. A subclass that overrides Awake must call base.Awake, or both fields stay null.
 */
using UnityEngine;
using Dorradex.Managers;

public class UIScreen : MonoBehaviour
{
    protected InputManager input;
    protected CanvasGroup canvasGroup;

    protected virtual void Awake()
    {
        input = AppController.Instance.GetInputManager();
        canvasGroup = GetComponent<CanvasGroup>();
    }
    public virtual void EnableScreen(float duration = 0.3f)
    {
        AppController.Instance.FadeScreen(canvasGroup, 1f, duration, 0f, true);
    }

    public virtual void DisableScreen(float duration = 0.3f)
    {
        AppController.Instance.FadeScreen(canvasGroup, 0f, duration, 0f, true);
    }

    public CanvasGroup GetCanvasGroup()
    {
        return canvasGroup;
    }
}
