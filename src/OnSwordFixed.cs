/*
 * Signals that a sword was fixed, carrying that SwordBehaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnSwordFixed : Dorradex.Managers.Event
{
    public SwordBehaviour Sword;

    public OnSwordFixed(SwordBehaviour sword)
    {
        Sword = sword;
    }
}
