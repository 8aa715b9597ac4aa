/*
 * Spins a set of rays at a speed reduced by an unlocked percentage. It turns on as many of the
 * extra rays as the rays setting asks for, and switches every ray off when waves finish.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class RotatingRayTrap : MonoBehaviour
{
    private IEventBus eventBus;

    [SerializeField] private float rotationSpeed = 50f;
    [SerializeField, Range(1, 4)] private int rays = 1;

    [Header("REF")]
    [SerializeField] private List<GameObject> raysList;
    [SerializeField] private CFX_AutoRotate rotationRoot;

    private void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);

        // With rotationSpeed 50 and a 20 percent reduction, the spin rate around Y is 50 - 50 * 20
        // / 100 = 40.
        float speed = rotationSpeed - rotationSpeed * AppController.Instance.GetProgressionManager().GetUnlocks().GetLaserTrapSpeedReduction() / 100;
        rotationRoot.rotation = new Vector3(0, speed, 0);

        // Element 0 is never activated here, so the first ray relies on its scene state. raysList
        // needs at least as many entries as rays.
        if (rays >= 2) raysList[1].SetActive(true);
        if (rays >= 3) raysList[2].SetActive(true);
        if (rays >= 4) raysList[3].SetActive(true);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        foreach (GameObject ray in raysList)
        {
            ray.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        }
    }
}
