/*
 * Deactivates its own GameObject on its first Start, so it begins hidden at runtime.
 */
using UnityEngine;

public class DisableOnLoad : MonoBehaviour
{
    private void Start()
    {
        gameObject.SetActive(false);
    }
}
