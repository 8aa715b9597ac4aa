// Stand-in for Feel (MoreMountains.Feedbacks): the camera shake feedback keeps its shake settings; no camera moves.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// Settings of a camera shake.
    /// </summary>
    [Serializable]
    public struct MMCameraShakeProperties
    {
        public float Duration;
        public float Amplitude;
    }

    /// <summary>
    /// A camera shake feedback; it keeps the shake settings written to it.
    /// </summary>
    public class MMFeedbackCameraShake : MonoBehaviour
    {
        public MMCameraShakeProperties CameraShakeProperties;
    }
}
