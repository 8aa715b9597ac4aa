/*
 * Signals a purchased DNA unlock, identified by its integer id.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDnaUnlockPurchased : Dorradex.Managers.Event
{
    public int Id;

    public OnDnaUnlockPurchased(int id)
    {
        Id = id;
    }
}
