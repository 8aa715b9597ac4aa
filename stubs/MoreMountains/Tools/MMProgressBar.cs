// Stand-in for Feel (MoreMountains.Tools): a progress bar that keeps its value; nothing is drawn.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// A bar showing a value between a minimum and a maximum; BarProgress is that value mapped to
    /// 0..1, set at once (no animation).
    /// </summary>
    public class MMProgressBar : MonoBehaviour
    {
        public float BarProgress;

        /// <summary>
        /// Prepares the bar; there is nothing to prepare here.
        /// </summary>
        public void Initialization()
        {
        }

        public void UpdateBar(float currentValue, float minValue, float maxValue)
        {
            BarProgress = maxValue == minValue ? 0f : System.Math.Clamp((currentValue - minValue) / (maxValue - minValue), 0f, 1f);
        }
    }
}
