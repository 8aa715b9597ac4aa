// Stand-in for Feel (MoreMountains.Feedbacks): a feedback player that records its plays and stops and sets its target
// objects active or inactive on play (Feel's SetActive feedback); no other effect is shown.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// A set of feedbacks played together. It counts its plays and is playing from a play until
    /// a stop or until TotalDuration has passed in game time. A play sets TargetGameObjects to StateOnPlay.
    /// </summary>
    public class MMFeedbacks : MonoBehaviour
    {
        [SerializeField] private float totalDuration;
        public GameObject[] TargetGameObjects = new GameObject[0];
        public bool StateOnPlay;
        private bool playing;
        private float startedAt;

        /// <summary>
        /// How many times PlayFeedbacks ran.
        /// </summary>
        public int PlayCount { get; private set; }

        public float TotalDuration => totalDuration;

        public bool IsPlaying => playing && Time.time - startedAt < totalDuration;

        /// <summary>
        /// Prepares the feedbacks; there is nothing to prepare here.
        /// </summary>
        public void Initialization()
        {
        }

        public void PlayFeedbacks()
        {
            PlayCount++;
            playing = true;
            startedAt = Time.time;
            foreach (GameObject target in TargetGameObjects) target.SetActive(StateOnPlay);
        }

        public void StopFeedbacks()
        {
            playing = false;
        }
    }
}
