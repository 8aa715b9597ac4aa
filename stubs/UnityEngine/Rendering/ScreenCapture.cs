// Stand-in for Unity (UnityEngine): screenshots; nothing is rendered, so the request is only logged.
namespace UnityEngine
{
    /// <summary>Screen capture requests.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize) => Debug.Log("Screenshot requested: " + filename);
    }
}
