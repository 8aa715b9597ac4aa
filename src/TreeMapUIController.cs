/*
 * Drives the tree map screen. Awake subscribes to the world-loaded and run-completed events on the
 * app's event bus and caches the CanvasGroup. Enable and Disable pass that group to the app's fade
 * call, and a world load sets the title's localization key. Once a run completes, both
 * subscriptions are dropped, so later world loads leave the title alone.
 */
using UnityEngine;
using Dorradex.Managers;
using Localization;

public class TreeMapUIController : MonoBehaviour
{
    private IEventBus eventBus;
    private CanvasGroup treeMapCanvas;

    [Header("WORLD NAME")]
    [SerializeField]
    private LocalizeTM worldNameText;

    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        // Enable and Disable use this CanvasGroup, so they must not be called before Awake.
        treeMapCanvas = GetComponent<CanvasGroup>();
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    public void Enable()
    {
        // Uses the same call as Disable with the first two numbers swapped; UIScreen passes its
        // duration in the second slot.
        AppController.Instance.FadeScreen(treeMapCanvas, 1f, 0f, 0f, true);
    }

    public void Disable()
    {
        AppController.Instance.FadeScreen(treeMapCanvas, 0f, 1f, 0f, true);
    }

    #region Event Handlers

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        switch (eventData.WorldLoaded)
        {
            case World.BLOOD:
                // The key goes to the localized text component; FINAL and any world without a case
                // of its own leave the previous title showing.
                worldNameText.SetLocalizationKey("world_blood");
                break;
            case World.POISON:
                worldNameText.SetLocalizationKey("world_toxic");
                break;
            case World.LASER:
                worldNameText.SetLocalizationKey("world_laser");
                break;
            case World.NEST:
                worldNameText.SetLocalizationKey("");
                break;
            case World.DUST:
                worldNameText.SetLocalizationKey("");
                break;
            case World.NO_WORLD:
                worldNameText.SetLocalizationKey("");
                break;
            case World.FINAL:
                break;
            default:
                break;
        }
    }

    private void OnRunCompleted(OnRunCompleted eventData)
    {
        // OnDestroy later unsubscribes these same handlers a second time.
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    #endregion

}
