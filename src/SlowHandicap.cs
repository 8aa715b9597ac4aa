/*
 * Slows the active player in Awake by the first challenge variable, truncated to int, and removes
 * that slow by its returned id when waves finish. The player must already exist when this object
 * wakes.
 */
using Dorradex.Managers;

public class SlowHandicap : RoomHandicap
{
    private int speedDecrement;
    private int slowId;

    protected override void Awake()
    {
        base.Awake();

        speedDecrement = (int)challengeData[id].variables[0];
        slowId = RunManager.Instance.GetActivePlayer().GetAlteredStates().ApplySlow(speedDecrement, 0f);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    protected void OnWavesFinished(OnWavesFinished eventData)
    {
        RunManager.Instance.GetActivePlayer().GetAlteredStates().RemoveSlow(slowId);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }
}
