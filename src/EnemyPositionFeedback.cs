/*
 * Shows direction indicators around the active player that point at enemies farther away than
 * distToDetect. A fixed set of indicator objects is created once and parented to the player. While
 * waves run, a coroutine refreshes the indicators every timeToUpdate seconds. Indicators appear
 * when the wave is small, or when no enemy has come close for a while, and all are hidden when
 * waves finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class EnemyPositionFeedback : MonoBehaviour
{
    [SerializeField] private GameObject prefab; // semi transparent bullet object with custom material
    [SerializeField] private float timeToDetect;
    [SerializeField] private float distToDetect; // optimization of detecting system
    [SerializeField] private int maxEnemiesToDetect;
    [SerializeField] private float timeToUpdate;

    private EventManager eventManager;
    private List<GameObject> feedbacks;
    private float enemySeenTimer;
    private int maxFeedbacks = 15;
    private void Start()
    {
        feedbacks = new List<GameObject>();
        eventManager = AppController.Instance.GetEventManager();
        // Indicator i always points at enemy i of the wave list, so enemies past index
        // maxFeedbacks - 1 never get one.
        for (int i = 0; i < maxFeedbacks; i++)
        {
            GameObject spawnedBullet = Instantiate(prefab, gameObject.transform);
            spawnedBullet.SetActive(false);
            feedbacks.Add(spawnedBullet);
        }
        eventManager.Subscribe<OnWavesStarted>(OnWavesStarted);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);

        transform.SetParent(RunManager.Instance.GetActivePlayer().transform);
    }
    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnWavesStarted>(OnWavesStarted);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }
    private void OnWavesStarted(OnWavesStarted eventData)
    {
        StartCoroutine(UpdateFeedbacks());
    }
    private void OnWavesFinished(OnWavesFinished eventData)
    {
        StopAllCoroutines();
        DeactivateFeedbacks();
    }
    private IEnumerator UpdateFeedbacks()
    {
        while (true)
        {
            yield return new WaitForSeconds(timeToUpdate);
            PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
            List<EnemyBehaviour> enemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
            DeactivateFeedbacks();

            for (int i = 0; i < enemies.Count; i++)
            {

                float dist = (enemies[i].GetPosition() - player.GetPosition()).magnitude;
                // Any close enemy restarts the cooldown, and enemies later in the same pass
                // already see the new value.
                if (dist < distToDetect)
                {
                    enemySeenTimer = timeToDetect;
                }

                // With timeToDetect 3 and timeToUpdate 1, the passes after a close enemy read 2, 1
                // and 0. The fourth pass reads -1 and shows indicators again for waves larger than
                // maxEnemiesToDetect.
                if ((enemies.Count <= maxEnemiesToDetect || enemySeenTimer < 0) && dist >= distToDetect && i < maxFeedbacks)
                {
                    feedbacks[i].SetActive(true);
                    feedbacks[i].transform.LookAt(enemies[i].GetPosition());
                }
            }
            enemySeenTimer -= timeToUpdate;
        }
    }
    private void DeactivateFeedbacks()
    {
        for (int i = 0; i < maxFeedbacks; i++)
        {
            feedbacks[i].SetActive(false);
        }
    }
}
