// Stand-in for Unity (UnityEngine): a perspective camera that maps between world and screen points; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A perspective camera looking down its transform's forward axis, filling the Screen.
    /// Camera.main is the first enabled, active camera tagged "MainCamera".
    /// </summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> all = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;

        public Camera()
        {
            all.Add(this);
        }

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                foreach (Camera camera in all)
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Vertical field of view in degrees.
        /// </summary>
        public float fieldOfView
        {
            get => m_FieldOfView;
            set => m_FieldOfView = value;
        }

        /// <summary>
        /// Pixel x and y of a world point, with its depth along the view as z.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Dot(d, t.right), y = Dot(d, t.up), z = Dot(d, t.forward);
            float tanHalf = TanHalfFov();
            float aspect = (float)Screen.width / Screen.height;
            float nx = z != 0f ? x / (z * tanHalf * aspect) : 0f;
            float ny = z != 0f ? y / (z * tanHalf) : 0f;
            return new Vector3((nx * 0.5f + 0.5f) * Screen.width, (ny * 0.5f + 0.5f) * Screen.height, z);
        }

        /// <summary>
        /// The ray from the camera through a pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float tanHalf = TanHalfFov();
            float aspect = (float)Screen.width / Screen.height;
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            Vector3 direction = t.forward + t.right * (nx * tanHalf * aspect) + t.up * (ny * tanHalf);
            return new Ray(t.position, direction.normalized);
        }

        private float TanHalfFov() => MathF.Tan(m_FieldOfView * 0.5f * MathF.PI / 180f);

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static void Reset()
        {
            all.Clear();
        }
    }
}
