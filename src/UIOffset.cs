/*
 * Every physics step, sets the main texture offset of the Image's rendering material to the
 * serialized vector; the offset is not summed between steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOffset : MonoBehaviour
{
    Image image;
    [SerializeField]
    Vector2 velocity;
    void Start()
    {
        image = GetComponent<Image>();
    }

    void FixedUpdate()
    {
        image.materialForRendering.SetTextureOffset("_MainTex", velocity);
    }
}
