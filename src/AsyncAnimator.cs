/*
 * Starts the named animation at a random normalized time, so copies of this object do not animate
 * in step.
 */
using UnityEngine;

public class AsyncAnimator : MonoBehaviour
{
    [SerializeField]
    private string animationName;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Animator>().Play(animationName, -1, Random.Range(0f, 1f));
    }

    
}
