using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hub display models of one character, one per costume.
/// </summary>
[Serializable]
public class CharacterModels
{
    public List<GameObject> costumes = new List<GameObject>();
}
