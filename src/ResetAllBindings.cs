/*
 * Clears every binding override in the assigned input asset, then has each listed key binder
 * re-initialise its key and save the result, returning all controls to their defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ResetAllBindings : MonoBehaviour
{
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] List<KeyBinder> keyBinders;
    public void ResetBindings()
    {
        foreach (InputActionMap map in inputActions.actionMaps)
            map.RemoveAllBindingOverrides();

        for (int i = 0; i < keyBinders.Count; i++)
        {
            keyBinders[i].InitRebindKey();
            keyBinders[i].SaveRebind();
        }
    }
}
