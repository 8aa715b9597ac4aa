using System;
using System.Collections.Generic;

/// <summary>
/// Run of dialog elements shown one after another.
/// </summary>
[Serializable]
public class DialogBlock
{
    public List<DialogElement> dialogElements = new List<DialogElement>();
}
