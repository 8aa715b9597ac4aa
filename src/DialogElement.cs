using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One sentence of a dialog, with an optional portrait to show and the answers offered after it.
/// </summary>
[Serializable]
public class DialogElement
{
    public string sentenceKey;
    public Sprite replaceImage;
    public List<Answer> decisions = new List<Answer>();
}
