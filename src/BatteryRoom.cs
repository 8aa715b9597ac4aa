/*
 * Hides the roof while a collider on the Player layer is inside this object's trigger and shows it
 * again when it leaves. The object also holds a subscription to quest-item-picked events from
 * Awake until OnDestroy.
 */
using Dorradex.Managers;
using System;
using UnityEngine;

public class BatteryRoom : MonoBehaviour
{
    [Header("QUEST")]
    [SerializeField] private GameObject questPrefab;

    [Header("CAVE")]
    [SerializeField] private GameObject roof;

    private void Awake()
    {
        AppController.Instance.GetEventManager().Subscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    private void OnQuestItemPicked(OnQuestItemPicked eventData)
    {

    }

    private void OnTriggerEnter(Collider collider)
    {
        // The layer is looked up by name on every call; if no layer has that name, NameToLayer
        // returns -1 and nothing matches.
        if(collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            roof.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            roof.SetActive(true);
        }
    }
}
