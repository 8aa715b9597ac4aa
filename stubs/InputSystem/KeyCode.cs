// Stand-in for Unity (UnityEngine.KeyCode): the key codes the game's scripts name, numbered as in Unity.
namespace UnityEngine
{
    /// <summary>
    /// Keys and buttons of the legacy Input class. Only the values the scripts use (and the mouse buttons
    /// GetMouseButton maps to), with Unity's numbers so enum order is Unity's.
    /// </summary>
    public enum KeyCode
    {
        Return = 13, Escape = 27,
        Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, D = 100, E = 101, F = 102, G = 103, I = 105, J = 106, K = 107, L = 108, M = 109, O = 111,
        P = 112, Q = 113, R = 114, S = 115, V = 118, W = 119,
        KeypadMinus = 269, KeypadPlus = 270,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
        RightShift = 303, LeftShift = 304,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334,
        JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339,
        JoystickButton10 = 340, JoystickButton11 = 341, JoystickButton12 = 342, JoystickButton13 = 343, JoystickButton14 = 344,
        JoystickButton15 = 345, JoystickButton16 = 346, JoystickButton17 = 347, JoystickButton18 = 348, JoystickButton19 = 349
    }
}
