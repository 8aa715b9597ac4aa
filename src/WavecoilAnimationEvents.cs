/*
 * Holds a serialized Wavecoil reference and defines no methods.
 */
using UnityEngine;

public class WavecoilAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Wavecoil owner;
}
