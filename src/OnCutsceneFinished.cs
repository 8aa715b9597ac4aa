/*
 * Signals the end of a cutscene; ArenaRoomController publishes it after fading back.
 */
using Dorradex.Managers;

public class OnCutsceneFinished : Event
{
    public OnCutsceneFinished()
    {

    }
}
