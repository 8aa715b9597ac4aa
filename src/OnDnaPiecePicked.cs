/*
 * Signals that a DNA piece was picked; it carries no data.
 */
using Dorradex.Managers;

public class OnDnaPiecePicked : Event
{
    public OnDnaPiecePicked()
    {

    }
}
