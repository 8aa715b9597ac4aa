/*
 * Pins this UI element over a target GameObject set through SetOwner: each LateUpdate offsets the
 * target's world position, projects it through the main camera to screen space, then converts that
 * into local coordinates of the parent RectTransform cached in Start.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    [SerializeField] private Vector2 offset;

    private GameObject target;
    private RectTransform canvasRect;

    // Start is called before the first frame update
    void Start()
    {
        canvasRect = transform.parent.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 worldPosition = new Vector3(target.transform.position.x + offset.x, target.transform.position.y + offset.y, target.transform.position.z + offset.x);

        Vector2 objectScreenPos = Camera.main.WorldToScreenPoint(worldPosition);

        Vector2 canvasPos;
        // A null camera maps the screen point as for an overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, objectScreenPos, null, out canvasPos);

        transform.localPosition = canvasPos;
    }

    public void SetOwner(GameObject newOwner)
    {
        target = newOwner;
    }

    public void SetOffset(Vector2 offset)
    {
        this.offset = offset;
    }
}
