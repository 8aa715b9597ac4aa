// Stand-in for Feel (MoreMountains.Tools): tween curve names and the tween type that carries one.
namespace MoreMountains.Tools
{
    /// <summary>
    /// Holder of the tween curve names.
    /// </summary>
    public static class MMTween
    {
        public enum MMTweenCurve
        {
            LinearTween
        }
    }

    /// <summary>
    /// The easing a tween follows.
    /// </summary>
    [System.Serializable]
    public class MMTweenType
    {
        public MMTween.MMTweenCurve MMTweenCurve;

        public MMTweenType(MMTween.MMTweenCurve newCurve)
        {
            MMTweenCurve = newCurve;
        }
    }
}
