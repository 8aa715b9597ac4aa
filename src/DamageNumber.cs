/*
 * Pooled floating text that pops up a damage value or a combo message with a random physics push,
 * plays its display animation and deactivates itself after one second.
 */
using System.Collections;
using UnityEngine;

public class DamageNumber : MonoBehaviour
{
    private Rigidbody rb;
    private Animator anim;

    private float offset;

    [SerializeField] private MeshRenderer rend;
    [SerializeField] private TextMesh text;

    [SerializeField] private Material damageNumHealthMat;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
    }

    public void DisplayDamageNum(int num)
    {
        // Cancels a pending Autodestroy, so reusing a number that is still showing restarts the
        // full second.
        StopAllCoroutines();

        rb.velocity = Vector3.zero;
        // Rises from wherever the object currently is, by the offset set through SetHeightOffset.
        transform.position += new Vector3(0, offset, 0);

        text.fontSize = 135;
        text.text = num.ToString();
        rend.material = damageNumHealthMat;

        anim.Play("NumberDisplay", -1, 0);
        // Integer Random.Range excludes the max, so the push is x in -200..199, y in 400..799 and
        // z in -100..99.
        rb.AddForce(new Vector3(Random.Range(-200, 200), Random.Range(400, 800), Random.Range(-100, 100)));

        StartCoroutine(Autodestroy(1));
    }

    public void DisplayCombo(string message, Vector3 position, float offset)
    {
        StopAllCoroutines();

        rb.velocity = Vector3.zero;
        transform.position = position + new Vector3(0, offset, 0);

        // Font size and material stay as the last call left them.
        text.text = message;

        anim.Play("NumberDisplay", -1, 0);
        rb.AddForce(new Vector3(Random.Range(-200, 200), Random.Range(400, 800), Random.Range(-100, 100)));

        StartCoroutine(Autodestroy(1));
    }

    public IEnumerator Autodestroy(float time)
    {
        yield return new WaitForSeconds(time);

        rb.velocity = Vector3.zero;
        gameObject.SetActive(false);
    }

    public void SetHeightOffset(float newOffset)
    {
        offset = newOffset;
    }
}
