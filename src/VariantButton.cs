using System;

/// <summary>
/// Variant selector of the hub: its button and the description text.
/// </summary>
[Serializable]
public class VariantButton
{
    public UnlockableButton button;
    public Localization.LocalizeTM description;
}
