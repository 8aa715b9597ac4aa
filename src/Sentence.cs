using System;

/// <summary>
/// Entry of a DialogTrigger's dialog list; the code reads no member of it.
/// </summary>
[Serializable]
public class Sentence
{
}
