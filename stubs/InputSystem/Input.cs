// Stand-in for Unity (UnityEngine.Input, the legacy input class): reads the keys, axes and mouse position the host sets.
namespace UnityEngine
{
    /// <summary>
    /// Legacy polling input. Held keys, the keys pressed or released this frame, named axes and the mouse
    /// position come from Engine.Input (the host). Down/up flags last until the end of the next frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition => EngineInput.mouse;

        /// <summary>True in the frame any key or mouse button went down.</summary>
        public static bool anyKeyDown => EngineInput.down.Count > 0;

        public static bool GetKey(KeyCode key) => EngineInput.held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => EngineInput.down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => EngineInput.up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>A named axis of the input settings ("Horizontal", "Mouse X"...); 0 until the host sets it.</summary>
        public static float GetAxis(string axisName) => EngineInput.axes.TryGetValue(axisName, out float value) ? value : 0f;
    }
}
