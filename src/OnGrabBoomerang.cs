/*
 * Signals that a boomerang was grabbed, carrying that boomerang's behaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnGrabBoomerang : Dorradex.Managers.Event
{
    public BoomerangBehaviour Boomerang;

    public OnGrabBoomerang(BoomerangBehaviour boomerang)
    {
        Boomerang = boomerang;
    }
}
