// Stand-in for Unity (UnityEngine): conversion of screen points into a RectTransform's local space.
namespace UnityEngine
{
    /// <summary>
    /// Screen-to-rect conversions for a screen-space overlay canvas, where screen pixels are world units.
    /// </summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// Projects the screen point onto the rect's plane and gives it in the rect's local space; the camera's
        /// projection is not modelled, so the point is taken as an overlay canvas takes it.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
