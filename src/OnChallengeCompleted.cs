/*
 * Signals that a challenge was completed, identified by its integer id.
 */
using Dorradex.Managers;

public class OnChallengeCompleted : Event
{
    public int Id;

    public OnChallengeCompleted(int id)
    {
        Id = id;
    }
}
