/*
 * Breakable prop: any trigger or collision contact from the Damage Source layer hides the whole
 * mesh and shows a pre-built fractured version in its place. It also disables the solid collider
 * and destroys the fracture pieces twenty seconds later.
 */
using System.Collections;
using UnityEngine;

public class DestructibleObject : MonoBehaviour
{
    private Collider baseCollider;

    [SerializeField] private GameObject baseMesh;
    [SerializeField] private GameObject fracturedChild;
    [SerializeField] private GameObject fractures;

    private void Awake()
    {
        baseCollider = GetComponent<Collider>();
        // The fractured pieces stay hidden until a hit, so the prop first shows as one intact
        // mesh.
        fracturedChild.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Damage Source"))
        {
            FractureMesh();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Damage Source"))
        {
            FractureMesh();
        }
    }

    private void FractureMesh()
    {
        baseMesh.SetActive(false);
        // Disabling the base collider stops it from reporting further hits that would start
        // another fracture and cleanup.
        baseCollider.enabled = false;
        fracturedChild.SetActive(true);
        StartCoroutine(CleanFractures());
    }

    public IEnumerator CleanFractures()
    {
        yield return new WaitForSeconds(20f);
        Destroy(fractures.gameObject);
    }
}
