/*
 * Destroys its own GameObject in Awake, so the object never remains in a running scene.
 */
using UnityEngine;

public class DestroyOnLoad : MonoBehaviour
{

    void Awake()
    {
        Destroy(gameObject);
    }
}
