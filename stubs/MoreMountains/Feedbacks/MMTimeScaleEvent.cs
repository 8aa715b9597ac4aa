// Stand-in for Feel (MoreMountains.Feedbacks): time scale events, applied straight to UnityEngine.Time.timeScale.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// What a time scale event asks for.
    /// </summary>
    public enum MMTimeScaleMethods
    {
        For
    }

    /// <summary>
    /// Changes the game's time scale.
    /// </summary>
    public static class MMTimeScaleEvent
    {
        /// <summary>
        /// Sets Time.timeScale at once. Every caller asks for an open-ended change (infinite), so
        /// duration, lerp and lerpSpeed have nothing to do here.
        /// </summary>
        public static void Trigger(MMTimeScaleMethods timeScaleMethod, float timeScale, float duration, bool lerp, float lerpSpeed, bool infinite)
        {
            Time.timeScale = timeScale;
        }
    }
}
