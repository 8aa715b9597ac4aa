using UnityEngine;
using MoreMountains.Feedbacks;
using TMPro;

namespace Dorradex.Managers
{
    /// <summary>
    /// Developer tool that changes time scale with the keypad plus and minus keys, only while dev
    /// keys are enabled.
    /// </summary>
    public class TimeManager : MonoBehaviour
    {
        public float currentTimeScale = 1;
        public float timeScaleInc = 0.2f;

        void FixedUpdate()
        {
            // Key presses are read in FixedUpdate, so a press that falls between physics steps can
            // be missed or seen twice.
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

            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                // Nothing keeps the scale from reaching zero or going negative; starting at 1 with
                // a 0.2 step, five presses reach about 0.
                currentTimeScale -= timeScaleInc;
                MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, currentTimeScale, 0f, false, 1, true);
            }
        }
    }
}
