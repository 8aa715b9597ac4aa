using System;

/// <summary>
/// Line of a DialogTrigger's dialog: shown as a dialog element (sentence key, portrait, answers).
/// </summary>
[Serializable]
public class Sentence : DialogElement
{
}
