/*
 * Base for challenge-room handicaps. Awake fetches the event bus and the challenge room list that
 * subclasses index by id, so overrides call base.Awake first.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class RoomHandicap : MonoBehaviour
{
    protected IEventBus eventBus;
    protected List<ChallengeData> challengeData;

    [SerializeField] protected int id;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        challengeData = AppController.Instance.GetStatsManager().GetDataLibrary().challengeRooms;
    }

    public int GetID()
    {
        return id;
    }
}
