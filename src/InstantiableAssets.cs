/*
 * A room variant: one asset prefab plus the trap prefabs that go with it.
 */
using System;
using UnityEngine;

[Serializable]
public class InstantiableAssets {
    public GameObject assets;
    public GameObject[] traps;
}
