using System;
using UnityEngine;

/// <summary>
/// Definition of one reward type: its prefab, texts and icon.
/// </summary>
[Serializable]
public struct RewardData
{
    public RewardItemType rewardType;
    public GameObject rewardPrefab;
    public string nameKey;
    public string descriptionKey;
    public Sprite icon;
    public Color color;
}
