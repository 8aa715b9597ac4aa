/*
 * Signals that a run started; the event carries no data at all.
 */
using Dorradex.Managers;

public class OnRunStarted : Event
{
}
