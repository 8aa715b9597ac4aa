/*
 * Signals a cutscene start; ArenaRoomController publishes it before its fade.
 */
using Dorradex.Managers;

public class OnCutsceneStarted : Event
{
    public OnCutsceneStarted()
    {

    }
}
