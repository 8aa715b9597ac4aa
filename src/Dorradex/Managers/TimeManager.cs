/*
 * Lets developers step the game's time scale with the keypad plus and minus keys while dev keys
 * are enabled, sending each new scale through an MMTimeScaleEvent.
 */
using UnityEngine;
using MoreMountains.Feedbacks;
using TMPro;

namespace Dorradex.Managers
{
    public class TimeManager : MonoBehaviour
    {
        public float currentTimeScale = 1;
        public float timeScaleInc = 0.2f;

        void Update()
        {
            if (AppController.Instance.GetDevKeys().DevKeysEnabled())
            {
                UpdateTime();
            }
        }

        void UpdateTime()
        {
            if (Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                currentTimeScale += timeScaleInc;
                MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, currentTimeScale, 0f, false, 1, true);
            }

            // With the default step of 0.2, pressing minus at 0.4 gives 0.2, and pressing it again
            // keeps 0.2.
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                // One step is the lowest scale, so it stays above zero.
                currentTimeScale = Mathf.Max(currentTimeScale - timeScaleInc, timeScaleInc);
                MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, currentTimeScale, 0f, false, 1, true);
            }
        }
    }
}
