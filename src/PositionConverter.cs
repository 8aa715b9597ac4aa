using UnityEngine;

/// <summary>
/// Converts screen points into the coordinates of a screen-space canvas, centred on the canvas like anchored
/// positions of its children.
/// </summary>
public static class PositionConverter
{
    public static Vector2 ScreenToCanvasPosition(Canvas canvas, Vector3 screenPosition)
    {
        Vector2 size = canvas.GetComponent<RectTransform>().sizeDelta;
        return new Vector2((screenPosition.x / Screen.width - 0.5f) * size.x, (screenPosition.y / Screen.height - 0.5f) * size.y);
    }
}
