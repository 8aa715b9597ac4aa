/// <summary>
/// When a damage source applies its effect: on entering, or while staying in its trigger.
/// </summary>
public enum EffectType
{
    OnTrigger,
    OnStay
}
