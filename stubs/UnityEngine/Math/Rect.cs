// Stand-in for Unity (UnityEngine): 2D rectangle (position and size).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle given by x, y, width and height.
    /// </summary>
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }
}
