using Dorradex.Managers;

/// <summary>
/// Carries no data; receiving it is the whole signal.
/// </summary>
public class DestroyAllBullets : Event
{
    //Event that causes the death of all bullets
}
